using Android.OS;
using Android.Views;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    /// <summary>
    /// Base for content fragments hosted in KioskActivity's content pane.
    /// </summary>
    public abstract class KioskBaseFragment : AndroidX.Fragment.App.Fragment
    {
        protected KioskActivity KioskActivity => Activity as KioskActivity;

        protected abstract int GetLayoutId();

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(GetLayoutId(), container, false);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Applied on every resume, so popping back restores this fragment's chrome. It is
            // skipped when the host is not a KioskActivity.
            KioskActivity?.ApplyUIOptions(this);
        }

        public virtual void OnSetUIOptions(KioskActivity.UIOptions options)
        {
        }

        public virtual bool OnBackButtonPressed()
        {
            // False lets KioskActivity pop the back stack.
            return false;
        }
    }
}
