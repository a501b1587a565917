using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Infrastructure.Repositories
{
    /// <summary>
    /// The main database (connection string "issESHOP5") as an EF6 context, mapped to the existing
    /// tables: one set per entity, named like its table. Changes made through Add, Update and
    /// Remove are written by Save.
    /// </summary>
    public class EvmetorRepository : DbContext
    {
        static EvmetorRepository()
        {
            // The schema comes from db/, so EF never creates or checks it.
            Database.SetInitializer<EvmetorRepository>(null);
        }

        public EvmetorRepository()
            : base("name=issESHOP5")
        {
        }

        public DbSet<t_bd_branch_info> t_bd_branch_info { get; set; }

        public DbSet<t_bd_supcust_info> t_bd_supcust_info { get; set; }

        public DbSet<t_im_branch_stock> t_im_branch_stock { get; set; }

        public DbSet<t_im_stock_target> t_im_stock_target { get; set; }

        public DbSet<t_pm_sheet_detail> t_pm_sheet_detail { get; set; }

        public DbSet<t_pm_sheet_master> t_pm_sheet_master { get; set; }

        public DbSet<t_rm_vip_type> t_rm_vip_type { get; set; }

        public DbSet<t_sys_grid_column_setting> t_sys_grid_column_setting { get; set; }

        public DbSet<t_sys_operator> t_sys_operator { get; set; }

        public DbSet<t_vip_marketing_group_master> t_vip_marketing_group_master { get; set; }

        public DbSet<t_vip_rebate_plan_branch> t_vip_rebate_plan_branch { get; set; }

        public DbSet<t_vip_rebate_plan_exclude> t_vip_rebate_plan_exclude { get; set; }

        public DbSet<t_vip_rebate_plan_master> t_vip_rebate_plan_master { get; set; }

        public DbSet<t_vip_rebate_plan_range> t_vip_rebate_plan_range { get; set; }

        public DbSet<t_vip_repurchase_plan_cert> t_vip_repurchase_plan_cert { get; set; }

        public DbSet<t_vip_repurchase_plan_master> t_vip_repurchase_plan_master { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.HasDefaultSchema("dbo");
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // The entity bases carry no columns of their own; each entity is its own table.
            modelBuilder.Ignore<BaseBusinessMaster>();
            modelBuilder.Ignore<BaseBusinessDetail>();
            modelBuilder.Ignore<BaseSheetDetail>();
            // Every numeric column of the schema is numeric(16,4).
            modelBuilder.Properties<decimal>().Configure(p => p.HasPrecision(16, 4));
        }

        /// <summary>
        /// The rows of T that match every expression in wheres, sorted by orderBy. With both
        /// pageIndex (1-based) and pageSize, only that page is returned; total is always the
        /// number of matches before paging.
        /// </summary>
        public IQueryable<T> Query<T, TKey>(List<Expression<Func<T, bool>>> wheres, Expression<Func<T, TKey>> orderBy, bool asc, int? pageIndex, int? pageSize, out int total) where T : class
        {
            IQueryable<T> query = Set<T>();
            if (wheres != null)
            {
                foreach (Expression<Func<T, bool>> where in wheres)
                {
                    query = query.Where(where);
                }
            }
            total = query.Count();
            query = asc ? query.OrderBy(orderBy) : query.OrderByDescending(orderBy);
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                query = query.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
            }
            return query;
        }

        /// <summary>
        /// Marks the entity for insertion.
        /// </summary>
        public void Add<T>(T entity) where T : class
        {
            Set<T>().Add(entity);
        }

        /// <summary>
        /// Marks every entity of the list for insertion.
        /// </summary>
        public void Add<T>(List<T> entities) where T : class
        {
            Set<T>().AddRange(entities);
        }

        /// <summary>
        /// Marks the entity for update of all its columns. A detached instance, such as one built
        /// from a DTO, is attached by its key; a tracked one is updated in place.
        /// </summary>
        public void Update<T>(T entity) where T : class
        {
            Entry(entity).State = EntityState.Modified;
        }

        /// <summary>
        /// Marks the entity for deletion. A detached instance needs only its key set.
        /// </summary>
        public void Remove<T>(T entity) where T : class
        {
            Entry(entity).State = EntityState.Deleted;
        }

        /// <summary>
        /// Marks every entity of the list for deletion.
        /// </summary>
        public void Remove<T>(List<T> entities) where T : class
        {
            foreach (T entity in entities)
            {
                Remove(entity);
            }
        }

        /// <summary>
        /// Writes the pending changes and returns the number of rows written.
        /// </summary>
        public int Save()
        {
            return SaveChanges();
        }
    }
}
