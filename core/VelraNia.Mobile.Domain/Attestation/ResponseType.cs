/*
 * Response kinds stored as a byte in Question.ResponseTypeCode, so their values must fit 0 to 255.
 */
namespace VelraNia.Mobile.Domain.Attestation
{
    public enum ResponseType
    {
        None = 0,
        SingleSelect = 1,
        Text = 2
    }
}
