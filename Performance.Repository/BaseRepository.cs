/*
 * Generic repository over an Entity Framework Core DbContext that offers two ways to reach the
 * database. Raw SQL runs through Dapper on the context's own connection. Entity writes go through
 * the DbSet and then call SaveChanges at once, so each call commits by itself and reports success
 * as "at least one row written". Expression-based reads pass through CompileQuery and
 * CompileQuerySingle.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Data.Common;

namespace Performance.Repository
{
    public abstract partial class BaseRepository<TEntity>
        where TEntity : class, new()
    {

        /// <summary>
        /// Shared with derived repositories, which take its connection for their own Dapper calls,
        /// so raw SQL and tracked entities share one database session.
        /// </summary>
        protected DbContext context;
        public BaseRepository(DbContext context)
        {
            this.context = context;
        }

        public TEntity DapperQueryFirst(string sql, object param)
        {
            // Dapper's QueryFirst throws when the query returns no rows, so callers that expect an
            // empty result need DapperQuery instead.
            return context.Database.GetDbConnection().QueryFirst<TEntity>(sql, param);
        }

        public IEnumerable<TEntity> DapperQuery(string sql, object param)
        {
            return context.Database.GetDbConnection().Query<TEntity>(sql, param);
        }

        /// <summary>
        /// A call with only sql and param binds to the overload above, because C# prefers a
        /// candidate that needs no optional argument filled in.
        /// </summary>
        public IEnumerable<TEntity> DapperQuery(string sql, object param, int? commandTimeout = null)
        {
            // Arguments are: no transaction, buffered results, and a timeout in seconds, where
            // null keeps the provider default.
            return context.Database.GetDbConnection().Query<TEntity>(sql, param, null, true, commandTimeout);
        }

        public IEnumerable<T> DapperQuery<T>(string sql, object param)
            where T : class, new()
        {
            return context.Database.GetDbConnection().Query<T>(sql, param);
        }

        public IEnumerable<T> DapperQuery<T>(string sql, object param, int? commandTimeout = null)
        {
            return context.Database.GetDbConnection().Query<T>(sql, param, null, true, commandTimeout);
        }

        public int Execute(string sql, object param)
        {
            return context.Database.GetDbConnection().Execute(sql, param);
        }

        public bool Add(TEntity entity)
        {
            context.Set<TEntity>().Add(entity);

            // SaveChanges also writes any other pending change that this context is tracking, so
            // the count can include rows beyond this entity.
            return context.SaveChanges() > 0;
        }
        public async Task<bool> AddAsync(TEntity entity)
        {
            
            await context.Set<TEntity>().AddAsync(entity);

            return await context.SaveChangesAsync() > 0;
        }

        public bool AddRange(params TEntity[] entities)
        {
            context.Set<TEntity>().AddRange(entities);

            return context.SaveChanges() > 0;
        }
        public async Task<bool> AddRangeAsync(params TEntity[] entities)
        {
            
            await context.Set<TEntity>().AddRangeAsync(entities);

            return await context.SaveChangesAsync() > 0;
        }

        public bool Remove(TEntity entity)
        {
            context.Set<TEntity>().Remove(entity);

            return context.SaveChanges() > 0;
        }

        public bool RemoveRange(params TEntity[] entities)
        {
            context.Set<TEntity>().RemoveRange(entities);

            return context.SaveChanges() > 0;
        }

        public bool Update(TEntity entity)
        {
            context.Set<TEntity>().Update(entity);

            return context.SaveChanges() > 0;
        }

        public bool UpdateRange(params TEntity[] entities)
        {
            
            context.Set<TEntity>().UpdateRange(entities);

            return context.SaveChanges() > 0;
        }

        public bool Update(TEntity entity, Action<TEntity> action)
        {
            // The action runs before Update so that its edits are part of what is saved; a null
            // action just saves the entity as it is.
            if (action != null) action(entity);
            context.Set<TEntity>().Update(entity);
            return context.SaveChanges() > 0;
        }

        public List<TEntity> GetEntities()
        {
            return context.Set<TEntity>().ToList();
        }

        public List<TEntity> GetEntities(Expression<Func<TEntity, bool>> exp)
        {
            var collect = CompileQuery(exp);
            // When nothing matches, the method returns null rather than an empty list, so callers
            // must check for null.
            if (collect != null && collect.Count() > 0)
                return collect.ToList();

            return null;
        }

        public List<TEntity> GetEntitiesForPaging(int Page, int pageSize, Expression<Func<TEntity, bool>> exp) {
            // Page is 1-based: with Page 3 and pageSize 20 it skips 40 rows and takes the next 20.
            return CompileQuery(exp).Skip((Page-1) * pageSize).Take(pageSize).ToList();
        }
        
        public TEntity GetEntity(Expression<Func<TEntity, bool>> exp) {
            return CompileQuerySingle(exp);
        }
        
    }

}
