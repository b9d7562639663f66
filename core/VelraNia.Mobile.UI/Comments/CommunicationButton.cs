/*
 * Immutable pair of a button's label and its icon text, fixed at construction.
 */
namespace VelraNia.Mobile.UI.Comments
{
    public class CommunicationButton
    {
        public string Text { get; }
        public string IconText { get; }

        public CommunicationButton(string text, string iconText)
        {
            Text = text;
            IconText = iconText;
        }
    }
}
