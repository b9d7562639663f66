using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    /// <summary>
    ///     A fragment whose view is one list; the subclass sets its layout manager and adapter.
    /// </summary>
    public class RecyclerFragment : Fragment
    {
        protected RecyclerView RecyclerView { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Built in code with no layout; the property stays null until this runs.
            RecyclerView = new RecyclerView(Context);
            return RecyclerView;
        }
    }
}
