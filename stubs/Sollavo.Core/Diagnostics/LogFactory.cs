// Stand-in for the maker's shared library Sollavo.Core, which is not served by any registry:
// only the members this repository calls are declared here.
using System.Diagnostics;

namespace Sollavo.Core.Diagnostics
{
    /// <summary>
    /// Hands out a logger named after the calling class. The plug-ins only hold it, so it has
    /// nothing to write.
    /// </summary>
    public static class LogFactory
    {
        public static ILog GetCurrentClassLogger()
        {
            var caller = new StackFrame(1, false).GetMethod();
            return new ClassLog(caller == null || caller.DeclaringType == null ? "" : caller.DeclaringType.FullName);
        }

        private sealed class ClassLog : ILog
        {
            private readonly string _name;

            public ClassLog(string name)
            {
                _name = name;
            }

            public override string ToString()
            {
                return _name;
            }
        }
    }
}
