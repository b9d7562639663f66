/*
 * Shows a mixed notification list with a header, job, customer or tagged-comment layout per row,
 * chosen from each item's NotificationItemType. Every row click pushes its item into a subject
 * supplied by the owner. Holders share a base type whose SetFieldsValues casts the item to the
 * subtype its layout expects. Each item's type value therefore has to match its concrete class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Notification;
using VelraNia.Mobile.UI.Notification.Model;
using NotificationItemType = VelraNia.Mobile.UI.Notification.Model.NotificationItemType;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.Notifications
{
    public class NotificationRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Keyed by row position from 0 to Count-1; a missing key throws during binding.
        /// </summary>
        public Dictionary<int, NotificationDataItem> Notifications { get; set; } = new Dictionary<int, NotificationDataItem>();

        public override int ItemCount => this.Notifications?.Count() ?? 0;

        /// <summary>
        /// Owned by the caller; the adapter only calls OnNext and never completes or disposes it.
        /// </summary>
        private readonly Subject<NotificationDataItem> _notificationDataItemSubject;

        public NotificationRecyclerAdapter(Subject<NotificationDataItem> notificationDataItemSubject)
        {
            this._notificationDataItemSubject = notificationDataItemSubject;
        }

        public override int GetItemViewType(int position)
        {
            // The enum's integer value doubles as the RecyclerView view type, so
            // OnCreateViewHolder can switch on it.
            return (int)this.Notifications[position].NotificationItemType;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as NotificationViewHolder;
            var item = this.Notifications[position];

            // A new listener is attached on every bind because holders are recycled; each closure
            // captures the item bound at that moment, so a click reports the row currently shown.
            viewHolder.ItemView.SetOnClickListener(new OnClickListener(v =>
            {
                _notificationDataItemSubject.OnNext(item);
            }));

            viewHolder.SetFieldsValues(item);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case (int)NotificationItemType.TaggedComment:
                    return new NotificationViewTaggedMessageHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.item_notification_tagged, parent, false));
                case (int)NotificationItemType.Header:
                    return new NotificationViewGroupTitleHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.item_notification_header, parent, false));
                case (int)NotificationItemType.FollowCustomer:
                    return new NotificationViewCustomerViewHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.item_notification_customer, parent, false));
                // Any item type other than the three listed gets the job layout and holder.
                default:
                    return new NotificationViewJobMessageHolder(LayoutInflater.From(parent.Context)
                        .Inflate(Resource.Layout.item_notification, parent, false));
            }
        }
    }

    public abstract class NotificationViewHolder : RecyclerView.ViewHolder
    {
        protected NotificationViewHolder(View itemView) : base(itemView)
        {
        }

        /// <summary>
        /// Each override casts the item to the subtype its layout needs; an item of another class
        /// throws InvalidCastException.
        /// </summary>
        public abstract void SetFieldsValues(NotificationDataItem item);

        protected TextView Title { get; set; }
        protected TextView Description { get; set; }
    }

    public class NotificationViewGroupTitleHolder : NotificationViewHolder
    {
        public NotificationViewGroupTitleHolder(View itemView) : base(itemView)
        {
            this.Title = itemView.FindViewById<TextView>(Resource.Id.notification_item_title);
        }

        public override void SetFieldsValues(NotificationDataItem item)
        {
            // Header rows fill only the title; their Description stays null.
            this.Title.Text = item.Title;
        }
    }

    public class NotificationViewJobMessageHolder : NotificationViewHolder
    {
        private const string VelraNiaBlue = "#005288";
        public View Separator { get; set; }
        public TextView Time { get; set; }

        public NotificationViewJobMessageHolder(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.notification_item_title);
            Description = itemView.FindViewById<TextView>(Resource.Id.notification_item_description);
            Time = itemView.FindViewById<TextView>(Resource.Id.notification_item_time);
            Separator = itemView.FindViewById<View>(Resource.Id.notification_separator);
        }

        public override void SetFieldsValues(NotificationDataItem item)
        {
            var jobNotification = (JobNotificationDataItem)item;
            this.Title.Text = item.Title;
            this.Description.Text = jobNotification.Description;
            this.Time.Text = jobNotification.Time;
            // Whitespace or empty colors fall back to the fixed default hex value; any non-empty
            // value must be a format Color.ParseColor accepts, or it throws.
            if (!string.IsNullOrWhiteSpace(jobNotification.Color))
            {
                this.Separator.SetBackgroundColor(Color.ParseColor(jobNotification.Color));
            }
            else
            {
                this.Separator.SetBackgroundColor(Color.ParseColor(NotificationViewJobMessageHolder.VelraNiaBlue));
            }
        }
    }

    public class NotificationViewCustomerViewHolder : NotificationViewHolder
    {
        public TextView Time { get; set; }

        public ImageView CustomerIconImageView { get; set; }

        public NotificationViewCustomerViewHolder(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.notification_item_title);
            Description = itemView.FindViewById<TextView>(Resource.Id.notification_item_description);
            Time = itemView.FindViewById<TextView>(Resource.Id.notification_item_time);
            CustomerIconImageView = itemView.FindViewById<ImageView>(Resource.Id.notification_item_customer_image);
        }

        public override void SetFieldsValues(NotificationDataItem item)
        {
            var customerNotification = (CustomerNotificationDataItem)item;
            this.Title.Text = item.Title;
            this.Description.Text = customerNotification.Description;
            this.Time.Text = customerNotification.Time;
            // Only Person and Business set an icon; any other customer type keeps whatever image
            // the recycled view last showed.
            if (customerNotification.CustomerType == CustomerType.Person)
            {
                this.CustomerIconImageView.SetImageResource(Resource.Drawable.ic_person_white_24dp);
            }
            else if (customerNotification.CustomerType == CustomerType.Business)
            {
                this.CustomerIconImageView.SetImageResource(Resource.Drawable.ic_business_white_24dp);
            }
        }
    }

    public class NotificationViewTaggedMessageHolder : NotificationViewHolder
    {
        public TextView Initials { get; set; }
        public TextView Time { get; set; }

        public NotificationViewTaggedMessageHolder(View itemView) : base(itemView)
        {
            Title = itemView.FindViewById<TextView>(Resource.Id.notification_item_title);
            Initials = itemView.FindViewById<TextView>(Resource.Id.notification_item_initials_text);
            Description = itemView.FindViewById<TextView>(Resource.Id.notification_item_description);
            Time = itemView.FindViewById<TextView>(Resource.Id.notification_item_time);
        }

        public override void SetFieldsValues(NotificationDataItem item)
        {
            var commentNotification = (CommentNotificationDataItem)item;

            this.Title.Text = item.Title;
            this.Description.Text = commentNotification.Description;
            this.Initials.Text = commentNotification.UserIntial;
            this.Time.Text = commentNotification.Time;

            // Mutate gives this view its own copy of the background drawable, so tinting one row's
            // initials badge does not change every badge sharing that drawable.
            var gradientDrawableShape = (GradientDrawable)Initials.Background.Mutate();
            // Null or empty colors use the app color resource; whitespace is passed to
            // Color.ParseColor and must parse.
            if (string.IsNullOrEmpty(commentNotification.Color))
            {
                gradientDrawableShape.SetTint(ContextCompat.GetColor(ItemView.Context, Resource.Color.velrania_blue));
            }
            else
            {
                gradientDrawableShape.SetTint(Color.ParseColor(commentNotification.Color));
            }
        }
    }
}
