using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Jobs
{
	/// <summary>
	/// Maps JobAddressModel to JobAddress and vice versa
	/// </summary>
	public class JobAddressDomainMapper : IDomainMapper<JobAddress, JobAddressModel>
	{
		#region IDomainMapper implementation
		/// <summary>
		/// Maps JobAddressModel to a JobAddress
		/// </summary>
		/// <param name="model">The JobAddressModel to be cast</param>
		/// <returns>Returns a JobAddress</returns>
		public JobAddress MapToEntity(JobAddressModel model)
		{
			// Local functions
			bool isModelNull() { return ReferenceEquals(model, null); }
			// An address whose five text parts are all null or empty counts as no address, so the
			// entity side gets null instead of an empty JobAddress. The ids are not part of this
			// check.
			bool isAddressNull() { return string.IsNullOrEmpty(model.City) && string.IsNullOrEmpty(model.Country) && string.IsNullOrEmpty(model.PostalCode) && string.IsNullOrEmpty(model.StateProv) && string.IsNullOrEmpty(model.Street); }

			// The null check on the model must run first, because isAddressNull reads the model's
			// fields.
			if (isModelNull() || isAddressNull())
				return null;

			return new JobAddress
			{
				JobAddressId = model.JobAddressId,
				JobId = model.JobId,
				City = model.City,
				Country = model.Country,
				PostalCode = model.PostalCode,
				State = model.StateProv,
				Street = model.Street
			};
		}

		/// <summary>
		/// Maps JobAddress to a JobAddressModel
		/// </summary>
		/// <param name="entity">The JobAddress to be cast</param>
		/// <returns>Returns a JobAddressModel</returns>
		public JobAddressModel MapToModel(JobAddress entity)
		{
			// Local functions
			bool isEntityNull() { return ReferenceEquals(entity, null); }

			if (isEntityNull())
				return null;

			// Unlike MapToEntity, this returns a model even when every address part is empty, so a
			// round trip of an empty address gives null.
			return new JobAddressModel
			{
				JobAddressId = entity.JobAddressId,
				JobId = entity.JobId,
				City = entity.City,
				Country = entity.Country,
				PostalCode = entity.PostalCode,
				StateProv = entity.State,
				Street = entity.Street
			};
		}
		#endregion
	}
}
