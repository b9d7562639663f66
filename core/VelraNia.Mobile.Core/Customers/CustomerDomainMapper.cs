/*
 * Converts customers between the Customer entity and CustomerModel, passing each contact through
 * the injected contact mapper, which in turn maps that contact's phones, so one call maps the
 * whole customer tree. Going to the entity, every contact receives the customer's id and the
 * result is flagged IsSynced; going to the model, a missing local id becomes -1.
 */
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Customers
{
    public class CustomerDomainMapper : IDomainMapper<Customer, CustomerModel>
    {
        private readonly IDomainMapper<Contact, ContactModel> _contactDomainMapper;

        public CustomerDomainMapper(IDomainMapper<Contact, ContactModel> contactDomainMapper)
        {
            _contactDomainMapper = contactDomainMapper;
        }

        public Customer MapToEntity(CustomerModel model)
        {
            return new Customer
            {
                CustomerId = model.CustomerId,
                Type = model.Type,
                IndividualContactId = model.RemoteIndividualContactId,
                ServerIndividualContactId = model.IndividualContactId,
                BusinessName = model.BusinessName,
                Street = model.Street,
                City = model.City,
                StateProvidence = model.StateProvidence,
                Country = model.Country,
                PostalCode = model.PostalCode,
                Phone = model.Phone,
                WebSite = model.WebSite,
                Notes = model.Notes,
                IsActive = model.IsActive,
                DateCreated = model.DateCreated,
                DateUpdated = model.DateUpdated,
                DateDeleted = model.DateDeleted,
                IsSynced = true,
                Contacts = model.Contacts?.Select(a =>
                {
                    var entity = _contactDomainMapper.MapToEntity(a);
                    // ContactDomainMapper never sets CustomerId, so it is assigned here from the
                    // parent; a null Contacts list stays null.
                    entity.CustomerId = model.CustomerId;
                    return entity;
                }).ToList()
            };
        }

        public CustomerModel MapToModel(Customer entity)
        {
            return new CustomerModel
            {
                CustomerId = entity.CustomerId ?? -1,
                RemoteId = entity.Id,
                Type = entity.Type,
                IndividualContactId = entity.ServerIndividualContactId,
                RemoteIndividualContactId = entity.IndividualContactId,
                BusinessName = entity.BusinessName,
                Street = entity.Street,
                City = entity.City,
                StateProvidence = entity.StateProvidence,
                Country = entity.Country,
                PostalCode = entity.PostalCode,
                Phone = entity.Phone,
                WebSite = entity.WebSite,
                Notes = entity.Notes,
                IsActive = entity.IsActive,
                DateCreated = entity.DateCreated,
                DateUpdated = entity.DateUpdated,
                DateDeleted = entity.DateDeleted,
                Contacts = entity.Contacts?.Select(a => _contactDomainMapper.MapToModel(a)).ToList()
            };
        }
    }
}
