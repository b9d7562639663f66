using System;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Attestation.Views
{
    public interface ITextAnswerView : ITaggedView
    {
        /// <summary>
        /// A singe liner keyboard "done" key should have it's tap returned here. The container should tell the view
        /// to hide the keyboard.
        /// </summary>
        IObservable<object> KeyboardDoneTap { get; }

        /// <summary>
        /// The responses entered into this view will be combined to build up the answer text.
        /// </summary>
        IObservable<string> ResponseText { get; }

        /// <summary>
        /// Replaces the displayed answer text, for example when returning to an answered question.
        /// </summary>
        void SetText(string text);
    }
}
