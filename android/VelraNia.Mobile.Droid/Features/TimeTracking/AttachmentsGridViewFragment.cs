/*
 * Hosts a grid of attachment thumbnails. CreateInstance stores the attachments as JSON, plus a
 * tap-mode flag, in the arguments bundle. OnViewCreated reads them back and hands them, along with
 * the two tap subjects, to an AttachmentsGridAdapter laid out by a GridLayoutManager.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Newtonsoft.Json;

namespace VelraNia.Mobile.Droid.Features.TimeTracking
{
    public class AttachmentsGridViewFragment : Fragment
    {
        #region Properties
        private const string AttachmentList = "attachmentList";
        private const string AttachmentTapIndividual = "attachment_tap";

        /// <summary>
        /// Read only in OnViewCreated, so a change takes effect only if it is made before the view
        /// is created.
        /// </summary>
        public int GridColumns { get; set; } = 4;

        // This subject is subscribed to when a single attachment is tapped
        public Subject<AttachmentModel> AttachmentTapSub { get; set; }

        // This subject is subscribed to when the whole gridview is tapped
        public Subject<object> AttachmentViewTapSub { get; set; }

        /// <summary>
        /// Lets the Xamarin.Android runtime wrap an existing Java-side instance of this fragment.
        /// </summary>
        public AttachmentsGridViewFragment(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(
            javaReference, transfer) { }

        /// <summary>
        /// Android recreates fragments through a public no-argument constructor and restores only
        /// their Arguments, which is why the data travels in the bundle.
        /// </summary>
        public AttachmentsGridViewFragment() { }

        public static AttachmentsGridViewFragment CreateInstance(IEnumerable<AttachmentModel> attachments,
            bool enableClickEventForIndividualAttachment = true)
        {
            var bundle = new Bundle();
            // Serialized to a string because a Bundle cannot hold arbitrary .NET objects.
            bundle.PutString(AttachmentList, JsonConvert.SerializeObject(attachments));
            bundle.PutBoolean(AttachmentTapIndividual, enableClickEventForIndividualAttachment);

            return new AttachmentsGridViewFragment { Arguments = bundle };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_attachment, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var attachmentsStr = Arguments.GetString(AttachmentList);
            var attachments = JsonConvert.DeserializeObject<IEnumerable<AttachmentModel>>(attachmentsStr);
            var individualAttachment = Arguments.GetBoolean(AttachmentTapIndividual);
            // The subjects are read from the properties at this moment, so they must be assigned
            // before the view is created.
            var adapter = new AttachmentsGridAdapter(attachments, AttachmentTapSub, AttachmentViewTapSub, individualAttachment);

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view_attachment);
            recyclerView.SetLayoutManager(new GridLayoutManager(Context, GridColumns));
            recyclerView.SetAdapter(adapter);
        }
        #endregion
    }
}
