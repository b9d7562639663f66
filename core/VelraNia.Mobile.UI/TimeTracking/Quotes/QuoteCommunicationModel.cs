/*
 * Builds the view model for a quote's communication screen from three tabs, Summary, Requested
 * Changes and Comments, each wrapping a view from the factory. It then derives the tab, view,
 * button and mapping lookups that the communication index uses from that one list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Comments;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteCommunicationModel : ICommunicationIndexViewsModel
    {
        private readonly int? _associationId;

        public CommentAssociationType AssociationType { get; }

        public int? AssociationId
        {
            get { return _associationId; }
        }

        public Guid? AssociationGuid { get; }

        public List<Mobile.Views.IView> Views { get; }

        public List<(string, int)> Tabs { get; }

        public List<CommunicationButton> Buttons { get; }

        public Dictionary<string, List<string>> ButtonMapping { get; }

        public Dictionary<int, CommunicationTab> TabMapping { get; }

        public QuoteCommunicationModel(IViewFactory viewFactory, QuoteSummaryEntityParam entity)
        {
            AssociationType = CommentAssociationType.Quote;
            // The integer id stays null, so the quote is identified only by AssociationGuid, which
            // also goes into the comment parameters below.
            _associationId = null;
            AssociationGuid = entity.Quote.QuoteId;

            var communicationTabList = new List<CommunicationTab>();
            // Summary is the only tab built with the final constructor flag set to true.
            var quoteSummaryTab = new CommunicationTab(CommunicationTabId.Summary, LocalizedStrings.Summary.ToUpper(), viewFactory.GetView<IQuoteSummaryView>(entity), new List<CommunicationButton>() { }, true);
            communicationTabList.Add(quoteSummaryTab);

            var quoteReqChangesTab = new CommunicationTab(CommunicationTabId.RequestedChanges, LocalizedStrings.RequestedChanges.ToUpper(), viewFactory.GetView<IQuoteRequestedChangesView>(entity), new List<CommunicationButton>() { }, false);
            communicationTabList.Add(quoteReqChangesTab);

            var commentsParams = new CommentEntityParams(AssociationType,
                AssociationId, 
                AssociationGuid, 
                null,
                null,
                null,
                null);

            var commentsTab = new CommunicationTab(CommunicationTabId.Comments, LocalizedStrings.Comments.ToUpper(), viewFactory.GetView<ICommentIndexView>(commentsParams),
                new List<CommunicationButton>()
                {
                    new CommunicationButton(LocalizedStrings.Comment, "plus")
                }, false);
            communicationTabList.Add(commentsTab);

            // Orders follow list position, giving Summary 0, RequestedChanges 1 and Comments 2;
            // these orders become the TabMapping keys that tab indexes and CurrentTab are matched
            // against.
            var currentOrder = 0;
            foreach (var tab in communicationTabList)
            {
                tab.Order = currentOrder++;
            }

            TabMapping = communicationTabList.OrderBy(a => a.Order).ToDictionary(a => a.Order, a => a);
            Views = communicationTabList.Select(a => a.View).ToList();
            Tabs = communicationTabList.Select(a => (a.Name, a.Order)).ToList();
            // Only the Comments tab has a button, so Buttons holds the single Comment button.
            Buttons = communicationTabList.SelectMany(a => a.ButtonList).ToList();
            // Keyed by the uppercased tab name; ToDictionary throws if two tabs share a name, for
            // example if two localized labels uppercase to the same text.
            ButtonMapping = communicationTabList.ToDictionary(a => a.Name, a => a.ButtonList.Select(b => b.Text).ToList());
        }
    }
}
