using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Core.Diagnostics;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.AgencyUS
{
    /// <summary>
    /// Sets the reference document id of the Form 1125-A additional section 263A costs from the itemized costs statements.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.PP", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.CC", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.SS", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/IRS1125A/AdditionalSection263ACostsAmt", IsMultiple = true)]
    internal class Form1125AReferenceDocIdVisitor : IValueNodeVisitor<MefValueNode>
    {
        /// <summary>
        /// Sets referenceDocumentId on the 1125-A additional section 263A costs amount to the
        /// document ids of the itemized costs statements.
        /// </summary>
        private static readonly DataSlot OtherCostsAmtNodeLookup = DataSlot.Parse("Return/ReturnData/IRS1125A/AdditionalSection263ACostsAmt");
        /// <summary>
        /// A non-instance slot, so statements of every copy are resolved, not only one instance.
        /// </summary>
        private static readonly DataSlot ItemizedCostsNodesLookup = DataSlot.Parse("Return/ReturnData/ItemizedSection263ACostsSch").ToNonInstanceSlot();

        private const string DocIdName = "documentId";
        private const string RefDocIdAttrName = "referenceDocumentId";

        public string Name
        {
            get
            {
                return "Form1125AReferenceDocIdVisitor";
            }
        }

        #region IValueNodeVisitor Implementation

        public void Visit(MefValueNode node)
        {
            var otherCostsNodes = ValueNodeResolver.Resolve<MefValueNode>(node, OtherCostsAmtNodeLookup);

            IList<MefValueNode> listOfOtherCostsNodes = otherCostsNodes as IList<MefValueNode> ?? otherCostsNodes.ToList();
            if (!listOfOtherCostsNodes.Any())
            {
                return;
            }

            // Only the first amount node is updated; any others are left unchanged.
            var otherCostsNode = listOfOtherCostsNodes.FirstOrDefault();
            if (otherCostsNode == null)
            {
                return;
            }

            //Get the existing reference Document Id 
            var existingReferenceDocIdNode = otherCostsNode.GetChild(DataSlotSegment.Parse(RefDocIdAttrName));
            // Stays empty when no attribute exists yet or its value is null.
            string prevName = string.Empty;

            if (existingReferenceDocIdNode != null && existingReferenceDocIdNode.Value != null)
            {
                prevName = existingReferenceDocIdNode.Value.ToString();
            }

            // Find the attached names to the Documentid  
            var itemizedCostsNodes = ValueNodeResolver.Resolve<MefValueNode>(node, ItemizedCostsNodesLookup);
            var itemizedCostsNodeList = itemizedCostsNodes.ToList();

            // Ids are joined with single spaces, and empty ids are skipped.
            var name = string.Empty;
            foreach (var itemizedCostNode in itemizedCostsNodeList)
            {
                // Get the Document Id Node
                var documentIdNode = itemizedCostNode.GetChild(DataSlotSegment.Parse(DocIdName));
                var documentIdValue = documentIdNode?.Value?.ToString();
                if (!string.IsNullOrEmpty(documentIdValue))
                {
                    // Concat DocId to the name string
                    name = string.IsNullOrEmpty(name) ? documentIdValue : string.Concat(name, " ", documentIdValue);
                }
            }

            // Final updated name: the existing ids, then the statements' ids not among them yet,
            // joined with single spaces
            var updatedName = string.Join(" ", (prevName + " " + name).Split(' ').Where(id => id.Length > 0).Distinct());


            // This creates the attribute node when it is missing, so the RemoveChild below always
            // has a node to remove.
            var refDocIdNode = (MefValueNode)otherCostsNode.GetChild(DataSlotSegment.Parse(RefDocIdAttrName),
                    insertRepeatingNodeIfNotFound: true);

            // The root's namespace and position are reused, so the attribute is written as part of
            // the amount element.
            var info = new AttributeInfo
            {
                Name = RefDocIdAttrName,
                FixedValue = updatedName,
                Namespace = otherCostsNode.NodeInfo.Root.Namespace,
                DefaultValue = string.Empty,
                FullName = otherCostsNode.NodeInfo.Root.FullName,
                IsQualified = otherCostsNode.NodeInfo.Root.IsQualified,
                Root = otherCostsNode.NodeInfo.Root,
                LineNumber = otherCostsNode.NodeInfo.Root.LineNumber,
                LinePosition = otherCostsNode.NodeInfo.Root.LinePosition
            };

            refDocIdNode.NodeInfo = info;
            refDocIdNode.Value = updatedName;

            // Remove referenceDocumentId value, since ERO/ taxprep software won't allow to update the value when choosing the PDF
            otherCostsNode.RemoveChild(refDocIdNode); // Remove old referenceDocumentId node.
            // The node is added again from scratch, so the updated value is the only one kept.
            var newRefDocIdNode = (MefValueNode)otherCostsNode.GetChild(DataSlotSegment.Parse(RefDocIdAttrName), insertRepeatingNodeIfNotFound: true);
            newRefDocIdNode.NodeInfo = info;
            newRefDocIdNode.IsAttribute = true;
            // MUST re-assign FixedValue back to Value to handle fixed value attribute
            newRefDocIdNode.Value = info.FixedValue;
        }

        #endregion

    }
}
