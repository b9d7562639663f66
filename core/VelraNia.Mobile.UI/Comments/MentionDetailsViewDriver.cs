/*
 * Shows one mentioned employee: once the view is ready, the employee carried by the parameter
 * object is loaded into it.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;

namespace VelraNia.Mobile.UI.Comments
{
    public class MentionDetailsViewDriver : ViewDriver<IMentionDetailsView>
    {
        private readonly MentionDetailsParam _mentionDetailsParams;

        public MentionDetailsViewDriver(MentionDetailsParam mentionDetailsParams,
            IMentionDetailsView view)
        {
            _mentionDetailsParams = mentionDetailsParams;

            SetView(view);
        }

        protected override void OnViewReady(IMentionDetailsView view)
        {
            View?.LoadEmployee(_mentionDetailsParams.Employee);
        }
    }
}
