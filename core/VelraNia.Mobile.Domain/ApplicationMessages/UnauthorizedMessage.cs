/*
 * Message that carries no data beyond the sender it inherits from the base class.
 */
namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public class UnauthorizedMessage : ApplicationMessage
    {
        public UnauthorizedMessage(object sender) : base(sender)
        {
        }
    }
}
