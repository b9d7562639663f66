using System;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Attestation.Views
{
    /// <summary>
    /// One question page. The container reacts to AdvanceTap and enables it through
    /// SetAdvanceEnabled.
    /// </summary>
    public interface IQuestionView : IContainingView
    {
        /// <summary>
        /// An advance tap should tell the container to navigate to next question if valid.
        /// </summary>
        IObservable<object> AdvanceTap { get; }


        void SetQuestionText(string questionText);

        void SetAdvanceEnabled(bool isEnabled);

        void SetAdvanceButtonText(string text);
    }
}
