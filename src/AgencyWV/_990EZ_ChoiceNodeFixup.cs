/*
 * Removes empty indicator nodes from an IRS990EZ return before it is written, acting as a
 * value-node visitor. Four organization-type indicators are handled this way:
 * Organization4947a1NotPFInd, Organization501cInd, Organization501c3Ind and Organization527Ind.
 * Each one is looked up under the visited node, and every match whose value is empty is detached
 * from its parent.
 */
using System.Linq;
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyWV
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.US.990EZ", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/IRS990EZ", IsMultiple = true)]
    public class _990EZ_ChoiceNodeFixup : IValueNodeVisitor<MefValueNode>
    {
        public string Name { get { return "_990EZ_ChoiceNodeFixup"; } }

        private static readonly DataSlot Org4947Lookup = DataSlot.Parse("Return/ReturnData/IRS990EZ/Organization4947a1NotPFInd");
        private static readonly DataSlot Org501cIndLookup = DataSlot.Parse("Return/ReturnData/IRS990EZ/Organization501cInd");
        private static readonly DataSlot Org501c3Lookup = DataSlot.Parse("Return/ReturnData/IRS990EZ/Organization501c3Ind");
        private static readonly DataSlot Org527Lookup = DataSlot.Parse("Return/ReturnData/IRS990EZ/Organization527Ind");

        public void Visit(MefValueNode node)
        {
            // All four lookups are resolved and copied into lists before any node is removed. This
            // means removing one indicator cannot change what the later lookups find.
            var org4947Node = ValueNodeResolver.Resolve<MefValueNode>(node, Org4947Lookup).ToList();
            var org501cIndNode = ValueNodeResolver.Resolve<MefValueNode>(node, Org501cIndLookup).ToList();
            var org501c3Node = ValueNodeResolver.Resolve<MefValueNode>(node, Org501c3Lookup).ToList();
            var org527Node = ValueNodeResolver.Resolve<MefValueNode>(node, Org527Lookup).ToList();

            // Organization4947a1notPFInd
            if (org4947Node.Any())
            {
                // Only nodes with an empty value are detached, so an indicator that carries a
                // value stays in place. A lookup that finds nothing leaves the tree unchanged.
                org4947Node.Where(n => n.ValueIsEmpty).ForEach(n => n.Parent.RemoveChild(n));
            }
            if (org501cIndNode.Any())
            {
                org501cIndNode.Where(n => n.ValueIsEmpty).ForEach(n => n.Parent.RemoveChild(n));
            }
            if (org501c3Node.Any())
            {
                org501c3Node.Where(n => n.ValueIsEmpty).ForEach(n => n.Parent.RemoveChild(n));
            }
            if (org527Node.Any())
            {
                org527Node.Where(n => n.ValueIsEmpty).ForEach(n => n.Parent.RemoveChild(n));
            }
        }
    }
}
