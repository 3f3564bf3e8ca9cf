/*
 * Carries only whether a delete request succeeded.
 */
namespace BriteRa.Infrastructure.Utilities.DTOs.Responses
{
    public class DeleteEntityResponse
    {
        public bool Success { get; set; }
    }
}
