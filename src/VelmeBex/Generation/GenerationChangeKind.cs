/*
 * Enumerates the change outcomes a generation step can report, from Unchanged through Conflict.
 */
namespace VelmeBex.Generation
{
    public enum GenerationChangeKind
    {
        Unchanged,
        Create,
        Update,
        Replace,
        Delete,
        Missing,
        Modified,
        Conflict
    }
}
