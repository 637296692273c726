/*
 * Turns a value node tree into indented XML text with no XML declaration. Write takes the schema
 * from the root's node info and recurses through WriteElement, which gets each node's namespace
 * from Namespace and its prefix from Prefix. Prefixed namespaces are declared only on the root
 * element, so nested elements reuse those declarations.
 */
using System.IO;
using System.Linq;
using System.Xml;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.Example
{
    /// <summary>
    /// Writes a value node tree as XML: siblings by OutputOrder, attribute nodes as attributes,
    /// names from the slot segments and namespaces from the node infos and the namespaces
    /// declared on the schema root.
    /// </summary>
    public static class ReturnXmlWriter
    {
        private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";

        public static string Write(MefValueNode root)
        {
            var schema = root.NodeInfo.Root;
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                WriteElement(writer, root, schema, true);
            }
            return text.ToString();
        }

        private static void WriteElement(XmlWriter writer, MefValueNode node, SchemaInfo schema, bool isRoot)
        {
            var ns = Namespace(node);
            // When Prefix returns null, the XmlWriter chooses how to bind the namespace itself.
            writer.WriteStartElement(Prefix(schema, ns), node.Segment.Id, ns);
            if (isRoot)
            {
                // Default, empty and unprefixed entries are skipped because they cannot be written
                // as xmlns:prefix declarations.
                foreach (var declared in schema.Namespaces.Where(n => !n.IsDefault && n.Namespace.Length > 0 && !string.IsNullOrEmpty(n.Prefix)))
                {
                    writer.WriteAttributeString("xmlns", declared.Prefix, XmlnsNamespace, declared.Namespace);
                }
            }
            // OrderBy is stable, so siblings with equal OutputOrder keep their insertion order.
            var children = node.Children.OrderBy(c => c.OutputOrder).Cast<MefValueNode>().ToList();
            // Attributes go first because the XmlWriter accepts attributes only before any text or
            // child element is written.
            foreach (var attribute in children.Where(c => c.IsAttribute))
            {
                var prefix = Prefix(schema, Namespace(attribute));
                var value = attribute.Value == null ? string.Empty : attribute.Value.ToString();
                if (string.IsNullOrEmpty(prefix))
                {
                    // With no prefix, the attribute is written unqualified, in no namespace.
                    writer.WriteAttributeString(attribute.Segment.Id, value);
                }
                else
                {
                    writer.WriteAttributeString(prefix, attribute.Segment.Id, Namespace(attribute), value);
                }
            }
            // The node's own text comes before its child elements.
            if (!node.ValueIsEmpty)
            {
                writer.WriteString(node.Value.ToString());
            }
            foreach (var child in children.Where(c => !c.IsAttribute))
            {
                WriteElement(writer, child, schema, false);
            }
            writer.WriteEndElement();
        }

        private static string Namespace(MefValueNode node)
        {
            var info = node.NodeInfo;
            // Nodes with no info, or unqualified ones, go in no namespace.
            return info != null && info.IsQualified && info.Namespace != null ? info.Namespace : string.Empty;
        }

        /// <summary>
        /// The prefix declared for a namespace on the schema root; null for the default one or an
        /// undeclared one.
        /// </summary>
        private static string Prefix(SchemaInfo schema, string ns)
        {
            // If one namespace has several non-default entries, the first one's prefix is used.
            var declared = schema.Namespaces.FirstOrDefault(n => n.Namespace == ns && !n.IsDefault);
            return declared == null ? null : declared.Prefix;
        }
    }
}
