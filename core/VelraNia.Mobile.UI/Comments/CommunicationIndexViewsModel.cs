/*
 * Builds the set of tabs for a communication screen tied to a job or a customer. The constructor
 * creates comment, contact, attachment, job, quote and invoice tabs, each wrapping a view from the
 * view factory. It then keeps a subset of them in a fixed order, chosen by association type and by
 * the quote, invoice and customer flags. It numbers the kept tabs by position and derives the
 * views, tab names, buttons and lookup tables from that one list, so all of them share the same
 * order. Picker tabs get loader delegates that query the picker helper, and they pass selections
 * on to the entity param callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Invoices;
using VelraNia.Mobile.UI.Invoices.InvoiceSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Comments
{
	public class CommunicationIndexViewsModel : ICommunicationIndexViewsModel
	{
		private readonly IPickerHelper _pickerHelper;
		private readonly JobEntityParams _jobEntityParams;
		private readonly ContactEntityParams _contactEntityParams;
		private readonly Models.QuoteEntityParams _quoteEntityParams;
		private readonly InvoiceEntityParams _invoiceEntityParams;
		/// <summary>
		/// Starts true and turns false only for a job association with no customer id, which keeps
		/// the Contacts tab out.
		/// </summary>
		private readonly bool _jobHasCustomer = true;
		private readonly bool _quotesEnabled;
		private readonly bool _invoicesEnabled;
		public CommentAssociationType AssociationType { get; }
		public int? AssociationId { get; }
		public Guid? AssociationGuid { get; }
		public List<IView> Views { get; }
		/// <summary>
		/// Pairs each kept tab's display name with its position.
		/// </summary>
		public List<(string, int)> Tabs { get; }
		public List<CommunicationButton> Buttons { get;}
		/// <summary>
		/// Maps each tab name to its button captions; because it is built with ToDictionary, the
		/// kept tab names must be distinct.
		/// </summary>
		public Dictionary<string, List<string>> ButtonMapping { get; }
		/// <summary>
		/// Keyed by tab position, which runs from 0 to the tab count minus one.
		/// </summary>
		public Dictionary<int, CommunicationTab> TabMapping { get; }

		public CommunicationIndexViewsModel(
			IViewFactory viewFactory, CommentAssociationType associationType, int? associationId, 
			Guid? associationGuid, object record, int? customerId, bool canAddContact, IPickerHelper pickerHelper,
			JobEntityParams jobEntityParams, ContactEntityParams contactEntityParams,
			Models.QuoteEntityParams quoteEntityParams, InvoiceEntityParams invoiceEntityParams, 
			bool quotesEnabled, bool invoicesEnabled)
		{
			AssociationType = associationType;
			AssociationId = associationId;
			AssociationGuid = associationGuid;
			_pickerHelper = pickerHelper;
			_jobEntityParams = jobEntityParams;
			_contactEntityParams = contactEntityParams;
			_quoteEntityParams = quoteEntityParams;
			_invoiceEntityParams = invoiceEntityParams;
			_quotesEnabled = quotesEnabled;
			_invoicesEnabled = invoicesEnabled;

			var comViewList = new List<CommunicationTab>();

			if (CommentAssociationType.Job.Equals(associationType) && !customerId.HasValue)
			{
				_jobHasCustomer = false;
			}

			// One comment param set feeds both the Comments and Attachments views, and record must
			// be null or a boxed int for this cast.
			var commentEntityParams = new CommentEntityParams(associationType, associationId, associationGuid, (int?) record);
			
			// Comments is the only tab created with isSelected true.
			var commentTabItem = new CommunicationTab(CommunicationTabId.Comments, LocalizedStrings.Comments.ToUpper(),
				viewFactory.GetView<ICommentIndexView>(commentEntityParams),
				new List<CommunicationButton>{new CommunicationButton(LocalizedStrings.Comment, "plus")}, true);
			
			// The loader asks the picker helper for the associated entity's contacts and hands a
			// chosen contact to ContactSelected.
			var contactListViewParams = new ContactListViewParam(associationId, associationGuid, associationType, async () =>
				await _pickerHelper.GetContactItems(associationType, associationId, associationGuid),
				selectedContact => 
					_contactEntityParams.ContactSelected(selectedContact), null, () => Task.FromResult(false),
				string.Empty, PickerType.CustomerContact);
			
			// The add-contact button appears only when canAddContact is true.
			var contactTabItem = new CommunicationTab(CommunicationTabId.Contacts, LocalizedStrings.Contacts.ToUpper(),
				viewFactory.GetPickerView<IContactsListView, ContactPickerItem>(contactListViewParams), 
				(canAddContact) ? new List<CommunicationButton>{new CommunicationButton(LocalizedStrings.Contact, "plus")} : new List<CommunicationButton>(), false);
			
			var attachmentTabItem = new CommunicationTab(CommunicationTabId.Attachments, LocalizedStrings.Attachments.ToUpper(),
				viewFactory.GetView<ICommentAttachmentIndexView>(commentEntityParams), 
				new List<CommunicationButton> {new CommunicationButton(LocalizedStrings.Attachment, "plus")}, false);
			
			// Keeps only job items whose CustomerId equals associationId, so the association id is
			// read as a customer id here; associationId.Value is read only when the loader runs,
			// and this tab is kept only for customer associations.
			var searchJobParam = new JobSearchViewParams(
				async () => (await _pickerHelper.GetJobItems(false, PickerType.JobSearch))
					.Where(a => a.ItemType == PickerDataItemType.Job && a.Job.CustomerId == associationId.Value),
				selectedJob => _jobEntityParams.JobSelected(selectedJob), null, () => Task.FromResult(true), true, false,
				string.Empty, PickerType.JobSearch);

			var jobTabItem = new CommunicationTab(CommunicationTabId.Jobs, LocalizedStrings.Jobs.ToUpper(),
				viewFactory.GetPickerView<IJobSearchIndexView, JobPickerItem>(searchJobParam), 
				new List<CommunicationButton>(), false);
			
			var searchQuoteParam = new QuoteSearchViewParams(
				async () =>
				{
					// A customer association looks up quotes by customerId and a job association
					// by associationId; both keep only Quote items, and any other type yields an
					// empty list.
					if (CommentAssociationType.Customer.Equals(associationType))
					{
						return (await _pickerHelper.GetQuoteItems(associationType, customerId.Value, associationGuid))
							.Where(a => a.ItemType == PickerDataItemType.Quote);
					}
					else if (CommentAssociationType.Job.Equals(associationType))
					{
						return (await _pickerHelper.GetQuoteItems(associationType, associationId, associationGuid))
							.Where(a => a.ItemType == PickerDataItemType.Quote);
					}

					return Enumerable.Empty<QuotePickerItem>();
				},
				selectedQuote => _quoteEntityParams?.QuoteSelected?.Invoke(selectedQuote), null, () => Task.FromResult(true), true, false,
				string.Empty, PickerType.QuotePicker);

			var quoteTabItem = new CommunicationTab(CommunicationTabId.Quotes, LocalizedStrings.Quotes.ToUpper(),
				viewFactory.GetPickerView<IQuotePickerView, QuotePickerItem>(searchQuoteParam),
				new List<CommunicationButton>(), false);

			var searchInvoiceParam = new InvoiceSearchViewParams(
				async () => await getInvoices(associationType, customerId, associationGuid, associationId),
				
				invoicePicker => _invoiceEntityParams.InvoiceSelected?.Invoke(invoicePicker), 
				null,
				() => Task.FromResult(true), true, false, string.Empty, PickerType.InvoicePicker);

			var invoiceTabItem = new CommunicationTab(CommunicationTabId.Invoices, LocalizedStrings.Invoices,
				viewFactory.GetPickerView<IInvoicePickerView, InvoicePickerItem>(searchInvoiceParam),
				new List<CommunicationButton>(), false);

			// Example: a job with quotes on, invoices off and a customer gives Comments 0, Quotes
			// 1, Contacts 2, Attachments 3.
			if (CommentAssociationType.Job.Equals(associationType))
			{
				comViewList.Add(commentTabItem);
				if (_quotesEnabled)
				{
					comViewList.Add(quoteTabItem);
				}

				if (_invoicesEnabled)
				{
					comViewList.Add(invoiceTabItem);
				}

				if (_jobHasCustomer)
				{
					comViewList.Add(contactTabItem);
				}
				comViewList.Add(attachmentTabItem);
			}
			else if (CommentAssociationType.Customer.Equals(associationType))
			{
				// Customer order is Jobs, then Quotes and Invoices if enabled, then Contacts,
				// Comments and Attachments; any other association type keeps no tabs, so every
				// derived collection is empty.
				comViewList.Add(jobTabItem);
				if (_quotesEnabled)
				{
					comViewList.Add(quoteTabItem);
				}
				if (_invoicesEnabled)
				{
					comViewList.Add(invoiceTabItem);
				}
				comViewList.Add(contactTabItem);
				comViewList.Add(commentTabItem);
				comViewList.Add(attachmentTabItem);
			}
			
			// Numbering runs only after the list is final, because the collections below rely on
			// Order matching each tab's position.
			var tabIndex = 0;
			foreach (var comVw in comViewList)
			{
				comVw.Order = tabIndex++;
			}

			// The keys are 0..n-1 and unique, so ToDictionary cannot collide.
			TabMapping = comViewList.OrderBy(a => a.Order).ToDictionary(a => a.Order, a => a);
			
			// Views, Tabs and Buttons keep list order, so Views[i] belongs to the tab whose Order
			// is i.
			Views = comViewList.Select(a => a.View).ToList();
			Tabs = comViewList.Select(a => (a.Name, a.Order)).ToList();
			// Flattens buttons in tab order; only Comments, Attachments and, if allowed, Contacts
			// carry a plus button.
			Buttons = comViewList.SelectMany(a => a.ButtonList).ToList();
			ButtonMapping = comViewList.ToDictionary(a => a.Name, a =>
				a.ButtonList.Select(b => b.Text).ToList());
		}
		/// <summary>
		/// Branches the same way as the quote loader, but returns the helper's items without
		/// filtering by item type.
		/// </summary>
		private async Task<IEnumerable<InvoicePickerItem>> getInvoices(CommentAssociationType associationType, 
			int? customerId, Guid? associationGuid, int? associationId)
		{
			if (CommentAssociationType.Customer.Equals(associationType))
			{
				return await _pickerHelper.GetInvoiceItems(associationType, customerId.Value, associationGuid);
			}
			else if (CommentAssociationType.Job.Equals(associationType))
			{
				return await _pickerHelper.GetInvoiceItems(associationType, associationId, associationGuid);
			}

			return Enumerable.Empty<InvoicePickerItem>();
		}
	}
}
