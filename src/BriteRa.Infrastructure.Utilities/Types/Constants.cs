/*
 * Holds the header name Azure Functions reads its function key from.
 */
namespace BriteRa.Infrastructure.Utilities.Types
{
    public static class Constants
    {
        public const string AZ_FUNCTION_AUTH_KEY_HEADER = "x-functions-key";
    }
}
