/*
 * Removes Overpaid and Refund from FormIA1040 when Overpaid, TaxAmountDue and Refund are each
 * either missing or "0". TaxAmountDue itself is never removed. Only the first match of each path
 * is checked.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyIA
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.IA", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/",IsMultiple = true) ]

    public class IAOverPaidVisitor : IValueNodeVisitor<MefValueNode>
    {
        private const string overPaidPath = "ReturnState/ReturnDataState/FormIA1040/Overpaid";
        private const string taxAmountDuePath = "ReturnState/ReturnDataState/FormIA1040/TaxAmountDue";
        private const string refundPath = "ReturnState/ReturnDataState/FormIA1040/Refund";

        public string Name => "IAOverPaidVisitor";
       
        public void Visit(MefValueNode node)
        {
            var overpaid = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(overPaidPath));
            var amtowed = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(taxAmountDuePath));
            var refund = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(refundPath));

            // A missing node counts as zero. With Overpaid "0", no TaxAmountDue and Refund "0",
            // both nodes are removed; a Refund of "15" leaves everything as it is. "0.00" is not
            // treated as zero.
            bool overPaid0 = !overpaid.Any() || overpaid.ElementAt(0).Value.ToString() == "0";
            bool TaxAmtDue0 = !amtowed.Any() || amtowed.ElementAt(0).Value.ToString() == "0";
            bool Refund0 = !refund.Any() || refund.ElementAt(0).Value.ToString() == "0";

            if (overPaid0 && TaxAmtDue0 && Refund0)
            {
                // The parent is resolved only when removal is needed. Removal goes through the
                // first FormIA1040 match, so Overpaid and Refund are expected to be its direct
                // children.
                var f1040 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/"));
                if (overpaid.Any())
                {
                    f1040.ElementAt(0).RemoveChild(overpaid.ElementAt(0));
                }
                if (refund.Any())
                {
                    f1040.ElementAt(0).RemoveChild(refund.ElementAt(0));
                }
            }
        }
    }
}
