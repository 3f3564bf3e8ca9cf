/*
 * Reads a user's stored preference by its UserId column. It returns either the full mapped
 * response or only the current environment id.
 */
using AutoMapper;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.DTOs.Responses;
using CyteNia.Tools.Sidekick.Models;
using BriteRa.Services.SqlServer.Repositories;
using System;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Handlers.UserPreferenceHandlers
{
    public class UserPreferenceQueryHandler : IUserPreferenceQueryHandler
    {
        #region PRIVATE VARIABLES

        private readonly IGenericRepository<UserPreference, AppDbContext> _repo;
        private readonly IMapper _mapper;

        #endregion

        #region CONSTRUCTORS

        public UserPreferenceQueryHandler(IGenericRepository<UserPreference, AppDbContext> repo, IMapper mapper)
        {
            _repo = repo;
            _mapper = mapper;
        }

        #endregion

        #region PUBLIC METHODS

        public async Task<GetUserPreferenceResponse> GetAsync(Guid userId)
        {
            var preference = await _repo.ReadAsync(x => x.UserId == userId);
            // With no matching row the mapper receives null, and under AutoMapper's default
            // settings the result is then null.
            return _mapper.Map<GetUserPreferenceResponse>(preference);
        }

        public async Task<Guid> GetCurrentEnvironment(Guid userId)
        {
            var userPreference = await _repo.ReadAsync(x => x.UserId == userId);
            // Guid.Empty stands for "no preference stored", so callers cannot tell that case apart
            // from a stored empty environment id.
            return userPreference?.CurrentEnvironmentId ?? Guid.Empty;
        }

        #endregion
    }
}
