/*
 * Runs on a value node and, when a PaidRent path resolves under it, removes each RentReductionInd
 * node whose value is empty. It also removes the RentReductionAmt node at the same index.
 * Indicators and amounts are paired only by their position in the two resolved lists.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyMN
{
    /// <summary>
    /// There are two rent reduction nodes per Paid Rent node
    /// Need to remove such that each pair of nodes
    /// has one populated node
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.MNPR", IsMultiple = true)]

    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchCRP/PaidRent", IsMultiple = true)]
    public class MNPRPaidRentVisitor : IValueNodeVisitor<MefValueNode>
    {
        private static readonly DataSlot Lookup =
            DataSlot.Parse("ReturnState/ReturnDataState/SchCRP/PaidRent");

        private static readonly DataSlot rentRedInd =
            DataSlot.Parse("ReturnState/ReturnDataState/SchCRP/PaidRent/RentReductionInd");
        private static readonly DataSlot rentRedAmt =
            DataSlot.Parse("ReturnState/ReturnDataState/SchCRP/PaidRent/RentReductionAmt");
        
        public string Name
        {
            get { return "MNPRPaidRentVisitor"; }
        }

        public void Visit(MefValueNode node)
        {
            // Nodes with no PaidRent beneath them are left untouched.
            if (!ValueNodeResolver.Resolve<MefValueNode>(node, Lookup).Any())
            {
                return;
            }

            // Both results are copied into lists before any child is removed, so the removals do
            // not change what the loop walks over.
            List<MefValueNode> rentRedIndNodes = ValueNodeResolver.Resolve<MefValueNode>(node, rentRedInd).ToList();
            List<MefValueNode> rentRedAmtNodes = ValueNodeResolver.Resolve<MefValueNode>(node, rentRedAmt).ToList();
            // The loop is bounded by the indicator count, so the amount list must have at least as
            // many entries.
            for (int i = 0; i < rentRedIndNodes.Count; i++)
            {
                // Only empty indicators trigger removal; a populated indicator keeps its pair.
                if(rentRedIndNodes[i].ValueIsEmpty)
                {
                    ValueNode parentNode = rentRedIndNodes[i].Parent;
                    parentNode.RemoveChild(rentRedIndNodes[i]);
                    // The amount node is removed from the indicator's parent, so the pair must
                    // share that parent.
                    parentNode.RemoveChild(rentRedAmtNodes[i]);
                }
            }           
        }
    }
}
