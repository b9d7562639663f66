namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    ///     A state machine over the given states, moved on by the given triggers.
    /// </summary>
    public interface IState<TState, TTrigger>
    {
    }
}
