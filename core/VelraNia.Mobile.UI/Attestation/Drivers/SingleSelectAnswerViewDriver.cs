/*
 * Shows a list of choices. On each selection it re-maps the items against the chosen Id and sets
 * them on the view again, so the view reflects the current choice. The selection subscription
 * follows the view's appear and disappear.
 */
using System;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Attestation.Models;

namespace VelraNia.Mobile.UI.Attestation.Drivers {
	public class SingleSelectAnswerViewDriver : ViewDriver<ISingleSelectAnswerView> {
		readonly SingleSelectItem[] _items;
		IDisposable _choiceSelectedSub;

		public SingleSelectAnswerViewDriver(ISingleSelectAnswerView view, SingleSelectItem[] items) {
			_items = items;
			SetView(view);
		}

		protected override void OnViewReady(ISingleSelectAnswerView view) {
			view.OnChoicesSet(_items);
		}

		protected override void OnViewAppeared(ISingleSelectAnswerView view) {
			_choiceSelectedSub?.Dispose();
			_choiceSelectedSub = view.ChosenItem.Subscribe(OnChoiceSelected);
		}

		protected override void OnViewDisappeared(ISingleSelectAnswerView view) {
			_choiceSelectedSub?.Dispose();
			_choiceSelectedSub = null;
		}

		void OnChoiceSelected(SingleSelectItem item) {
			// A null item passes a null Id.
			var mappedItems = SingleSelectItem.MapSelectedItems(_items, item?.Id);
			View.OnChoicesSet(mappedItems);
		}
	}
}
