using System.Collections.Generic;
using System.Linq;

namespace Sollavo.Etl.Taxes.Efiling.MeF.Schema
{
    /// <summary>
    /// A loaded schema: its target namespace, the namespaces declared on the return's root, and
    /// the element and attribute infos by path.
    /// </summary>
    public class SchemaInfo : SchemaInfoBase
    {
        private readonly List<NamespaceInfo> _namespaces = new List<NamespaceInfo>();
        private readonly Dictionary<string, SchemaInfoBase> _items = new Dictionary<string, SchemaInfoBase>();
        private readonly Dictionary<int, ChoiceInfo> _choices = new Dictionary<int, ChoiceInfo>();

        /// <summary>
        /// A schema that declares nothing, in no namespace.
        /// </summary>
        public SchemaInfo() : this(string.Empty)
        {
        }

        public SchemaInfo(string targetNamespace)
        {
            Root = this;
            Namespace = targetNamespace;
            DefaultNamespace = new NamespaceInfo(targetNamespace, true);
            Add(DefaultNamespace);
        }

        public NamespaceInfo DefaultNamespace { get; private set; }

        public IEnumerable<NamespaceInfo> Namespaces
        {
            get { return _namespaces; }
        }

        /// <summary>
        /// Declares a namespace on the root; one already declared is not added again.
        /// </summary>
        public void Add(NamespaceInfo namespaceInfo)
        {
            if (_namespaces.All(n => n.Namespace != namespaceInfo.Namespace))
            {
                _namespaces.Add(namespaceInfo);
            }
        }

        /// <summary>
        /// The element or attribute info at an absolute path without copies; for a path the
        /// schema does not declare, a plain element info named after its last segment.
        /// </summary>
        public SchemaInfoBase GetElement(string path)
        {
            SchemaInfoBase item;
            if (_items.TryGetValue(path, out item))
            {
                return item;
            }
            var name = path.Substring(path.LastIndexOf('/') + 1);
            return new ElementInfo { Name = name, FullName = Namespace + ":" + name, Namespace = Namespace, Root = this };
        }

        public ChoiceInfo GetChoice(int id)
        {
            return _choices[id];
        }
    }
}
