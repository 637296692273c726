/*
 * Strips FormIA4562A and FormIA4562B nodes under primary and spouse GrossIncome that have no
 * children and whose value is empty, "False" or "0". The four lookup slots are parsed once and
 * converted with ToNonInstanceSlot. Visit resolves them from the visited node and filters each
 * result with CanRemoveNode. It returns early when nothing qualifies and otherwise detaches every
 * selected node from its parent.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyIA
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.IA", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Primary/GrossIncome", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Spouse/GrossIncome", IsMultiple = true)]

    public class IAFormIA4562ABVisitor : IValueNodeVisitor<MefValueNode>
    {
        /// <summary>
        /// Built once when the type loads and shared by every Visit call.
        /// </summary>
        private static readonly DataSlot FormIA4562PrimaryALookup = DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Primary/GrossIncome/FormIA4562A").ToNonInstanceSlot();
        private static readonly DataSlot FormIA4562PrimaryBLookup = DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Primary/GrossIncome/FormIA4562B").ToNonInstanceSlot();
        private static readonly DataSlot FormIA4562SpouseALookup = DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Spouse/GrossIncome/FormIA4562A").ToNonInstanceSlot();
        private static readonly DataSlot FormIA4562SpouseBLookup = DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Spouse/GrossIncome/FormIA4562B").ToNonInstanceSlot();

        public string Name => "IAFormIA4562ABVisitor";

        public void Visit(MefValueNode node)
        {
            // Each filter runs to completion and is copied to a list before any removal. Detaching
            // one node therefore cannot change which of the others are selected.
            var removeFormIA4562PrimaryANodeList = ValueNodeResolver.Resolve<MefValueNode>(node, FormIA4562PrimaryALookup).Where(CanRemoveNode).ToList();
            var removeFormIA4562PrimaryBList = ValueNodeResolver.Resolve<MefValueNode>(node, FormIA4562PrimaryBLookup).Where(CanRemoveNode).ToList();
            var removeFormIA4562SpouseAList = ValueNodeResolver.Resolve<MefValueNode>(node, FormIA4562SpouseALookup).Where(CanRemoveNode).ToList();
            var removeFormIA4562SpouseBList = ValueNodeResolver.Resolve<MefValueNode>(node, FormIA4562SpouseBLookup).Where(CanRemoveNode).ToList();

            // Returns early only when all four selections are empty.
            if (!removeFormIA4562PrimaryANodeList.Any() &&
                !removeFormIA4562PrimaryBList.Any() &&
                !removeFormIA4562SpouseAList.Any() &&
                !removeFormIA4562SpouseBList.Any())
                return;

            // Every selected node must still have a parent.
            removeFormIA4562PrimaryANodeList.ForEach(n => { n.Parent.RemoveChild(n); });
            removeFormIA4562PrimaryBList.ForEach(n => { n.Parent.RemoveChild(n); });
            removeFormIA4562SpouseAList.ForEach(n => { n.Parent.RemoveChild(n); });
            removeFormIA4562SpouseBList.ForEach(n => { n.Parent.RemoveChild(n); });
            removeFormIA4562PrimaryANodeList.Clear();
            removeFormIA4562PrimaryBList.Clear();
            removeFormIA4562SpouseAList.Clear();
            removeFormIA4562SpouseBList.Clear();
        }

        private bool CanRemoveNode(MefValueNode node)
        {
            // A node with children is kept even if its own value is empty, so a FormIA4562A that
            // still holds child data survives.
            return !node.HasChildren && NodeValueIsEmpty(node);
        }

        private static bool NodeValueIsEmpty(MefValueNode node) => node.ValueIsEmpty || NodeValueIsDefaultValue(node);

        private static bool NodeValueIsDefaultValue(ValueNode node)
        {
            var nodeValue = node.Value.ToString();
            // The match is exact and case-sensitive, so "false" or "0.00" does not count as a
            // default.
            return nodeValue.Equals(bool.FalseString) || nodeValue.Equals("0");
        }
    }
}
