/*
 * Keeps only the first Florida estimate payment form by pruning StatePayment nodes that come from
 * other forms. It is exported for the Est1 visitor factories of MEF.FLS and MEF.FLC.
 */
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes;
using System.ComponentModel.Composition;

namespace Sollavo.Etl.AgencyFL
{
    [Export(typeof(IValueNodeVisitor<Taxes.Efiling.MeF.Model.MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.FLS.Est1", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.FLC.Est1", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnDataState/FinancialTransaction/StatePayment", IsMultiple = true)]
    public class FLEstimateEfile1Visitor : FLEstimateEfileVisitor, IValueNodeVisitor<Taxes.Efiling.MeF.Model.MefValueNode>
    {
        /// <summary>
        /// Source segment id whose StatePayment nodes survive; passed to the base Visit.
        /// </summary>
        private const string TargetSegmentId = "FL20ES-2";

        public string Name
        {
            get { return "FLEstimateEfile1Visitor"; }
        }

        public void Visit(Taxes.Efiling.MeF.Model.MefValueNode node)
        {
            Visit(node, TargetSegmentId);
        }
    }
}
