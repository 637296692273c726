/*
 * Removes Other and Specify children of FuelUsedFor, for both primary and spouse, when their value
 * is empty, "False" or "0". Visit resolves the four fixed slots from the visited node and gathers
 * every match into one list. It filters that list with NodeValueIsEmpty and detaches each selected
 * node from its parent.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyIA
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.IA", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA4136/FuelUsedFor",IsMultiple = true) ]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA4136/FuelUsedFor",IsMultiple = true) ]
    public class IAForm4136Visitor : IValueNodeVisitor<MefValueNode>
    {
        /// <summary>
        /// Parsed once when the type loads and shared by every Visit call.
        /// </summary>
        private static readonly DataSlot OtherFuelPrimaryLookup = DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA4136/FuelUsedFor/Other");
        private static readonly DataSlot OtherFuelSpouseLookup = DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA4136/FuelUsedFor/Other");
        private static readonly DataSlot SpecifyFuelPrimaryLookup = DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA4136/FuelUsedFor/Specify");
        private static readonly DataSlot SpecifyFuelSpouseLookup = DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA4136/FuelUsedFor/Specify");

        public string Name => "IAForm4136Visitor";

        public void Visit(MefValueNode node)
        {
            // Matches are gathered in the order primary Other, spouse Other, primary Specify,
            // spouse Specify.
            var otherAndSpecifyNodes = ValueNodeResolver.Resolve<MefValueNode>(node, OtherFuelPrimaryLookup).ToList();
            otherAndSpecifyNodes.AddRange(ValueNodeResolver.Resolve<MefValueNode>(node, OtherFuelSpouseLookup).ToList());
            otherAndSpecifyNodes.AddRange(ValueNodeResolver.Resolve<MefValueNode>(node, SpecifyFuelPrimaryLookup).ToList());
            otherAndSpecifyNodes.AddRange(ValueNodeResolver.Resolve<MefValueNode>(node, SpecifyFuelSpouseLookup).ToList());

            if (!otherAndSpecifyNodes.Any())
                return;

            // The selection is copied to its own list before any node is detached, so every check
            // runs against the unmodified tree.
            var nodesToRemove = otherAndSpecifyNodes.Where(NodeValueIsEmpty).ToList();

            DoRemoveEmptyNodes(nodesToRemove);
        }

        private static void DoRemoveEmptyNodes(System.Collections.Generic.IEnumerable<MefValueNode> emptyNodeList)
        {
            foreach (var emptyNode in emptyNodeList)
            {
                // Each node must still have a parent at this point.
                emptyNode.Parent.RemoveChild(emptyNode);
            }
        }

        private static bool NodeValueIsEmpty(MefValueNode node) => node.ValueIsEmpty || NodeValueIsDefaultValue(node);

        private static bool NodeValueIsDefaultValue(ValueNode node)
        {
            var nodeValue = node.Value.ToString();
            // Comparison is exact and case-sensitive: "False" and "0" are removed, while "false",
            // "0.00" and " 0" are kept.
            return nodeValue.Equals(bool.FalseString) || nodeValue.Equals("0");
        }
    }
}
