/*
 * Supplies dialogs for the shared code: the current MainActivity when it exists and is not
 * destroyed, otherwise a new DefaultDialogs instance.
 */
using VelraNia.Mobile.Helpers;
using VelraNia.Mobile.Interfaces;
using Plugin.CurrentActivity;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class DialogsFactory : IDialogsFactory
    {
        IDialogs IDialogsFactory.GetDialogs()
        {
            var mainActivity = CrossCurrentActivity.Current.Activity as MainActivity;

            return (mainActivity != null && !mainActivity.IsDestroyed)
                       ? (IDialogs)mainActivity
                       : (IDialogs)new DefaultDialogs();
        }
    }
}
