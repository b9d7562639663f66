/*
 * Lists employees for mentioning. It reports search text changes, the selection as an integer, and
 * dialog cancellation as observable streams.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Comments
{
    public interface IMentionListView : IView
    {
        void LoadMentions(IEnumerable<Employee> employees);
        
        IObservable<object> OnDialogCancel { get; }
        
        IObservable<int>OnUserSelectedMention{ get; }
        
        IObservable<string>OnMentionSearchTextChanged { get; }
    }
}
