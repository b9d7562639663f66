using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace VelraNia.Mobile.Services.DataPersistence
{
    /// <summary>
    /// Lists of ids longer than InClauseLimit have to be split across several queries.
    /// </summary>
    public interface IDataAccess<T>
    {
        IEnumerable<T> Get();
        IEnumerable<T> Get(Expression<Func<T, bool>> predicate);
        T Find(Expression<Func<T, bool>> predicate);

        // The stored rows only, without the child data that Get adds
        IEnumerable<T> GetBase();
        IEnumerable<T> GetBase(Expression<Func<T, bool>> predicate);

        int Insert(T entity);
        int InsertAll(IEnumerable<T> entities);
        int InsertOrReplace(T entity);
        int InsertOrReplaceAll(IEnumerable<T> entities);
        int Update(T entity);
        int UpdateAll(IEnumerable<T> entities);
        int Delete(T entity);
        int DeleteAll(IEnumerable<T> entities);

        // Most values that one 'IN (...)' query may take
        int InClauseLimit();
    }
}
