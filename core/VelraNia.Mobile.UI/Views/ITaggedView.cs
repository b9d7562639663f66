/*
 * A view that carries a nullable Tag string.
 */
using VelraNia.Mobile.Views;

#nullable enable

namespace VelraNia.Mobile.UI.Views
{
    public interface ITaggedView : IView
    {
        string? Tag { get; }
    }
}
