/*
 * Keeps only the fourth Florida estimate payment form by pruning StatePayment nodes that come from
 * other forms. It is exported for the Est4 visitor factories of MEF.FLS and MEF.FLC.
 */
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes;
using System.ComponentModel.Composition;

namespace Sollavo.Etl.AgencyFL
{
    [Export(typeof(IValueNodeVisitor<Taxes.Efiling.MeF.Model.MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.FLS.Est4", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.FLC.Est4", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnDataState/FinancialTransaction/StatePayment", IsMultiple = true)]
    public class FLEstimateEfile4Visitor : FLEstimateEfileVisitor, IValueNodeVisitor<Taxes.Efiling.MeF.Model.MefValueNode>
    {
        /// <summary>
        /// Source segment id whose StatePayment nodes survive; passed to the base Visit.
        /// </summary>
        private const string TargetSegmentId = "FL20ES-5";

        public string Name
        {
            get { return "FLEstimateEfile4Visitor"; }
        }

        public void Visit(Taxes.Efiling.MeF.Model.MefValueNode node)
        {
            Visit(node, TargetSegmentId);
        }
    }
}
