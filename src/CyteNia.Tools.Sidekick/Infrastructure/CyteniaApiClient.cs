/*
 * Wraps the Sidekick's calls to the API gateway. Each public method builds a fresh Flurl request
 * through CreateRequestAsync, sends it, and turns the HTTP status into its result, so a refused
 * call gives null or false rather than an exception. Errors from the silent token call or from the
 * network are not caught here and reach the caller. The account is fixed for each instance, while
 * the environment is chosen per call.
 */
using CyteNia.Tools.Sidekick.DTOs.Requests;
using CyteNia.Tools.Sidekick.DTOs.Responses;
using CyteNia.Tools.Sidekick.Infrastructure.Extensions;
using CyteNia.Tools.Sidekick.Infrastructure.Helpers;
using CyteNia.Tools.Sidekick.ViewModels;
using Flurl;
using Flurl.Http;
using System;
using System.IO;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Infrastructure
{
    /// <summary>
    /// Calls the API gateway as the signed-in user. The AccountId header carries the account when one
    /// is given and EnvironmentId the file's environment, the headers the services read.
    /// </summary>
    public class CyteniaApiClient
    {
        #region PRIVATE VARIABLES

        /// <summary>
        /// Stays Guid.Empty when the parameterless constructor is used, and then no AccountId
        /// header is sent.
        /// </summary>
        readonly Guid _accountId;

        #endregion

        #region CONSTRUCTORS

        public CyteniaApiClient()
        {
        }

        public CyteniaApiClient(Guid accountId)
        {
            _accountId = accountId;
        }

        #endregion

        #region PUBLIC METHODS

        public async Task<GetSidekickVersionResponse> GetVersion()
        {
            // Guid.Empty means no EnvironmentId header. The segments are appended in order, so the
            // path ends in main/sidekick/version.
            var response = await (await CreateRequestAsync(Guid.Empty, "main", "sidekick", "version")).GetAsync();
            return await ReadJsonAsync<GetSidekickVersionResponse>(response);
        }

        public async Task<GetUserAccountResponse> GetUserAccountAsync()
        {
            var response = await (await CreateRequestAsync(Guid.Empty, "main", "users", "account")).GetAsync();
            return await ReadJsonAsync<GetUserAccountResponse>(response);
        }

        /// <summary>
        /// The contents are read into memory, so the stream can be rewound; null unless the download
        /// succeeded.
        /// </summary>
        public async Task<Stream> GetFileContentsAsync(FileViewModel file)
        {
            // The Guid id becomes a path segment, giving files/{id}/contents in the file's
            // environment.
            var response = await (await CreateRequestAsync(file.EnvironmentId, "files", file.Id, "contents")).GetAsync();
            return IsSuccess(response) ? new MemoryStream(await response.GetBytesAsync()) : null;
        }

        public async Task<bool> UpdateFileContentsAsync(Stream contents, FileViewModel file)
        {
            var request = await CreateRequestAsync(file.EnvironmentId, "files", file.Id, "contents");
            // The stream goes up as the multipart part "file", with file.Name as its file name.
            return IsSuccess(await request.PatchMultipartAsync(content => content.AddFile("file", contents, file.Name)));
        }

        /// <summary>
        /// Updating the file record releases the lock taken when it was opened.
        /// </summary>
        public async Task<bool> UpdateFileAsync(FileViewModel file)
        {
            var request = await CreateRequestAsync(file.EnvironmentId, "files", file.Id);
            // Only Id and Name are sent in the body. The status code alone decides the result.
            return IsSuccess(await request.PatchJsonAsync(new UpdateFileRequest { Id = file.Id, Name = file.Name }));
        }

        #endregion

        #region PRIVATE METHODS

        private async Task<IFlurlRequest> CreateRequestAsync(Guid environmentId, params object[] segments)
        {
            // A token is acquired for every request, so each call picks up whatever token the
            // silent acquisition returns at that moment.
            var authResult = await AuthenticationHelper.AcquireTokenSilentAsync();
            // AllowAnyHttpStatus makes error statuses come back as responses instead of throwing.
            // This is what lets IsSuccess and ReadJsonAsync decide the result.
            var request = Config.AppSettings.CyteniaApiGatewayUrl
                .AppendPathSegments(segments)
                .WithOAuthBearerToken(authResult.AccessToken)
                .AllowAnyHttpStatus();

            // Guid.Empty is the marker for "no header", both for the account and for the
            // environment.
            if (_accountId != Guid.Empty)
            {
                request = request.WithHeader("AccountId", _accountId);
            }

            if (environmentId != Guid.Empty)
            {
                request = request.WithHeader("EnvironmentId", environmentId);
            }

            return request;
        }

        private static bool IsSuccess(IFlurlResponse response)
        {
            // IsSuccessStatusCode holds only for 200–299: a 204 passes, while a 304 or 404 fails.
            return response.ResponseMessage.IsSuccessStatusCode;
        }

        private static async Task<T> ReadJsonAsync<T>(IFlurlResponse response) where T : class
        {
            // The body is parsed only on success. Any other status gives null without reading the
            // body.
            return IsSuccess(response) ? await response.GetJsonAsync<T>() : null;
        }

        #endregion
    }
}
