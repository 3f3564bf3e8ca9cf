/*
 * Response body that carries only whether an update succeeded.
 */
namespace BriteRa.Infrastructure.Utilities.DTOs.Responses
{
    public class UpdateEntityResponse
    {
        public bool Success { get; set; }
    }
}
