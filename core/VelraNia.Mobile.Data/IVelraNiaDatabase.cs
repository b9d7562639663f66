using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace VelraNia.Mobile.Data
{
    public interface IVelraNiaDatabase
    {
        void CreateAllTables();
        void DropAllTables();

        /// <summary>
        /// The new() constraint lets an implementation construct a T for each row it reads.
        /// </summary>
        IEnumerable<T> GetTable<T>() where T : new();
        IEnumerable<T> GetTable<T>(Expression<Func<T, bool>> predicate) where T : new();

        /// <summary>
        /// Each write method returns the int produced by the implementation.
        /// </summary>
        int Insert<T>(T entity);
        int InsertAll<T>(IEnumerable<T> entities);
        int InsertOrReplace<T>(T entity);
        int InsertOrReplaceAll<T>(IEnumerable<T> entities);
        int Update<T>(T entity);
        int UpdateAll<T>(IEnumerable<T> entities);
        int Delete<T>(T entity);
        int DeleteAll<T>(IEnumerable<T> entities);
    }
}
