// Stand-in for the maker's shared library Sollavo.Core, which is not served by any registry:
// only the members this repository calls are declared here.
namespace Sollavo.Core.Diagnostics
{
    /// <summary>
    /// Hands out the logger of the calling class. The plug-ins only hold it, so it has nothing to
    /// write.
    /// </summary>
    public static class LogFactory
    {
        public static ILog GetCurrentClassLogger()
        {
            return new ClassLog();
        }

        private sealed class ClassLog : ILog
        {
        }
    }
}
