/*
 * Writes File records through a generic repository. When a file is created, it first asks the file
 * query handler for a record with the same account, environment, folder, record and
 * case-insensitive name, and deletes that record if found. Deletion is by id. Status updates read
 * the entity, change it and write it back, and do nothing when the id is unknown.
 */
using AutoMapper;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.DTOs.Requests;
using CyteNia.Tools.Sidekick.Infrastructure;
using CyteNia.Tools.Sidekick.Models;
using BriteRa.Services.SqlServer.Repositories;
using System;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Handlers.FileHandlers
{
    public class FileCommandHandler : IFileCommandHandler
    {
        #region PRIVATE VARIABLES
        
        readonly IGenericRepository<File, AppDbContext> _repo;
        readonly IFileQueryHandler _fileQH;
        readonly IMapper _mapper;

        #endregion

        #region CONSTRUCTORS

        public FileCommandHandler(IGenericRepository<File, AppDbContext> repo, IFileQueryHandler fileQH, IMapper mapper)
        {
            _repo = repo;
            _mapper = mapper;
            _fileQH = fileQH;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// The lookup and delete run before the mapped entity is stored, so re-adding a file
        /// replaces the earlier record instead of adding a second one beside it.
        /// </summary>
        public async Task AddAsync(CreateFileRequest request)
        {
            var existingFile = await _fileQH.GetAsync(request.AccountId, request.EnvironmentId, request.FolderId, request.RecordId, request.Name);
            if (existingFile != null)
            {
                // The id comes from the GetFileResponse found by the query handler, so the key
                // passed to the repository is the stored file's own Id.
                await DeleteAsync(existingFile.Id);
            }

            var file = _mapper.Map<File>(request);
            await _repo.CreateAsync(file);
        }

        public async Task DeleteAsync(Guid id)
        {
            await _repo.DeleteAsync(id);
        }

        /// <summary>
        /// Read-modify-write; an unknown id is ignored, with no exception and no insert.
        /// </summary>
        public async Task UpdateStatusAsync(Guid id, FileStatus status)
        {
            var file = await _repo.ReadAsync(id);
            if (file != null)
            {
                file.Status = status;
                await _repo.UpdateAsync(file);
            }
        }
        #endregion
    }
}
