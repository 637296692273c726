using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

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

        /// <summary>
        /// Loads an XSD file with its includes and imports, read relative to the file: the
        /// namespaces declared on its root, and every element and attribute reachable from its
        /// global elements, by path. A type met again below itself is not walked again.
        /// </summary>
        public static SchemaInfo Load(string path)
        {
            var set = new XmlSchemaSet { XmlResolver = new XmlUrlResolver() };
            XmlSchema schema;
            using (var reader = XmlReader.Create(path))
            {
                schema = set.Add(null, reader);
            }
            set.Compile();
            var info = new SchemaInfo(schema.TargetNamespace ?? string.Empty)
            {
                SourceUri = schema.SourceUri ?? string.Empty,
                IsQualified = schema.ElementFormDefault == XmlSchemaForm.Qualified,
                LineNumber = schema.LineNumber,
                LinePosition = schema.LinePosition
            };
            foreach (var declared in schema.Namespaces.ToArray().Where(n => n.Namespace != XmlSchema.Namespace && n.Namespace != info.Namespace))
            {
                info.Add(new NamespaceInfo(declared.Namespace, false) { Prefix = declared.Name });
            }
            var walker = new Walker(info);
            foreach (var element in schema.Elements.Values.Cast<XmlSchemaElement>())
            {
                info.Name = info.Name ?? element.QualifiedName.Name;
                walker.AddElement(element, string.Empty, null);
            }
            info.FullName = info.Namespace + ":" + info.Name;
            return info;
        }

        /// <summary>
        /// Records the items of a compiled schema under their paths.
        /// </summary>
        private class Walker
        {
            private readonly SchemaInfo _info;
            private readonly Dictionary<XmlSchemaChoice, ChoiceInfo> _choiceIds = new Dictionary<XmlSchemaChoice, ChoiceInfo>();
            private readonly HashSet<XmlSchemaType> _typesOnPath = new HashSet<XmlSchemaType>();

            public Walker(SchemaInfo info)
            {
                _info = info;
            }

            public void AddElement(XmlSchemaElement element, string parentPath, ChoiceInfo choice)
            {
                var name = element.QualifiedName.Name;
                var path = parentPath.Length == 0 ? name : parentPath + "/" + name;
                _info._items[path] = Describe(new ElementInfo { MinOccurs = (int)element.MinOccurs, ChoiceInfo = choice }, element.QualifiedName, element);
                var type = element.ElementSchemaType as XmlSchemaComplexType;
                if (type == null || !_typesOnPath.Add(type))
                {
                    return;
                }
                foreach (var attribute in type.AttributeUses.Values.Cast<XmlSchemaAttribute>())
                {
                    _info._items[path + "/" + attribute.QualifiedName.Name] = Describe(
                        new AttributeInfo { FixedValue = attribute.FixedValue, DefaultValue = attribute.DefaultValue }, attribute.QualifiedName, attribute);
                }
                AddParticle(type.ContentTypeParticle, path, null);
                _typesOnPath.Remove(type);
            }

            private void AddParticle(XmlSchemaParticle particle, string path, ChoiceInfo choice)
            {
                var element = particle as XmlSchemaElement;
                var group = particle as XmlSchemaGroupBase;
                if (element != null)
                {
                    AddElement(element, path, choice);
                }
                else if (group != null)
                {
                    var xsdChoice = group as XmlSchemaChoice;
                    if (xsdChoice != null)
                    {
                        choice = _choiceIds.GetOrAdd(xsdChoice, () => new ChoiceInfo(_choiceIds.Count + 1, (int)xsdChoice.MinOccurs));
                        _info._choices[choice.Id] = choice;
                    }
                    foreach (var item in group.Items.OfType<XmlSchemaParticle>())
                    {
                        AddParticle(item, path, choice);
                    }
                }
            }

            private SchemaInfoBase Describe(SchemaInfoBase item, XmlQualifiedName name, XmlSchemaObject declaration)
            {
                item.Name = name.Name;
                item.Namespace = name.Namespace;
                item.FullName = name.Namespace + ":" + name.Name;
                item.IsQualified = name.Namespace.Length > 0;
                item.Root = _info;
                item.SourceUri = declaration.SourceUri ?? string.Empty;
                item.LineNumber = declaration.LineNumber;
                item.LinePosition = declaration.LinePosition;
                return item;
            }
        }
    }
}
