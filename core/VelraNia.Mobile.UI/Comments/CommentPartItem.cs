/*
 * Pairs a piece of comment text with a length value, both set together by the constructor.
 */
namespace VelraNia.Mobile.UI.Comments
{
    public class CommentPartItem
    {
        public string Text { get; set; }
        public int Length { get; set; }

        public CommentPartItem(string givenText, int givenLength)
        {
            Text = givenText;
            Length = givenLength;
        }
    }
}
