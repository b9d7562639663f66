/*
 * A tagged view that exposes only continue and cancel taps as observable streams.
 */
using System;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Attestation.Views
{
    public interface IFirstTimeView : ITaggedView
    {
        IObservable<object> ContinueTap { get; }

        IObservable<object> CancelTap { get; }
    }
}
