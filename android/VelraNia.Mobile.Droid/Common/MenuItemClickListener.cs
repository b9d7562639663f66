/*
 * Adapts a delegate to the popup menu item-click callback, passing on the tapped item and
 * reporting every click as handled.
 */
using System;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Java.Lang;

namespace VelraNia.Mobile.Droid.Common
{
    public class MenuItemClickListener : Java.Lang.Object, PopupMenu.IOnMenuItemClickListener
    {

        private Action<IMenuItem> _onClick;


        public MenuItemClickListener(Action<IMenuItem> onClick)
        {
            _onClick = onClick;
        }

        /// <summary>
        /// Returns true even when no delegate was supplied, so the popup treats the click as
        /// handled.
        /// </summary>
        bool PopupMenu.IOnMenuItemClickListener.OnMenuItemClick(IMenuItem item)
        {
            _onClick?.Invoke(item);
            return true;
        }
    }
}
