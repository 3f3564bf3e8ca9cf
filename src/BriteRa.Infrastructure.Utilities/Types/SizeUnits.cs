/*
 * Size units from Bytes up to YB, valued 0 through 8 in order.
 */
namespace BriteRa.Infrastructure.Utilities.Types
{
    public enum SizeUnits
    {
        Bytes,
        KB,
        MB,
        GB,
        TB,
        PB,
        EB,
        ZB,
        YB
    }
}
