/*
 * Turns the stored attachments for one local record into UI models, newest first, optionally
 * capped at a count. It reads the attachments through the attachment service and maps each
 * non-null one with the domain mapper. Any exception thrown while building the query goes to the
 * reporting service, and an empty sequence is returned in its place.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.UI.Helpers
{
    public class AttachmentsHelper : IAttachmentsHelper
    {
        /// <summary>
        /// Invoked on each call, so the user is read when attachments are requested; the result is
        /// cast to AuthenticatedUser.
        /// </summary>
        private readonly Func<User> _getUser;
        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly IReportingService _reportingService;
        private readonly IDomainMapper<Attachment, AttachmentModel> _attMobileDomainMapper;

        public AttachmentsHelper(Func<User> getUser, IAttachmentServiceV2 attachmentService, IDomainMapper<Attachment, AttachmentModel> attMobileDomainMapper, IReportingService reportingService)
        {
            this._getUser = getUser;
            this._attachmentService = attachmentService;
            this._attMobileDomainMapper = attMobileDomainMapper;
            this._reportingService = reportingService;
        }

        /// <summary>
        /// A null service result goes through EmptyIfNull and null entries are dropped before
        /// mapping. A limit of zero or less means no cap; e.g. limit 5 over 12 attachments yields
        /// the 5 with the latest DateCreated.
        /// </summary>
        public IEnumerable<AttachmentModel> GetOrderedClockEventAttachments(int localId, int limit = 0)
        {
            try
            {
                var attachments = _attachmentService.GetAttachments(localId);
                var user = this._getUser() as AuthenticatedUser;
                var userDateFormat = user.Employee.DateTimeFormat;
                var attachmentModels = attachments.EmptyIfNull()
                    .Where(a => a != null)
                    .Select(a => _attMobileDomainMapper.MapToModel(a))
                    .OrderByDescending(x => x.DateCreated);
                
                return limit > 0 ? attachmentModels.Take(limit) : attachmentModels; //only query as much data as needed
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                return Enumerable.Empty<AttachmentModel>();
            }
        }
    }
}
