/*
 * Adds a PATCH counterpart to Flurl's multipart POST. The caller fills a CapturedMultipartContent
 * created from the request's settings. The request is then sent with HTTP PATCH, and the returned
 * task completes only after the whole response body has been read.
 */
using Flurl.Http;
using Flurl.Http.Content;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CyteNia.Tools.Sidekick.Infrastructure.Extensions
{
    public static class FlurlExtensions
    {
        #region PUBLIC METHODS

        public static Task<IFlurlResponse> PatchMultipartAsync(this IFlurlRequest request, Action<CapturedMultipartContent> buildContent, CancellationToken cancellationToken = default)
        {
            var content = new CapturedMultipartContent(request.Settings);

            buildContent(content);

            return request.SendAsync(HttpMethod.Patch, content, cancellationToken, HttpCompletionOption.ResponseContentRead);
        }

        #endregion
    }
}
