/*
 * Declares a two-value picker kind and a listener contract through which an activity is given an
 * array of tabs and told which tab to select.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.ViewModels;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Common
{
    public enum PickerType
    {
        DatePicker, TimePicker
    };

    public interface IPickerActivityListener
    {
        void CreateTabs(Tab[] tabs);

        void SetTab(Tab tab);
    }
}
