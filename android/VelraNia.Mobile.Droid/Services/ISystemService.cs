namespace VelraNia.Mobile.Droid.Services
{
    using System;

    /// <summary>
    /// Device state exposed as an observable so subscribers react to changes.
    /// </summary>
    public interface ISystemService
    {
        IObservable<double> PowerLevel { get; }
    }
}
