/*
 * Lists the answer kinds for attestation questions; SelectSingle shares MultipleChoice's value, 1.
 */
using Newtonsoft.Json;

namespace VelraNia.Mobile.Models.Attestation
{
    public enum QuestionResponseType
    {
        None,
        MultipleChoice,
        Text,
        SelectSingle = MultipleChoice
    }
}
