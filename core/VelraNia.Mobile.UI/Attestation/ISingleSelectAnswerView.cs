/*
 * A tagged view that receives its choices through OnChoicesSet and reports the user's pick on
 * ChosenItem.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Views;

namespace VelraNia.Mobile.UI.Attestation
{
    public interface ISingleSelectAnswerView : ITaggedView
    {
        IObservable<SingleSelectItem> ChosenItem { get; }

        void OnChoicesSet(IReadOnlyCollection<SingleSelectItem> availableChoices);
    }
}
