/*
 * Adds an xsi:schemaLocation attribute to NY business returns. Visit acts only on the ReturnState
 * node. It registers the XML Schema instance namespace with the xsi prefix on the root's namespace
 * info. It then fetches the schemaLocation child of the tree root at copy 1 and turns it into a
 * qualified attribute. The attribute's value is the root's default namespace, a space, and the NYS
 * return state schema path.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.AgencyNY
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NYP", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NYP.LLC", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NYP.EXT", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState", IsMultiple = true)]
    public class NYBusinessRootFixupVisitor : IValueNodeVisitor<MefValueNode>
    {
        /// <summary>
        /// This is the standard XML Schema instance namespace that schemaLocation belongs to.
        /// </summary>
        private const string XmlSchemaInfoSchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        private const string XmlSchemaInfoSchemaInstancePrefix = "xsi";

        #region IValueNodeVisitor Members

        public string Name
        {
            get
            {
                return "NYBusinessRootFixupVisitor";
            }
        }

        public void Visit(MefValueNode node)
        {
            // Other nodes that reach this visitor are left untouched.
            if (node.Slot.Id != "ReturnState")
                return;

            // In XML Schema, schemaLocation holds pairs of a namespace URI and a location,
            // separated by whitespace, hence the single space.
            var fixedValue = string.Concat(node.NodeInfo.Root.DefaultNamespace.Namespace, " ", "NYS_MefCorp_Schema\\NYS_Mef_CT_Schema_Library_Ver2.1\\NysReturnState.xsd");
            var ns = new NamespaceInfo(XmlSchemaInfoSchemaInstanceNamespace, false) { Prefix = XmlSchemaInfoSchemaInstancePrefix };
            node.NodeInfo.Root.Add(ns);

            var root = node.Root;
            var fullName =
                string.Format("{0}:schemaLocation", XmlSchemaInfoSchemaInstanceNamespace);
            var schemaLocation =
                (MefValueNode)root.GetChild(new DataSlotSegment("schemaLocation", 1), true);
            // The child's NodeInfo is replaced outright, so any earlier attribute settings on it
            // are lost.
            schemaLocation.NodeInfo = new AttributeInfo
            {
                Root = node.NodeInfo.Root,
                FullName = fullName,
                FixedValue = fixedValue,
                Namespace = XmlSchemaInfoSchemaInstanceNamespace,
                IsQualified = true,
            };
            // The node's value is set to the same string as FixedValue.
            schemaLocation.Value = fixedValue;
            schemaLocation.IsAttribute = true;
        }

        #endregion
    }
}
