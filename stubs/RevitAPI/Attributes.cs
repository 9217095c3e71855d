// Stand-in for Revit's API (RevitAPI.dll): the attribute that tells Revit how a command uses transactions.
namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }
}
