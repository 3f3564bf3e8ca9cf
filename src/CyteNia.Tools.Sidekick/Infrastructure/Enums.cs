/*
 * Enumerations for the external Office app linked to a file and for a file's transfer state.
 */
namespace CyteNia.Tools.Sidekick.Infrastructure
{
    public enum ExternalApp
    {
        None,
        Excel,
        Word,
        PowerPoint
    }

    public enum FileStatus
    {
        Downloading,
        Opened,
        Uploading,
        Failed,
        Pending
    }
}
