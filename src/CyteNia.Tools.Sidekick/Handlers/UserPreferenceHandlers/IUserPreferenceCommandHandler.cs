/*
 * Write-side contract for per-user preferences keyed by user Guid: create them from a request,
 * change the stored current environment, or remove them.
 */
using AutoMapper;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.DTOs.Requests;
using CyteNia.Tools.Sidekick.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Handlers.UserPreferenceHandlers
{
    public interface IUserPreferenceCommandHandler
    {
        Task AddAsync(CreateUserPreferenceRequest request);
        Task UpdateCurrentEnvironment(Guid userId, Guid environmentId);
        Task DeleteAsync(Guid userId);
    }
}
