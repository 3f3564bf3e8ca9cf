using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using BriteRa.Infrastructure.Utilities.Extensions;
using BriteRa.Services.SqlServer.Contexts;
using BriteRa.Services.SqlServer.Models;

namespace BriteRa.Services.SqlServer.Repositories
{
    /// <summary>
    /// One repository per context; disposing it also disposes that context, so the context must not
    /// be shared with anything that outlives this repository.
    /// </summary>
    public class GenericRepository<TModel, TContext> : IGenericRepository<TModel, TContext>, IDisposable
        where TModel : class
        where TContext : BaseDbContext
    {
        private readonly TContext _ctx;
        protected IDbContextTransaction trans = null;
        private bool _disposed;

        #region Properties

        public TContext Context => _ctx;

        #endregion

        #region Constructor & Destructor

        public GenericRepository(TContext ctx)
        {
            this._ctx = ctx;
        }

        /// <summary>
        /// The finalizer passes false so the managed context is not touched during finalization.
        /// </summary>
        ~GenericRepository()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            if (disposing)
            {
                this._ctx.Dispose();
            }

            this._disposed = true;
        }

        #endregion

        #region Conection Methods

        /// <summary>
        /// Opens the database connection.
        /// </summary>
        public virtual async Task OpenAsync()
        {
            await _ctx.Database.OpenConnectionAsync();
        }

        /// <summary>
        /// Closes the database and releases related recources.
        /// </summary>
        public virtual async Task CloseAsync()
        {
            await _ctx.Database.CloseConnectionAsync();
        }

        /// <summary>
        /// Creates a new BEGIN TRANSACTION command, enabling Undo-able transactions. Database connection is required to be stablished prior to initiating a transaction.
        /// </summary>
        public virtual async Task BeginTransactionAsync()
        {
            // The transaction is held in a field, so only one transaction per repository can be
            // open at a time.
            this.trans = await _ctx.Database.BeginTransactionAsync();
        }

        /// <summary>
        /// Commits a transaction to the database through a COMMIT TRANSACTION command.
        /// </summary>
        public virtual async Task CommitTransactionAsync()
        {
            try
            {
                // Saves pending changes inside the transaction so they commit or roll back
                // together with it.
                await _ctx.SaveChangesAsync(); //save all uncommitted changes - if any

                await this.trans.CommitAsync();
            }
            catch (Exception)
            {
                // Any failure in save or commit rolls back, then rethrows to the caller; the field
                // is only cleared on success.
                await this.trans.RollbackAsync(); //rollback al uncommitted changes
                throw;
            }
            finally
            {
                await this.trans.DisposeAsync();
            }

            this.trans = null;
        }

        #endregion

        #region Create Methods

        public virtual async Task<TModel> CreateAsync(TModel model)
        {
            return await CreateAsync(model, DateTime.Now);
        }

        public virtual async Task<TModel> CreateAsync(TModel model, DateTime dateCreated)
        {
            // MinValue and MaxValue are treated as "no date given" and replaced with the current
            // local time.
            if (dateCreated == DateTime.MinValue || dateCreated == DateTime.MaxValue) dateCreated = DateTime.Now;
            // Reflection lets models without DateCreated pass through; with it, the value is
            // always overwritten.
            if (model.HasProperty("DateCreated")) typeof(TModel).GetProperty("DateCreated").SetValue(model, dateCreated);
            var created = _ctx.Set<TModel>().Add(model).Entity;
            await _ctx.SaveChangesAsync();
            return created;
        }

        /// <summary>
        /// Every model gets the same local-time stamp pattern; returns false when nothing was
        /// saved, for example an empty sequence.
        /// </summary>
        public virtual async Task<bool> CreateRangeAsync(IEnumerable<TModel> models)
        {
            // Enumerated once, so a lazily built sequence keeps the stamped objects.
            models = models.ToList();
            foreach (TModel model in models)
                if (model.HasProperty("DateCreated")) model.GetType().GetProperty("DateCreated").SetValue(model, DateTime.Now);

            _ctx.Set<TModel>().AddRange(models);
            return await _ctx.SaveChangesAsync() > 0;
        }

