/*
 * Adds two expression-filtered query helpers to the partial BaseRepository, defines
 * PerforRepository<TEntity> as the base for every entity repository, and numbers the hospital-side
 * database types.
 */
using Microsoft.EntityFrameworkCore;
using Performance.EntityModels;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace Performance.Repository
{
    public abstract partial class BaseRepository<TEntity>
    {
        /// <summary>
        /// 按条件查询，返回可继续组合的查询
        /// </summary>
        public IQueryable<TEntity> CompileQuery(Expression<Func<TEntity, bool>> exp)
        {
            // Nothing runs until the result is enumerated, so further Where or OrderBy calls
            // compose into the same SQL.
            return context.Set<TEntity>().Where(exp);
        }

        /// <summary>
        /// 按条件查询首条记录，无记录时返回 null
        /// </summary>
        public TEntity CompileQuerySingle(Expression<Func<TEntity, bool>> exp)
        {
            // Runs immediately; with no ordering, which matching row counts as first depends on
            // the database.
            return context.Set<TEntity>().FirstOrDefault(exp);
        }
    }

    /// <summary>
    /// 绩效库仓储基类
    /// </summary>
    public class PerforRepository<TEntity> : BaseRepository<TEntity>
        where TEntity : class, new()
    {
        public PerforRepository(PerformanceDbContext context) : base(context)
        {
        }
    }

    /// <summary>
    /// 医院端数据库类型（sys_hospitalconfig.DataBaseType）
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// These numbers are stored values, so renumbering members would reinterpret existing
        /// configuration rows.
        /// </summary>
        SqlServer = 1,
        MySql = 2,
        Oracle = 3,
    }
}
