/*
 * Write-side contract for file records: add one from a CreateFileRequest, change its FileStatus,
 * or delete it by Guid id, all asynchronously.
 */
using AutoMapper;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.DTOs.Requests;
using CyteNia.Tools.Sidekick.Infrastructure;
using CyteNia.Tools.Sidekick.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Handlers.FileHandlers
{
    public interface IFileCommandHandler
    {
        Task AddAsync(CreateFileRequest request);
        Task UpdateStatusAsync(Guid id, FileStatus status);
        Task DeleteAsync(Guid id);
    }
}
