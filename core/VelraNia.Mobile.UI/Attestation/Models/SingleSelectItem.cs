using System.Linq;

namespace VelraNia.Mobile.UI.Attestation.Models
{
    /// <summary>
    /// A single-select survey choice item
    /// </summary>
    public class SingleSelectItem
    {
        public int Id { get; }
        public int QuestionId { get; }
        public string DisplayText { get; }
        public int Ordinal { get; }
        /// <summary>
        /// This is the only mutable member, and MapSelectedItems sets it in place.
        /// </summary>
        public bool IsSelected { get; set; }

        public SingleSelectItem(int id, int questionId, string displayText, int ordinal)
        {
            Id = id;
            QuestionId = questionId;
            DisplayText = displayText;
            Ordinal = ordinal;
        }

        /// <summary>
        /// Sets the IsSelected status based on the incoming selected id.
        /// All others in collection are set to false.
        /// </summary>
        /// <param name="items">The complete list of SingleSelectItems.</param>
        /// <param name="selectedItemId">The id of the item selected, or null to deselect all items.</param>
        /// <returns>The updated SingleSelectItems collection.</returns>
        public static SingleSelectItem[] MapSelectedItems(SingleSelectItem[] items, int? selectedItemId)
        {
            // A null collection yields an empty array rather than null.
            if (items == null)
                return new SingleSelectItem[0];

            if (!selectedItemId.HasValue)
                return items.Select(i => { i.IsSelected = false; return i; }).ToArray();

            // Compares against the nullable id. For example, a selected id of 7 marks only the
            // item with Id 7, and if no item matches, all items end up false.
            return items.Select(i => { i.IsSelected = i.Id == selectedItemId; return i; }).ToArray();
        }
    }
}
