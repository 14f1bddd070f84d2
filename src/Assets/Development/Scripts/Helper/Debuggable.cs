// An object that can be told to log debug information (see HelperFunctions.LOG).
namespace Calsavia
{
    public interface Debuggable
    {
        bool Debug { get; set; }
    }
}
