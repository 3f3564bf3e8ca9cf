/*
 * Keeps one UserPreference per user through the generic repository. Adding checks for any row with
 * the request's UserId, deletes it, then stores the newly mapped entity. Deletion and environment
 * updates pass the user id directly to the repository's key-based DeleteAsync and ReadAsync.
 */
using AutoMapper;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.DTOs.Requests;
using CyteNia.Tools.Sidekick.Models;
using BriteRa.Services.SqlServer.Repositories;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Handlers.UserPreferenceHandlers
{
    public class UserPreferenceCommandHandler : IUserPreferenceCommandHandler
    {
        #region PRIVATE VARIABLES

        readonly IGenericRepository<UserPreference, AppDbContext> _repo;
        readonly IMapper _mapper;

        #endregion

        #region CONSTRUCTORS

        public UserPreferenceCommandHandler(IGenericRepository<UserPreference, AppDbContext> repo, IMapper mapper)
        {
            _repo = repo;
            _mapper = mapper;
        }

        #endregion

        #region PUBLIC METHODS

        public async Task AddAsync(CreateUserPreferenceRequest request)
        {
            // Only one record per user is allowed, so we need to delete the existing record if any
            var exists = await _repo.AnyAsync(x => x.UserId == request.UserId);

            // Delete previous one
            if (exists)
            {
                // The user id is passed as the repository key, here and in
                // UpdateCurrentEnvironment, while the existence check above queries the UserId
                // column.
                await DeleteAsync(request.UserId);
            }

            // Create new entry
            var preference = _mapper.Map<UserPreference>(request);
            // Runs after the delete so that the old row and the new row for the same user never
            // exist together.
            await _repo.CreateAsync(preference);
        }

        public async Task DeleteAsync(Guid userId)
        {
            await _repo.DeleteAsync(userId);
        }

        /// <summary>
        /// Read-modify-write. A user without a stored preference is left as is and is not given a
        /// new row.
        /// </summary>
        public async Task UpdateCurrentEnvironment(Guid userId, Guid environmentId)
        {
            var userPreference = await _repo.ReadAsync(userId);
            if (userPreference != null)
            {
                userPreference.CurrentEnvironmentId = environmentId;
                await _repo.UpdateAsync(userPreference);
            }
        }

        #endregion
    }
}
