/*
 * Read-side contract returning GetFileResponse DTOs: a single file found by id, by name and
 * location path, or by account, environment, folder, record and name; lists filtered by account
 * and environment, optionally narrowed by folder and record.
 */
using CyteNia.Tools.Sidekick.DTOs.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Handlers.FileHandlers
{
    public interface IFileQueryHandler
    {
        Task<GetFileResponse> GetAsync(Guid id);
        Task<GetFileResponse> GetAsync(string name, string locationPath);
        Task<GetFileResponse> GetAsync(Guid accountId, Guid environmentId, Guid folderId, Guid recordId, string name);
        Task<List<GetFileResponse>> GetAllAsync(Guid accountId, Guid environmentId);
        Task<List<GetFileResponse>> GetAllAsync(Guid accountId, Guid environmentId, Guid folderId, Guid recordId);
    }
}
