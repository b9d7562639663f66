/*
 * Holds one tab of the communication screen: its id, name, view and buttons, plus an order that
 * stays 0 until the tab builder numbers it by position, and a settable selected flag.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Comments
{
	public class CommunicationTab
	{
		public int TabId { get; }
		public string Name { get; }
		public IView View { get; }
		public List<CommunicationButton> ButtonList { get; }
		
		public int Order { get; set; }
		public bool IsSelected { get; set; }

		public CommunicationTab(int tabId, string name, IView view, List<CommunicationButton> buttonList, bool isSelected)
		{
			TabId = tabId;
			Name = name;
			View = view;
			ButtonList = buttonList;
			IsSelected = isSelected;
			Order = 0;
		}
	}
}
