// Stand-in for the MonitoredUndo library (not served by NuGet): an object that takes part in undo names the root
// whose undo history it belongs to.
namespace MonitoredUndo
{
    public interface ISupportsUndo
    {
        object GetUndoRoot();
    }
}
