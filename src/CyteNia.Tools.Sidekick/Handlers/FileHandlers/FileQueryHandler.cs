/*
 * Reads File records through the generic repository and maps them to GetFileResponse with
 * AutoMapper. List queries filter by account and environment, optionally narrowed to one folder
 * and record, and sort the results oldest first by DateCreated. Single lookups are by id, by the
 * folder/record key plus name, or by name plus location path. Names and paths are compared
 * case-insensitively, and every single lookup returns null when nothing matches.
 */
using AutoMapper;
using CyteNia.Tools.Sidekick.Context;
using CyteNia.Tools.Sidekick.DTOs.Responses;
using CyteNia.Tools.Sidekick.Models;
using BriteRa.Services.SqlServer.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Handlers.FileHandlers
{
    public class FileQueryHandler : IFileQueryHandler
    {
        #region PRIVATE VARIABLES

        readonly IGenericRepository<File, AppDbContext> _repo;
        readonly IMapper _mapper;

        #endregion

        #region CONSTRUCTORS

        public FileQueryHandler(IGenericRepository<File, AppDbContext> repo, IMapper mapper)
        {
            _repo = repo;
            _mapper = mapper;
        }

        #endregion

        #region PUBLIC METHODS

        public async Task<List<GetFileResponse>> GetAllAsync(Guid accountId, Guid environmentId, Guid folderId, Guid recordId)
        {
            var entities = await _repo.ReadAllAsync(x => x.AccountId == accountId && x.EnvironmentId == environmentId && x.FolderId == folderId && x.RecordId == recordId);
            // Sorting is applied to what the repository returns, ascending by DateCreated, so the
            // earliest-created file is first in the list.
            return _mapper.Map<List<GetFileResponse>>(entities.OrderBy(x => x.DateCreated));
        }

        public async Task<List<GetFileResponse>> GetAllAsync(Guid accountId, Guid environmentId)
        {
            var entities = await _repo.ReadAllAsync(x => x.AccountId == accountId && x.EnvironmentId == environmentId);
            // Same ordering as the folder/record overload, but covers every file in the account
            // and environment.
            return _mapper.Map<List<GetFileResponse>>(entities.OrderBy(x => x.DateCreated));
        }

        public async Task<GetFileResponse> GetAsync(Guid id)
        {
            var entity = await _repo.ReadAsync(id);
            if (entity == null)
            {
                return null;
            }

            return _mapper.Map<GetFileResponse>(entity);
        }

        public async Task<GetFileResponse> GetAsync(Guid accountId, Guid environmentId, Guid folderId, Guid recordId, string name)
        {
            // Both sides are lowered before comparing, so "Report.DOCX" and "report.docx" count as
            // one file. FileCommandHandler.AddAsync depends on this match to replace existing
            // files.
            var entity = await _repo.ReadAsync(x => x.AccountId == accountId && x.EnvironmentId == environmentId && x.FolderId == folderId && x.RecordId == recordId && x.Name.ToLower() == name.ToLower());
            if (entity == null)
            {
                return null;
            }

            return _mapper.Map<GetFileResponse>(entity);
        }

        public async Task<GetFileResponse> GetAsync(string name, string locationPath)
        {
            // This lookup is not limited to an account or environment. Only the lowered location
            // path and name have to match.
            var entity = await _repo.ReadAsync(x => x.LocationPath.ToLower() == locationPath.ToLower() && x.Name.ToLower() == name.ToLower());
            if (entity == null)
            {
                return null;
            }

            return _mapper.Map<GetFileResponse>(entity);
        }

        #endregion
    }
}
