// Stand-in for the maker's shared library Sollavo.Core, which is not served by any registry:
// only the members this repository calls are declared here.
namespace Sollavo.Core.Diagnostics
{
    /// <summary>
    /// A logger for one class; the plug-ins only hold it.
    /// </summary>
    public interface ILog
    {
    }
}
