/*
 * Declares two-way conversion between a domain type and a model type, one method per direction.
 */
namespace VelraNia.Mobile.Services.Mapping
{
    public interface IDomainMapper<TDomain, TModel>
    {
        TDomain MapToEntity(TModel model);
        TModel MapToModel(TDomain entity);
    }
}
