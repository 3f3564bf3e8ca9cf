/*
 * Contract for request models that expose a readable and writable Token string.
 */
namespace BriteRa.Infrastructure.Utilities.Interfaces
{
    public interface IReCAPTCHARequest
    {
        string Token { get; set; }
    }
}
