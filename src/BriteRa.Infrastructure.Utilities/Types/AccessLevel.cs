namespace BriteRa.Infrastructure.Utilities.Types
{
    /// <summary>
    /// Declared from most to least access, so the numeric values rise as access narrows: FullAccess
    /// is 0 and Viewer is 2.
    /// </summary>
    public enum AccessLevel
    {
        /// <summary>
        /// The resources has full access, the user can create, view, edit, and delete id.
        /// </summary>
        FullAccess,

        /// <summary>
        /// The resources has access to view and edit the resources.
        /// </summary>
        Collaborator,

        /// <summary>
        /// The resources has access to view the resources.
        /// </summary>
        Viewer
    }
}
