/*
 * Wraps an array of SingleSelectItem, keeping the reference as passed, with no copying or null
 * checks.
 */
namespace VelraNia.Mobile.UI.Attestation.Models
{
    public class SingleSelectAnswerViewParams
    {
        public SingleSelectItem[] Items { get;  }

        public SingleSelectAnswerViewParams(SingleSelectItem[] items)
        {
            Items = items;
        }
    }
}
