/*
 * Contract for a repository over one entity type, backed by a context derived from BaseDbContext.
 * It covers opening and closing the connection, transactions, single and bulk creation, lookup by
 * id or predicate, counting, existence checks, updates and deletes. It is disposable, so the
 * holder owns its lifetime.
 */
using BriteRa.Infrastructure.Utilities;
using BriteRa.Services.SqlServer.Contexts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace BriteRa.Services.SqlServer.Repositories;

public interface IGenericRepository<TModel, TContext> : IDisposable where TModel : class where TContext : BaseDbContext
{
    Task OpenAsync();
    Task CloseAsync();
    Task BeginTransactionAsync();
    Task CommitTransactionAsync();

    Task<TModel> CreateAsync(TModel model);
    /// <summary>
    /// This overload takes the creation timestamp explicitly instead of leaving it to the
    /// implementation.
    /// </summary>
    Task<TModel> CreateAsync(TModel model, DateTime dateCreated);
    Task<bool> CreateRangeAsync(IEnumerable<TModel> models);

    Task<TModel> ReadAsync(Guid id);
    Task<TModel> ReadAsync(Expression<Func<TModel, bool>> predicate);
    Task<int> CountAsync(Expression<Func<TModel, bool>> predicate);
    Task<bool> AnyAsync(Expression<Func<TModel, bool>> predicate = null);
    /// <summary>
    /// It returns an IQueryable the caller can keep composing, while ReadAllAsync returns a
    /// finished List.
    /// </summary>
    IQueryable<TModel> ReadAll(Expression<Func<TModel, bool>> predicate);
    Task<List<TModel>> ReadAllAsync(Expression<Func<TModel, bool>> predicate);
    Task<bool> UpdateAsync(TModel model);
    Task<bool> UpdateRangeAsync(IEnumerable<TModel> models);

    Task DeleteAsync(Guid id);
    Task DeleteAsync(TModel model);
    Task DeleteRangeAsync(Expression<Func<TModel, bool>> predicate);
    Task DeleteRangeAsync(IEnumerable<TModel> models);
}
