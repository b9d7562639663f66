/*
 * Binds a first-time view to the generic view driver by passing it to SetView on construction.
 */
using VelraNia.Mobile.Drivers;

namespace VelraNia.Mobile.UI.Attestation.Drivers
{
    public class FirstTimeViewDriver : ViewDriver<Views.IFirstTimeView>
    {
        public FirstTimeViewDriver(Views.IFirstTimeView view)
        {
            SetView(view);
        }
    }
}
