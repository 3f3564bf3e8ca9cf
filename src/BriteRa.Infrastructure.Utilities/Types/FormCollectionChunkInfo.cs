/*
 * Interprets chunked-upload form fields. Without a chunk-index field the upload counts as one
 * chunk that is both the first and the last.
 */
using BriteRa.Infrastructure.Utilities.Extensions;

using Microsoft.AspNetCore.Http;

using System.Linq;

namespace BriteRa.Infrastructure.Utilities.Types
{
    public class FormCollectionChunkInfo
    {
        private readonly IFormCollection _formCollection;
        public FormCollectionChunkInfo(IFormCollection formCollection)
        {
            _formCollection = formCollection;
        }

        public bool HasChunkInfo => _formCollection?.Any(x => x.Key.ToLower() == "chunk-index") == true;
        /// <summary>
        /// Values are parsed on each access; a non-numeric or missing total-chunk value throws from
        /// long.Parse.
        /// </summary>
        public long ChunkIndex => HasChunkInfo ? long.Parse(_formCollection.GetKeyValue("chunk-index")) : 0;
        public long TotalChunks => HasChunkInfo ? long.Parse(_formCollection.GetKeyValue("total-chunk")) : 0;
        public bool IsFirstChunk => !HasChunkInfo || ChunkIndex == 0;
        /// <summary>
        /// For example, index 2 with a total-chunk of 3 is the last chunk.
        /// </summary>
        public bool IsLastChunk => !HasChunkInfo || ChunkIndex == TotalChunks - 1;
    }
}
