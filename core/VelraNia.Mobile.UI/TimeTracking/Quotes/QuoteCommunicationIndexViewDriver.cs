/*
 * Drives the quote communication tab screen: when the view appears it wires the tab and button tap
 * streams, attaches an optional button view, marks one tab in the views model as selected and
 * hands the model to the view. Tab taps go to the tab service, so its CurrentTab and CurrentTabId
 * decide which tab is selected the next time the view appears. A button tap whose text matches the
 * localized Comment label opens the add-comment view for the model's association. Subscriptions
 * are replaced on each appearance and released when the view completes.
 */
using System;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Comments;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteCommunicationIndexViewDriver : ViewDriver<IQuoteCommunicationIndexView>
    {
        private IDisposable _onTabTapped;
        private IDisposable _onButtonTapped;
        private readonly IViewFactory _viewFactory;
        private readonly ICommunicationIndexViewsModel _viewsModel;
        private readonly IQuoteCommunicationTabService _tabService;
        private readonly object _buttonView;

        public QuoteCommunicationIndexViewDriver(IQuoteCommunicationIndexView view, object buttonView, ICommunicationIndexViewsModel viewsModel, IQuoteCommunicationTabService tabService, IViewFactory viewFactory)
        {
            _viewsModel = viewsModel;
            _tabService = tabService;
            _viewFactory = viewFactory;
            _buttonView = buttonView;
            SetView(view);
        }

        protected override void OnViewAppeared(IQuoteCommunicationIndexView view)
        {
            _onTabTapped?.Dispose();
            // Each existing subscription is disposed before resubscribing, so repeated appearances
            // leave one handler per stream.
            _onTabTapped = view.OnTabTapped.Subscribe(OnTabTapped);
            _onButtonTapped?.Dispose();
            _onButtonTapped = view.OnButtonTapped.Subscribe((buttonText) =>
            {
                OnButtonTapped(buttonText);
            });

            if (_buttonView != null)
            {
                view.SetButtonView(_buttonView);
            }

            foreach (var tab in _viewsModel?.TabMapping)
            {
                if (tab.Key == _tabService.CurrentTab)
                {
                    tab.Value.IsSelected = true;
                }
                else
                {
                    tab.Value.IsSelected = false;
                }
            }
            // Becomes true only when some tab's TabId equals a non-default CurrentTabId; for
            // example, CurrentTabId Comments selects the Comments tab and skips the fallback
            // below.
            var check = false;
            if (_tabService.CurrentTabId != CommunicationTabId.Default)
            {
                foreach (var tab in _viewsModel?.TabMapping)
                {
                    if (tab.Value.TabId == _tabService.CurrentTabId)
                    {
                        tab.Value.IsSelected = true;
                        check = true;
                    }
                    else
                    {
                        tab.Value.IsSelected = false;
                    }
                }
            }

            // With the default id, or an id that no tab carries, selection falls back to the tab
            // whose order key equals CurrentTab.
            if (!check)
            {
                foreach (var tab in _viewsModel?.TabMapping)
                {
                    if (tab.Key == _tabService.CurrentTab)
                    {
                        tab.Value.IsSelected = true;
                    }
                    else
                    {
                        tab.Value.IsSelected = false;
                    }
                }
            }

            view?.SetViewData(_viewsModel);
        }

        protected override void OnViewCompleted()
        {
            _onTabTapped?.Dispose();
            _onTabTapped = null;
            _onButtonTapped?.Dispose();
            _onButtonTapped = null;
        }

        /// <summary>
        /// The index from the view is stored as the service's current tab; IsSelected flags are
        /// only reapplied the next time the view appears.
        /// </summary>
        private void OnTabTapped(int index)
        {
            _tabService.SetCurrentTab(index);
        }

        /// <summary>
        /// Navigates to the add comment view when the comment button is tapped on the communications view
        /// </summary>
        private void OnButtonTapped(string button)
        {
            // Null text becomes empty, so the comparison below is false instead of calling ToLower
            // on null; both sides are lowercased, so "COMMENT" and "comment" match.
            var buttonSpecified = button == null ? string.Empty : button.ToLower();

            if (LocalizedStrings.Comment.ToLower().Equals(buttonSpecified))
            {
                var param = new AddEditCommentParams()
                {
                    CommentAssociationType = _viewsModel.AssociationType,
                    AssociationId = _viewsModel.AssociationId,
                    AssociationGuid = _viewsModel.AssociationGuid
                };

                var view = _viewFactory.GetView<IAddEditCommentView>(param);
                View?.NavigateToView(view, "Comments", LocalizedStrings.Comment);
            }
        }
    }
}
