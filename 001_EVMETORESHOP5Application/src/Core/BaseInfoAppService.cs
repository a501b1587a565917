/*
 * Gives sheet services a shared pipeline over one repository set. LoadData turns the entity set
 * into list DTOs with an expression built from matching property names and types, so filtering,
 * counting, sorting and paging all run in the database. QueryEntity filters entities, loads the
 * first one and copies it into a detail DTO by reflection. Derived classes supply entity
 * construction, the default order, Insert and Modify, which call the empty Before/After/DealReturn
 * hooks in a fixed order. Delete is complete here: it opens a transaction, lets
 * ValidateBeforeDelete veto, then removes, saves and commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Base of the services that keep one kind of sheet: list (LoadData), read (QueryEntity),
    /// insert, modify and delete, with hooks around each step. A list row (TDTO) and a sheet
    /// (TDetailDTO) are read from the entity's columns of the same names.
    /// </summary>
    public abstract class BaseInfoAppService<TDTO, TDetailDTO, TEntity> : BaseAppService
        where TDTO : BaseEntityDTO, new()
        where TDetailDTO : BaseEntityDTO, new()
        where TEntity : class, new()
    {
        public BaseInfoAppService()
        {
        }

        /// <summary>
        /// The Before/After hooks run inside the caller's open transaction, so an exception thrown
        /// from one rolls the whole save back.
        /// </summary>
        protected virtual void BeforeInsert(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void AfterInsert(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void BeforeModify(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void AfterModify(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>
        /// Derived Insert and Modify call these after the commit, to adjust the DTO they return; a
        /// throw here still makes them report failure, although the rows are already saved.
        /// </summary>
        protected virtual void DealReturnDTOAfterInsert(TDetailDTO dto, TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        protected virtual void DealReturnDTOAfterModify(TDetailDTO dto, TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>
        /// Return false and set message to veto a delete; Delete then rolls back and passes the
        /// message out as its error.
        /// </summary>
        protected virtual bool ValidateBeforeDelete(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return true;
        }

        protected abstract TEntity CreateEntity(TDetailDTO dto, string operId);

        /// <summary>
        /// Builds, from a list row, the entity that Delete hands to Repository.Remove; it needs the
        /// key of the row to delete.
        /// </summary>
        protected abstract TEntity CreateEntityForDelete(TDTO dto);

        /// <summary>
        /// May return null, in which case LoadData leaves the rows unsorted.
        /// </summary>
        protected abstract Expression<Func<TDTO, object>> CreateDefaultOrderByExpression();

        /// <summary>
        /// The first sheet matching every condition, or null when there is none.
        /// </summary>
        public virtual TDetailDTO QueryEntity(List<Expression<Func<TEntity, bool>>> lstWhere)
        {
            // The conditions are chained with Where, so they combine with AND. An empty list
            // matches everything. Unlike exps in LoadData, lstWhere must not be null.
            IQueryable<TEntity> query = Repository.Set<TEntity>();
            foreach (var where in lstWhere)
            {
                query = query.Where(where);
            }
            TEntity entity = query.FirstOrDefault();
            // Copy runs in memory after the load, so the whole entity row is fetched before the
            // matching properties are copied.
            return entity == null ? null : Copy<TDetailDTO>(entity);
        }

        /// <summary>
        /// The list rows matching every condition, sorted by orderBy (the default order when
        /// null), one 1-based page when both pageIndex and pageSize are given, else all of them;
        /// total is the count of all matching rows.
        /// </summary>
        protected List<TDTO> LoadData(List<Expression<Func<TDTO, bool>>> exps, int? pageIndex, int? pageSize, Expression<Func<TDTO, object>> orderBy, bool? asc, out int total)
        {
            // The projection is an expression tree, not a delegate, so filters, count, sort and
            // page can be written against TDTO and still run in SQL.
            IQueryable<TDTO> query = Repository.Set<TEntity>().Select(ListProjection());
            // A null list means no filter.
            foreach (var exp in exps ?? new List<Expression<Func<TDTO, bool>>>())
            {
                query = query.Where(exp);
            }
            // Counted before paging, so total covers the whole filtered set: 53 matching rows with
            // pageSize 20 give total 53, while page 3 holds 13 rows.
            total = query.Count();
            orderBy = orderBy ?? CreateDefaultOrderByExpression();
            if (orderBy != null)
            {
                // orderBy is typed to return object, so a value-type key such as an int arrives
                // wrapped in a Convert; Queryable.OrderBy needs the real key type, which
                // StripConvert recovers.
                var key = StripConvert(orderBy);
                // Picks the two-parameter overload (source and key selector), not the one taking
                // an IComparer, and closes it over TDTO and the key type. Only asc == false sorts
                // descending; null or true sorts ascending.
                MethodInfo order = typeof(Queryable).GetMethods()
                    .First(m => m.Name == (asc == false ? "OrderByDescending" : "OrderBy") && m.GetParameters().Length == 2)
                    .MakeGenericMethod(typeof(TDTO), key.ReturnType);
                query = (IQueryable<TDTO>)order.Invoke(null, new object[] { query, key });
            }
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: page 3 with size 20 skips 40 rows and takes the next 20.
                // If either value is null, every row is returned.
                query = query.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return query.ToList();
        }

        public abstract TDetailDTO Insert(TDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error);

        public abstract TDetailDTO Modify(TDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error);

        public virtual bool Delete(TDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null row is a caller error: it throws rather than returning false with a message.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                // Built before the transaction, so a failure here comes back through error without
                // a transaction being opened.
                TEntity entity = CreateEntityForDelete(data);
                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    Repository.Remove(entity);
                    // Save runs before Commit. If either throws, Commit is skipped and disposing
                    // the transaction rolls it back, so nothing is removed and error holds the
                    // exception message.
                    Repository.Save();
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// entity => new TDTO { x = entity.x, ... } for the properties both have; a stop_flag the
        /// entity lacks is "1" for a stopped sheet (approve_flag "2") and "0" otherwise.
        /// </summary>
        private static Expression<Func<TEntity, TDTO>> ListProjection()
        {
            var e = Expression.Parameter(typeof(TEntity), "e");
            var bindings = new List<MemberBinding>();
            foreach (var target in typeof(TDTO).GetProperties().Where(p => p.CanWrite))
            {
                // Properties are paired by exact name and type: a TDTO decimal? against an entity
                // decimal is not bound and stays at its default.
                var source = typeof(TEntity).GetProperty(target.Name);
                if (source != null && source.PropertyType == target.PropertyType)
                {
                    bindings.Add(Expression.Bind(target, Expression.Property(e, source)));
                }
                else if (source == null && target.Name == "stop_flag" && typeof(TEntity).GetProperty("approve_flag") != null)
                {
                    // Used only when the entity has no stop_flag of its own, and translated to a
                    // CASE in SQL: approve_flag "2" gives "1", while any other value, including
                    // null, gives "0".
                    var stopped = Expression.Equal(Expression.Property(e, "approve_flag"), Expression.Constant("2"));
                    bindings.Add(Expression.Bind(target, Expression.Condition(stopped, Expression.Constant("1"), Expression.Constant("0"))));
                }
            }
            // A parameterless constructor with member bindings, which LINQ to Entities can turn
            // into a column list.
            return Expression.Lambda<Func<TEntity, TDTO>>(Expression.MemberInit(Expression.New(typeof(TDTO)), bindings), e);
        }

        private static LambdaExpression StripConvert(Expression<Func<TDTO, object>> orderBy)
        {
            // Only an outer Convert is removed: e => (object)e.amount becomes e => e.amount
            // returning decimal, while a string key has no Convert and passes through unchanged.
            var unary = orderBy.Body as UnaryExpression;
            var body = unary != null && unary.NodeType == ExpressionType.Convert ? unary.Operand : orderBy.Body;
            return Expression.Lambda(body, orderBy.Parameters);
        }

        /// <summary>
        /// A new T holding the values of the source's properties of the same names and types.
        /// </summary>
        private static T Copy<T>(object source) where T : new()
        {
            // Properties without a source of the same name and type keep TDetailDTO's defaults.
            // Values are assigned as they are, so a reference-type value is shared with the
            // entity, not cloned.
            T target = new T();
            foreach (PropertyInfo to in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                PropertyInfo from = source.GetType().GetProperty(to.Name);
                if (from != null && from.PropertyType == to.PropertyType)
                {
                    to.SetValue(target, from.GetValue(source, null), null);
                }
            }
            return target;
        }
    }
}
