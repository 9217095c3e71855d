// Stand-in for Revit's API (RevitAPI.dll): the exceptions the stand-in raises where Revit would.
namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.Exception
    {
        public ArgumentException(string message) : base(message)
        {
        }
    }

    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message)
        {
        }
    }
}
