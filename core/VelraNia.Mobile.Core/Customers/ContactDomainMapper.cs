/*
 * Converts contacts between the Contact entity and ContactModel in both directions. Each phone
 * goes through the injected phone mapper, so phone fields are handled in one place. Entities built
 * from models are flagged IsSynced, and their phones are stamped with the contact's id. Models
 * built from entities get -1 as their id when the entity has none.
 */
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Customers
{
    public class ContactDomainMapper : IDomainMapper<Contact, ContactModel>
    {
        private readonly IDomainMapper<ContactPhone, ContactPhoneModel> _contactPhoneDomainMapper;

        public ContactDomainMapper(IDomainMapper<ContactPhone, ContactPhoneModel> contactPhoneDomainMapper)
        {
            _contactPhoneDomainMapper = contactPhoneDomainMapper;
        }

        /// <summary>
        /// CustomerId is not set here; when contacts are mapped as part of a customer,
        /// CustomerDomainMapper assigns it afterwards.
        /// </summary>
        public Contact MapToEntity(ContactModel model)
        {
            return new Contact
            {
                ContactId = model.ContactId,
                FirstName = model.FirstName,
                LastName = model.LastName,
                Role = model.Role,
                Email = model.Email,
                Notes = model.Notes,
                IsPrimary = model.IsPrimary,
                DateCreated = model.DateCreated,
                DateUpdated = model.DateUpdated,
                DateDeleted = model.DateDeleted,
                IsSynced = true,
                Phones = model.Phones?.Select(a =>
                {
                    var entity = _contactPhoneDomainMapper.MapToEntity(a);
                    // The phone mapper leaves ContactId unset, so it is copied from the parent
                    // model to tie each phone to its contact; a null Phones list stays null rather
                    // than becoming empty.
                    entity.ContactId = model.ContactId;
                    return entity;
                }).ToList(),
                JobIds = model.JobIds.ToList()
            };
        }

        public ContactModel MapToModel(Contact entity)
        {
            return new ContactModel
            {
                ContactId = entity.ContactId ?? -1,
                RemoteId = entity.Id,
                CustomerId = entity.CustomerId,
                FirstName = entity.FirstName,
                LastName = entity.LastName,
                Role = entity.Role,
                Email = entity.Email,
                Notes = entity.Notes,
                IsPrimary = entity.IsPrimary,
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted,
                Phones = entity.Phones?.Select(a => _contactPhoneDomainMapper.MapToModel(a)).ToList(),
                JobIds = entity.JobIds
            };
        }
    }
}
