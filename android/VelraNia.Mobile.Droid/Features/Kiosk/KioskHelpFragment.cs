/*
 * Builds the kiosk help screen from fixed localized help texts and a list of kiosk users. The
 * users are fetched from the employee service and shown through KioskForgotPinEmployeeAdapter.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System.Linq;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.UI;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class KioskHelpFragment : Fragment
    {
        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in OnViewCreated, so it is null before that
        /// call.
        /// </summary>
        [Inject] private IEmployeeService _employeeService { get; set; }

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

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Must run before _employeeService is used further down.
            ServiceInjector.InjectProperties(this);

            var title = view.FindViewById<TextView>(Resource.Id.title_clock_help);
            title.Text = LocalizedStrings.KioskClockHelp;

            var forgot = view.FindViewById<TextView>(Resource.Id.txtForgot);
            forgot.Text = LocalizedStrings.ForgotYourPinContactYourEmployerOrCompanyAdminToRetrieveOrChangeYourPin;

            var contact = view.FindViewById<TextView>(Resource.Id.txtCompanyHelp);
            contact.Text = LocalizedStrings.ForSupportAndAssistanceFeelFreeToCallUsAtNumberOrEmailUsAString;

            var adapter = new KioskForgotPinEmployeeAdapter();
            var employees = view.FindViewById<RecyclerView>(Resource.Id.kiosk_help_employees);
            employees.SetLayoutManager(new LinearLayoutManager(Context));
            // The adapter is attached before the await, so the list stays empty until the kiosk
            // users have loaded.
            employees.SetAdapter(adapter);
            // Each user from GetKioskUsers is wrapped in an EmployeeAppModel, and the whole list
            // is handed to the adapter in one call.
            adapter.SetBaseEmployees((await _employeeService.GetKioskUsers()).Select(x => new EmployeeAppModel(x)).ToList());
        }
    }
}