        #endregion

        #region Read methods

        /// <summary>
        /// Reads a single model from the database. Table must have a
        /// clearly defined primary key.
        /// </summary>
        /// <param name="id">The primary key for the context model.</param>
        public virtual async Task<TModel> ReadAsync(Guid id)
        {
            // Returns null when no row has this key; a tracked entity is returned without a
            // database round trip.
            return await _ctx.Set<TModel>().FindAsync(id);
        }

        /// <summary>
        /// Reads a single model from the database.
        /// </summary>
        public virtual async Task<TModel> ReadAsync(Expression<Func<TModel, bool>> predicate)
        {
            return await _ctx.Set<TModel>().FirstOrDefaultAsync(predicate);
        }

        /// <summary>
        /// Retrieve queriable list of model
        /// </summary>
        public virtual IQueryable<TModel> ReadAll(Expression<Func<TModel, bool>> predicate = null)
        {
            // Not executed here; the caller composes and runs the query, and the context must
            // still be alive then.
            return predicate == null
                ? _ctx.Set<TModel>()
                : _ctx.Set<TModel>().Where(predicate);
        }

        /// <summary>
        /// Reads all models in the database. Returns an empty list when none are found.
        /// </summary>
        public virtual async Task<List<TModel>> ReadAllAsync(Expression<Func<TModel, bool>> predicate = null)
        {
            return predicate == null
                ? await _ctx.Set<TModel>().ToListAsync()
                : await _ctx.Set<TModel>().Where(predicate).ToListAsync();
        }

        /// <summary>
        /// Gets models that matches a predicate with a count.
        /// </summary>
        public virtual async Task<int> CountAsync(Expression<Func<TModel, bool>> predicate = null)
        {
            return predicate == null
                ? await _ctx.Set<TModel>().CountAsync()
                : await _ctx.Set<TModel>().CountAsync(predicate);
        }

        /// <summary>
        /// Gets confirmation if any model found matching the predicate.
        /// </summary>
        public virtual async Task<bool> AnyAsync(Expression<Func<TModel, bool>> predicate = null)
        {
            return predicate == null
                ? await _ctx.Set<TModel>().AnyAsync()
                : await _ctx.Set<TModel>().AnyAsync(predicate);
        }

        #endregion

        #region Update Methods

        public virtual async Task<bool> UpdateAsync(TModel model)
        {
            _ctx.Set<TModel>().Update(model);
            // Update marks every column changed; excluding DateCreated keeps the stored creation
            // date even if the passed model carries a different value.
            if (model.HasProperty("DateCreated")) _ctx.Entry(model).Property("DateCreated").IsModified = false;
            return await _ctx.SaveChangesAsync() > 0;
        }

        public virtual async Task<bool> UpdateRangeAsync(IEnumerable<TModel> models)
        {
            // Unlike UpdateAsync, this does not protect DateCreated, so each model must carry its
            // original value.
            _ctx.Set<TModel>().UpdateRange(models);
            return await _ctx.SaveChangesAsync() > 0;
        }

        #endregion

        #region Delete Methods

        public virtual async Task DeleteAsync(Guid id)
        {
            // ReadAsync yields null for an unknown id, which then has nothing to delete.
            TModel model = await ReadAsync(id);
            if (model != null)
                await DeleteAsync(model);
        }

        public virtual async Task DeleteAsync(TModel model)
        {
            _ctx.Set<TModel>().Remove(model);
            await _ctx.SaveChangesAsync();
        }

        public virtual async Task DeleteRangeAsync(Expression<Func<TModel, bool>> predicate)
        {
            // Loads every matching row into memory and deletes them one entity at a time; the save
            // that follows only finds changes if something was left pending.
            List<TModel> models = await ReadAllAsync(predicate);
            await DeleteRangeAsync(models);
            await _ctx.SaveChangesAsync();
        }

        public virtual async Task DeleteRangeAsync(IEnumerable<TModel> models)
        {
            // Returns without reporting how many rows were removed.
            _ctx.Set<TModel>().RemoveRange(models);
            await _ctx.SaveChangesAsync();
        }
        #endregion
    }
}
