/*
 * Supplies the fragments for a view pager from a list of views, each of which is expected to be a
 * Fragment. Only the current page is resumed, and any position outside the list throws.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Views;

namespace VelraNia.Support.Droid.Comments
{
    public class CommunicationIndexPagerAdapter : FragmentStatePagerAdapter
    {
        public override int Count => _views.Count;

        private Dictionary<int, IView> _views = new Dictionary<int, IView>();

        public CommunicationIndexPagerAdapter(FragmentManager fm, List<IView> views) : base(fm, BehaviorResumeOnlyCurrentFragment)
        {
            {
                var i = 0;
                // Keys follow list order starting at 0; a null or empty list gives zero pages.
                _views = !views.IsNullOrEmpty() ? views.ToDictionary(_ => i++) : new Dictionary<int, IView>();
            }
        }

        public override Fragment GetItem(int position)
        {
            if (position >= 0 && position < Count)
                return _views[position] as Fragment;
            else
                throw new System.Exception("Error: CommunicationIndex - Fragment index out of range.");
        }
    }
}
