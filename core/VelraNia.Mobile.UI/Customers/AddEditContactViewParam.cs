/*
 * Carries the navigation arguments for the add/edit contact screen: the customer's local id, an
 * optional contact id (null means add) and an optional job to link the saved contact to.
 */
namespace VelraNia.Mobile.UI.Customers
{
    public class AddEditContactViewParam
    {
        public int LocalCustomerId { get; private set; }
        public int? LocalContactId { get; private set; }
        public int? LocalJobId { get; private set; }

        public AddEditContactViewParam(int localCustomerId = 0, int? localContactId = null, int? localJobId = null)
        {
            LocalCustomerId = localCustomerId;
            LocalContactId = localContactId;
            LocalJobId = localJobId;
        }
    }
}
