/*
 * Hosts the attachments grid as a fragment. CreateInstance serializes the attachments to JSON and
 * stores them, with the tap-mode flag, in the Arguments bundle. OnViewCreated reads both back,
 * adds a divider decoration and attaches an AttachmentsGridAdapter under a GridLayoutManager. The
 * tap subjects and the column count are plain properties rather than arguments, so the caller sets
 * them on the instance before its view is created.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile;
using Newtonsoft.Json;

namespace VelraNia.Support.Droid.Features.TimeTracking
{
    public class AttachmentsGridViewFragment : Fragment
    {
        private const string AttachmentList = "attachmentList";
        private const string AttachmentTapIndividual = "attachment_tap";

        /// <summary>
        /// This subject is passed unchanged to the adapter in OnViewCreated and receives taps on
        /// individual attachments.
        /// </summary>
        public Subject<AttachmentModel> AttachmentTapSub { get; set; }
        /// <summary>
        /// Also passed unchanged to the adapter, it receives taps on the grid as a whole when
        /// individual taps are disabled.
        /// </summary>
        public Subject<object> AttachmentViewTapSub { get; set; }
        /// <summary>
        /// Read only in OnViewCreated, so changing it afterwards has no effect on the grid.
        /// </summary>
        public int GridColumns { get; set; } = 4;

        public static AttachmentsGridViewFragment CreateInstance(IEnumerable<AttachmentModel> attachments, bool enableClickEventForIndividualAttachment = true)
        {
            var bundle = new Bundle();
            // The list is stored as a string because a Bundle holds only simple values, and
            // OnViewCreated deserializes it back into AttachmentModel objects.
            bundle.PutString(AttachmentList, JsonConvert.SerializeObject(attachments));
            bundle.PutBoolean(AttachmentTapIndividual, enableClickEventForIndividualAttachment);
            var fragment = new AttachmentsGridViewFragment { Arguments = bundle };
            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.fragment_attachments_gridview, container, false);
            return rootView;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var attachments = JsonConvert.DeserializeObject<IEnumerable<AttachmentModel>>(Arguments.GetString(AttachmentList));
            var enableClickEventForIndividualAttachment = Arguments.GetBoolean(AttachmentTapIndividual);

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.attachments_recycler_view);
            var dividerItemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical);

            // The decoration's drawable is replaced with the grid-specific divider before the
            // decoration is added.
            dividerItemDecoration.Drawable = Context.GetDrawable(Resource.Drawable.attachments_grid_divider);

            recyclerView.AddItemDecoration(dividerItemDecoration);

            var adapter = new AttachmentsGridAdapter(attachments, AttachmentTapSub, AttachmentViewTapSub, enableClickEventForIndividualAttachment);
            recyclerView.SetLayoutManager(new GridLayoutManager(Context, GridColumns));
            recyclerView.SetAdapter(adapter);
        }
    }
}
