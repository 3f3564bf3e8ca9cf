/*
 * Read-side contract for per-user preferences: the full GetUserPreferenceResponse for a user, or
 * only that user's current environment Guid.
 */
using AutoMapper;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.DTOs.Responses;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Handlers.UserPreferenceHandlers
{
    public interface IUserPreferenceQueryHandler
    {
        Task<GetUserPreferenceResponse> GetAsync(Guid userId);
        Task<Guid> GetCurrentEnvironment(Guid userId);
    }
}
