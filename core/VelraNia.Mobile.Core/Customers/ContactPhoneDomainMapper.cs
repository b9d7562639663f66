/*
 * Maps a single contact phone between its entity and model forms, copying number, type and
 * timestamps field by field.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Customers
{
    public class ContactPhoneDomainMapper : IDomainMapper<ContactPhone, ContactPhoneModel>
    {
        public ContactPhone MapToEntity(ContactPhoneModel model)
        {
            return new ContactPhone
            {
                ContactPhoneId = model.ContactPhoneId,
                Number = model.Number,
                Type = model.Type,
                DateCreated = model.DateCreated,
                DateUpdated = model.DateUpdated,
                DateDeleted = model.DateDeleted,
                IsSynced = true
            };
        }

        public ContactPhoneModel MapToModel(ContactPhone entity)
        {
            return new ContactPhoneModel
            {
                ContactPhoneId = entity.ContactPhoneId ?? -1,
                Number = entity.Number,
                Type = entity.Type,
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted
            };
        }
    }
}
