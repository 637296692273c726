/*
 * Removes blank Arizona amount-owed entries from MeF return data. Visit resolves the AmtOwed and
 * RefundAmt slots under each of the Form140, Form140PY and Form140NR nodes. For each form it
 * checks the first match of both slots, and when both are empty it detaches that AmtOwed node from
 * its parent. RefundAmt is left in place. A form whose slots resolve to nothing is skipped.
 */
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyAZ
{
    /// <summary>
    /// The three factory names and three lookup paths are registered as repeated metadata entries,
    /// so one exported instance is offered under each of them.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.AZ", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.AZ.NONRES", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.AZ.PART", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/Form140", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/Form140NR", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/Form140PY", IsMultiple = true)]

    public class AZAmtOwedVisitor : IValueNodeVisitor<MefValueNode>
    {
        public string Name
        {
            get { return "AZAmtOwedVisitor"; }
        }

        /// <summary>
        /// The slots are parsed once and shared by every Visit call. Each pair of slots targets one
        /// form's AmtOwed and RefundAmt.
        /// </summary>
        private static readonly DataSlot AmtOwedResLookup = DataSlot.Parse("ReturnState/ReturnDataState/Form140/AmtOwed");
        private static readonly DataSlot RefundAmtResLookup = DataSlot.Parse("ReturnState/ReturnDataState/Form140/RefundAmt");
        private static readonly DataSlot AmtOwedPYLookup = DataSlot.Parse("ReturnState/ReturnDataState/Form140PY/AmtOwed");
        private static readonly DataSlot RefundAmtPYLookup = DataSlot.Parse("ReturnState/ReturnDataState/Form140PY/RefundAmt");
        private static readonly DataSlot AmtOwedNRLookup = DataSlot.Parse("ReturnState/ReturnDataState/Form140NR/AmtOwed");
        private static readonly DataSlot RefundAmtNRLookup = DataSlot.Parse("ReturnState/ReturnDataState/Form140NR/RefundAmt");

        public void Visit(MefValueNode node)
        {
            // ToList builds all six results before any node is removed.
            var r140AmtOwed = ValueNodeResolver.Resolve(node, AmtOwedResLookup).ToList();
            var r140AmtRefund = ValueNodeResolver.Resolve(node, RefundAmtResLookup).ToList();
            var r140PYAmtOwed = ValueNodeResolver.Resolve(node, AmtOwedPYLookup).ToList();
            var r140PYAmtRefund = ValueNodeResolver.Resolve(node, RefundAmtPYLookup).ToList();
            var r140NRAmtOwed = ValueNodeResolver.Resolve(node, AmtOwedNRLookup).ToList();
            var r140NRAmtRefund = ValueNodeResolver.Resolve(node, RefundAmtNRLookup).ToList();

            // Both lists must be non-empty before First is called, since First throws on an empty
            // sequence.
            if (r140AmtOwed.Any() && r140AmtRefund.Any())
            {
                // Only the first match is checked. For example, empty AmtOwed with empty RefundAmt
                // removes AmtOwed, but a filled RefundAmt keeps it.
                if (r140AmtOwed.First().ValueIsEmpty && r140AmtRefund.First().ValueIsEmpty)
                    r140AmtOwed.First().Parent.RemoveChild(r140AmtOwed.First());
            }

            if (r140PYAmtOwed.Any() && r140PYAmtRefund.Any())
            {
                if (r140PYAmtOwed.First().ValueIsEmpty && r140PYAmtRefund.First().ValueIsEmpty)
                    r140PYAmtOwed.First().Parent.RemoveChild(r140PYAmtOwed.First());
            }

            if (r140NRAmtOwed.Any() && r140NRAmtRefund.Any())
            {
                if (r140NRAmtOwed.First().ValueIsEmpty && r140NRAmtRefund.First().ValueIsEmpty)
                    r140NRAmtOwed.First().Parent.RemoveChild(r140NRAmtOwed.First());
            }
        }
    }
}
