using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class KioskHelpFragment : Fragment
    {
        public static KioskHelpFragment CreateInstance()
        {
            var fragment = new KioskHelpFragment();

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_kiosk_help, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var title = view.FindViewById<TextView>(Resource.Id.title_clock_help);
            title.Text = LocalizedStrings.KioskClockHelp;

            var forgot = view.FindViewById<TextView>(Resource.Id.txtForgot);
            forgot.Text = LocalizedStrings.ForgotYourPinContactYourEmployerOrCompanyAdminToRetrieveOrChangeYourPin;

            var contact = view.FindViewById<TextView>(Resource.Id.txtCompanyHelp);
            contact.Text = LocalizedStrings.ForSupportAndAssistanceFeelFreeToCallUsAtNumberOrEmailUsAString;
        }
    }
}
