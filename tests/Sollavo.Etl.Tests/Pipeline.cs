using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Example;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.Tests
{
    /// <summary>
    /// Runs a target through the example host on input lines, optionally with a schema from Data/.
    /// </summary>
    internal static class Pipeline
    {
        public static string Run(string target, params string[] lines)
        {
            return EtlHost.Run(target, string.Join("\n", lines));
        }

        public static MefValueNode Tree(string target, params string[] lines)
        {
            return EtlHost.Build(target, string.Join("\n", lines));
        }

        /// <summary>
        /// The value of the one node at an absolute path.
        /// </summary>
        public static object At(MefValueNode root, string path)
        {
            return root.Resolve(DataSlot.Parse(path)).Single().Value;
        }

        public static XElement Xml(string target, params string[] lines)
        {
            return XElement.Parse(Run(target, lines));
        }

        public static XElement XmlWithSchema(string target, string schema, params string[] lines)
        {
            return XElement.Parse(EtlHost.Run(target, string.Join("\n", lines), Path.Combine(AppContext.BaseDirectory, "Data", schema)));
        }
    }
}
