/*
 * Communication child view that lists comments. User actions come back as streams of integers or
 * integer pairs: option taps, a chosen option value with its id, delete confirmations, avatar taps
 * and mention taps. Attachment taps arrive as Guids. It loads comments together with an employee,
 * an optional comment id and a following flag.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Comments
{
    public interface ICommentIndexView: IView, ICommunicationChildView
    {
        IObservable<object> OnAddCommentTapped { get; }

        IObservable<int> OnCommentOptionTapped { get; }
        
        IObservable<(int, string)> OnCommentOptionValueTapped{ get; }
        
        IObservable<int> OnDeleteConfirm { get; }
        
        IObservable<int> OnAvatarTapped { get; }
        
        IObservable<(int, int)> OnMentionTapped { get; }
        
        IObservable<Guid> OnAttachmentTapped { get; }
        
        bool SetAddACommentText(string text);

        bool LoadData(IEnumerable<Comment> comments, Employee employee, int? commentId, bool isFollowing);

        bool ShowCommentOption(int commentId, List<string> options);

        bool HideCommentOption(int commentId);

        bool ShowDeleteDialog(int commentId);

        void NavigateToView(IView view, string tag, string title);

        void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete);

        void ShowLoading(string message = null);

        void HideLoading();

        void ShowMentionDetails(MentionDetailsParam mentionDetailsParams);
    }
}
