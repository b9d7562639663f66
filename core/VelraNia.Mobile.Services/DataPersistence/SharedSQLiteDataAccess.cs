using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using VelraNia.Mobile.Data;

namespace VelraNia.Mobile.Services.DataPersistence
{
    /// <summary>
    /// Get and Find add no child data here and return the same rows as GetBase; subclasses may
    /// override them.
    /// </summary>
    public class SharedSQLiteDataAccess<T> : IDataAccess<T> where T : new()
    {
        // SQLite's default limit of host parameters in one statement
        private const int MaxInClauseValues = 999;

        private readonly IVelraNiaDatabase _database;

        public SharedSQLiteDataAccess(IVelraNiaDatabase db)
        {
            _database = db;
        }

        #region IDataAccess Members

        public virtual IEnumerable<T> Get()
        {
            return GetBase();
        }

        public virtual IEnumerable<T> Get(Expression<Func<T, bool>> predicate)
        {
            return GetBase(predicate);
        }

        public virtual T Find(Expression<Func<T, bool>> predicate)
        {
            // Loads every matching row before taking the first; returns default(T) when none
            // match.
            return GetBase(predicate).FirstOrDefault();
        }

        public virtual IEnumerable<T> GetBase()
        {
            // ToList runs the query now, so enumerating the result again never queries the table
            // again.
            return _database.GetTable<T>().ToList();
        }

        public virtual IEnumerable<T> GetBase(Expression<Func<T, bool>> predicate)
        {
            return _database.GetTable(predicate).ToList();
        }

        public virtual int Insert(T entity)
        {
            return _database.Insert(entity);
        }

        public virtual int InsertAll(IEnumerable<T> entities)
        {
            return _database.InsertAll(entities);
        }

        public virtual int InsertOrReplace(T entity)
        {
            return _database.InsertOrReplace(entity);
        }

        public virtual int InsertOrReplaceAll(IEnumerable<T> entities)
        {
            return _database.InsertOrReplaceAll(entities);
        }

        public virtual int Update(T entity)
        {
            return _database.Update(entity);
        }

        public virtual int UpdateAll(IEnumerable<T> entities)
        {
            return _database.UpdateAll(entities);
        }

        public virtual int Delete(T entity)
        {
            return _database.Delete(entity);
        }

        public virtual int DeleteAll(IEnumerable<T> entities)
        {
            return _database.DeleteAll(entities);
        }

        public int InClauseLimit()
        {
            return MaxInClauseValues;
        }

        #endregion IDataAccess Members
    }
}
