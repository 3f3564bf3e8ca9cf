namespace BriteRa.Infrastructure.Utilities.Helpers
{
    /// <summary>
    /// Hours offset from Coordinated Universal Time (UTC)
    /// </summary>
    public static class UtcOffsetHours
    {
        /// <summary>
        /// Time in Puerto Rico
        /// </summary>
        public const double PR = -4.0;
    }
}
