/*
 * Abstract base for application messages; it holds an optional sender object, which the
 * parameterless constructor leaves null.
 */
namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    public abstract class ApplicationMessage
    {
        public object Sender { get; }

        public ApplicationMessage(object sender) => Sender = sender;

        public ApplicationMessage() : this(null) { }
    }
}
