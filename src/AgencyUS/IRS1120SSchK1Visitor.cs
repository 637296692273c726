/*
 * Removes the referenceDocumentId child from each 1120S Schedule K-1 other information code node.
 * Visit resolves the lookup path from the given node and removes that child wherever it is found.
 * Code nodes that have no such child are left unchanged.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Core.Diagnostics;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyUS
{
    /// <summary>
    /// IRS 1120S schedule K1 other information codes.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.SS", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/IRS1120SScheduleK1/IRS1120SSchK1OtherInfoGrp/IRS1120SSchK1OtherInfoCd", IsMultiple = true)]
    public class IRS1120SSchK1Visitor : IValueNodeVisitor<MefValueNode>
    {
        private static readonly ILog Log = LogFactory.GetCurrentClassLogger();
        private static readonly DataSlot Lookup = DataSlot.Parse("Return/ReturnData/IRS1120SScheduleK1/IRS1120SSchK1OtherInfoGrp/IRS1120SSchK1OtherInfoCd");
        /// <summary>
        /// Parsed as a child segment under each code node, both to find the child and to remove it.
        /// </summary>
        private const string RefDocIdAttrName = "referenceDocumentId";

        public string Name { get { return "IRS1120SSchK1Visitor"; } }

        // This visitor removes referenceDocumentId from the IRS1120SSchK1OtherInfoGrp group which is causing rejects.
        public void Visit(MefValueNode node)
        {
            var nodes = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup);
            if (!nodes.Any())
            {
                return;
            }

            foreach (MefValueNode eachNode in nodes)
            {
                var childNode = eachNode.GetChild(DataSlotSegment.Parse(RefDocIdAttrName));
                // The null check skips code nodes that do not carry the attribute.
                if (childNode != null)
                {
                    eachNode.RemoveChild(childNode);
                }
            }
        }
    }
}
