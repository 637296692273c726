/*
 * Detaches each EstimatedPayments node under the visited node whose third original path segment
 * ends in an id other than the given one, then sets the first FormCBT150 Quarter value to the
 * given quarter.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyNJ
{
  public class NjEstimateEfileVisitor
  {
    private static readonly DataSlot Lookup = DataSlot.Parse("ReturnState/FinancialTransaction/EstimatedPayments");
    private static readonly DataSlot QuarterLookup = DataSlot.Parse("ReturnState/ReturnDataState/FormCBT150/Quarter");

    protected void Visit(MefValueNode node, string id, string qtr)
    {

      var estimate = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup).ToList();

      // Returning here also skips the quarter update.
      if (!estimate.Any())
        return;

      // ToArray()[2] throws when the original path has fewer than three segment slots.
      var remove = estimate.Where(n => !n.Element.RootOriginal.Slot.SegmentSlots.ToArray()[2].LastSegment.Id.Equals(id)).ToList();

      // Detaching works over the materialized list, so removing children never alters the sequence
      // being walked.
      for (int x = 0; x < remove.Count(); x++)
      {
        remove[x].Parent.RemoveChild(remove[x]);
      }

      estimate.Clear();
      remove.Clear();


      var quarterNodes = ValueNodeResolver.Resolve<MefValueNode>(node, QuarterLookup).ToList();

      if (!quarterNodes.Any())
        return;

      var destinationNode = quarterNodes.FirstOrDefault();
      if (!destinationNode.Value.Equals(qtr))
      {
        destinationNode.Value = qtr;
      }

      quarterNodes.Clear();
    }
  }
}
