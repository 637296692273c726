/*
 * Supplies the shared pruning step for the numbered estimate visitors: it finds every StatePayment
 * node under the visited node and detaches each one whose source form id differs from the one
 * given.
 */
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyFL
{
    public class FLEstimateEfileVisitor
    {
        private static readonly DataSlot Lookup = DataSlot.Parse("ReturnDataState/FinancialTransaction/StatePayment");

        protected void Visit(MefValueNode node, string id)
        {
            List<MefValueNode> estNodes = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup).ToList();

            if (estNodes.Any() == false)
            {
                return;
            }

            // The source form id is the last segment id of the third segment slot in the node's
            // root original slot.
            List<MefValueNode> nodesToRemove = estNodes.Where(n => n.Element.RootOriginal.Slot.SegmentSlots.ToArray()[2].LastSegment.Id.Equals(id)==false).ToList();

            // Candidates are collected first and removed after, so the tree is not changed while
            // it is still being queried.
            for (int i = 0; i < nodesToRemove.Count(); i++)
            {
                nodesToRemove[i].Parent.RemoveChild(nodesToRemove[i]);
            }

            estNodes.Clear();
            nodesToRemove.Clear();
        }
    }
}
