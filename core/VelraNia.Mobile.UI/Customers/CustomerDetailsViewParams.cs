/*
 * Carries the ids that choose the customer to show (server id, plus an optional local id that
 * takes precedence when loading), an optional comment id and the starting communication tab.
 */
namespace VelraNia.Mobile.UI.Customers
{
    public class CustomerDetailsViewParam
    {
        public int? CustomerId { get; private set; }
        public int? LocalCustomerId { get; private set; }
        public int? CommentId { get; private set; }

        public int SelectedTabId { get; set; }

        public CustomerDetailsViewParam(
            int? customerId,
            int? localCustomerId = null,
            int selectedTabId = 0,
            int? commentId = null)
        {
            CustomerId = customerId;
            LocalCustomerId = localCustomerId;
            CommentId = commentId;
            SelectedTabId = selectedTabId;
        }
    }
}
