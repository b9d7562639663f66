/*
 * Copies quote and invoice settings between the QuoteSettingsModel form and the QuoteSettings
 * domain form, one property at a time, through the two methods of the IDomainMapper contract. Both
 * directions carry the same twenty-one properties, so a round trip returns the same values; a
 * property added to either type must be added to both methods or it is silently dropped.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// Holds no state, so one instance can serve any number of calls.
    /// </summary>
    public class QuoteSettingsDomainMapper : IDomainMapper<QuoteSettings, QuoteSettingsModel>
    {
        #region Interface Members

        /// <summary>
        /// Builds a new QuoteSettings from the model; the model is not checked for null, so a null
        /// argument throws on the first property read.
        /// </summary>
        public QuoteSettings MapToEntity(QuoteSettingsModel model)
        {

        	// The audit dates, DateDeleted included, are copied as given rather than set here, so
        	// whoever fills the model decides them.
        	return 	new QuoteSettings()
            {
                CompanyId = model.CompanyId,
                QuoteDisplayIdAuto = model.QuoteDisplayIdAuto,
                InvoiceDisplayIdAuto = model.InvoiceDisplayIdAuto,
                LogoId = model.LogoId,
                CompanyDisplayName = model.CompanyDisplayName,
                Email = model.Email,
                Phone = model.Phone,
                QuoteFooter = model.QuoteFooter,
                InvoiceFooter = model.InvoiceFooter,
                Street = model.Street,
                City = model.City,
                StateProvidence = model.StateProvidence,
                Country = model.Country,
                PostalCode = model.PostalCode,
                QuoteEmailMessage = model.QuoteEmailMessage,
                QuoteEmailSubject = model.QuoteEmailSubject,
                InvoiceEmailMessage = model.InvoiceEmailMessage,
                InvoiceEmailSubject = model.InvoiceEmailSubject,
                DateCreated = model.DateCreated,
                DateUpdated = model.DateUpdated,
                DateDeleted = model.DateDeleted
            };
        }

        /// <summary>
        /// Mirror of MapToEntity, building a new model from the entity, and likewise unguarded
        /// against a null entity.
        /// </summary>
        public QuoteSettingsModel MapToModel(QuoteSettings entity)
        {
            return new QuoteSettingsModel()
            {
                CompanyId = entity.CompanyId,
                QuoteDisplayIdAuto = entity.QuoteDisplayIdAuto,
                InvoiceDisplayIdAuto = entity.InvoiceDisplayIdAuto,
                LogoId = entity.LogoId,
                CompanyDisplayName = entity.CompanyDisplayName,
                Email = entity.Email,
                Phone = entity.Phone,
                QuoteFooter = entity.QuoteFooter,
                InvoiceFooter = entity.InvoiceFooter,
                Street = entity.Street,
                City = entity.City,
                StateProvidence = entity.StateProvidence,
                Country = entity.Country,
                PostalCode = entity.PostalCode,
                QuoteEmailMessage = entity.QuoteEmailMessage,
                QuoteEmailSubject = entity.QuoteEmailSubject,
                InvoiceEmailMessage = entity.InvoiceEmailMessage,
                InvoiceEmailSubject = entity.InvoiceEmailSubject,
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted
            };
        }

        #endregion
    }


}
