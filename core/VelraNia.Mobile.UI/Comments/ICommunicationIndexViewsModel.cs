/*
 * Defines the integer tab ids and the model that configures the communication screen. The model
 * holds child views, tab pairs of text and integer, buttons, button and tab mappings, and the
 * association by type, optional integer id or optional Guid.
 */
using System.Collections.Generic;
using System;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Views;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;

namespace VelraNia.Mobile.UI.Comments
{
    /// <summary>
    /// Tab ids run from 0 to 8 with no gaps; Default and each named tab all have distinct values.
    /// </summary>
    public static class CommunicationTabId
    {
        public const int Default     = 0;
        public const int Comments    = 1;
        public const int Contacts    = 2;
        public const int Attachments = 3;
        public const int Jobs        = 4;
        public const int Quotes      = 5;
        public const int Summary     = 6;
        public const int RequestedChanges = 7;
        public const int Invoices = 8;
    }

    public interface ICommunicationIndexViewsModel
    {
        List<IView> Views { get; }

        List<(string, int)> Tabs { get; }
        
        List<CommunicationButton> Buttons { get; }
        
        Dictionary<string, List<string>> ButtonMapping { get; }
        
        Dictionary<int, CommunicationTab> TabMapping { get; }
        
        CommentAssociationType AssociationType { get; }
        
        int? AssociationId { get; }

        Guid? AssociationGuid { get; }
    }
}
