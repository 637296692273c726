/*
 * Renumbers the output order of fields on the Indiana dependent schedule so that fields sort
 * dependent by dependent, for the three IN filing targets. Visit finds the schedule under the
 * visited node and takes only the first match. Each element child's order is offset by whole spans
 * according to the copy number in its slot.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyIN
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.IN", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.IN.NONRES", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.IN.RNR", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchINDEP", IsMultiple = true)]
    public class IndianaScheduleDepFixup : IValueNodeVisitor<MefValueNode>
    {
        public string Name => nameof(IndianaScheduleDepFixup);

        public void Visit(MefValueNode node)
        {
            IEnumerable<MefValueNode> dataNodes = ValueNodeResolver.Resolve<MefValueNode>(node, IndianaScheduleDepFixup.Lookup);
            // With no schedule in this return there is nothing to reorder.
            if (!dataNodes.Any())
            {
                return;
            }
            // Span is one past the highest order among all children, attributes included; a
            // highest order of 4 gives a span of 5.
            var span = dataNodes.First().Children.Max(c => c.OutputOrder) + 1;
            // Only element children are renumbered, and attributes keep their orders.
            foreach (var child in dataNodes.First().Children.Where(c => !c.IsAttribute).Cast<MefValueNode>())
            {
                var oldOrder = child.OutputOrder;
                // With span 5, a field at order 2 in copy 3 moves to 2*5+2 = 12, while copy 1
                // keeps order 2.
                var copy     = child.Slot.LastSegment.Copy;
                // Shifts order by whole spans of the schedule's orders per copy, so each
                // dependent's fields sort together, in their own order, after the previous one's.
                child.OutputOrder = (copy - 1) * span + oldOrder;
            }
        }

        private static readonly DataSlot Lookup = DataSlot.Parse("ReturnState/ReturnDataState/SchINDEP");
    }
}
