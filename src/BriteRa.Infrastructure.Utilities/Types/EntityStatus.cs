/*
 * Entity states, valued Enabled 0, Disabled 1 and Deleted 2 by declaration order.
 */
namespace BriteRa.Infrastructure.Utilities.Types
{
    public enum EntityStatus
    {
        Enabled,
        Disabled,
        Deleted
    }
}
