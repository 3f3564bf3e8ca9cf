/*
 * Carries a new entity's identifier; the non-generic form fixes the key type to Guid.
 */
using System;

namespace BriteRa.Infrastructure.Utilities.DTOs.Responses
{
    public class CreateEntityResponse : CreateEntityResponse<Guid>
    {
        public CreateEntityResponse() : base()
        {

        }
    }

    public class CreateEntityResponse<T>
    {
        public T Id { get; set; }
    }
}
