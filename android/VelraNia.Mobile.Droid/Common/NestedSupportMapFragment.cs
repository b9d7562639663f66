/*
 * Map fragment that lays a full-size frame over its map view to observe touches without taking
 * them. On each press and each release the frame raises the fragment's Touched event and returns
 * false, so the event carries on to the views beneath, including the map. Every other touch action
 * goes through normal FrameLayout dispatch.
 */
using Android.Content;
using Android.Gms.Maps;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;

namespace VelraNia.Mobile.Droid.Common
{
    class NestedSupportMapFragment : SupportMapFragment
    {
        public event EventHandler Touched;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var layout = base.OnCreateView(inflater, container, savedInstanceState);
            // The frame is added last to the base view, which is cast to ViewGroup, so it is drawn
            // on top and gets each touch before the map does.
            var frameLayout = new TouchableWrapper(Context, this);
            frameLayout.SetBackgroundColor(Utils.GetResourceColor(frameLayout.Context, Resource.Color.nokia_white));
            ((ViewGroup) layout).AddView(frameLayout, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            return layout;
        }

        private class TouchableWrapper : FrameLayout
        {
            private NestedSupportMapFragment _mapFrag;

            public TouchableWrapper(Context ctx, NestedSupportMapFragment mapFrag) : base(ctx)
            {
                _mapFrag = mapFrag;
            }

            public override bool DispatchTouchEvent(MotionEvent e)
            {
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        _mapFrag.Touched?.Invoke(this, EventArgs.Empty);
                        return false;
                    case MotionEventActions.Up:
                        _mapFrag.Touched?.Invoke(this, EventArgs.Empty);
                        return false;
                    default:
                        return base.DispatchTouchEvent(e);
                }
            }
        }
    }
}
