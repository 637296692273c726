/*
 * Keeps only the second Florida estimate payment form by pruning StatePayment nodes that come from
 * other forms. It is exported for the Est2 visitor factories of MEF.FLS and MEF.FLC.
 */
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes;
using System.ComponentModel.Composition;

namespace Sollavo.Etl.AgencyFL
{
    [Export(typeof(IValueNodeVisitor<Taxes.Efiling.MeF.Model.MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.FLS.Est2", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.FLC.Est2", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnDataState/FinancialTransaction/StatePayment", IsMultiple = true)]
    public class FLEstimateEfile2Visitor : FLEstimateEfileVisitor, IValueNodeVisitor<Taxes.Efiling.MeF.Model.MefValueNode>
    {
        /// <summary>
        /// Source segment id whose StatePayment nodes survive; passed to the base Visit.
        /// </summary>
        private const string TargetSegmentId = "FL20ES-3";

        public string Name
        {
            get { return "FLEstimateEfile2Visitor"; }
        }

        public void Visit(Taxes.Efiling.MeF.Model.MefValueNode node)
        {
            Visit(node, TargetSegmentId);
        }
    }
}
