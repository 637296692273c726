/*
 * Exported visitor registered under two factory names; it hands the shared base routine the
 * segment id NJES-4 and quarter 3, so only that quarter's estimated-payment nodes stay and the
 * form's quarter value becomes 3.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyNJ
{
  [Export(typeof(IValueNodeVisitor<MefValueNode>))]
  [ExportMetadata("VisitorFactoryName", "MEF.NJC.Est3", IsMultiple = true)]
  [ExportMetadata("VisitorFactoryName", "MEF.NJS.Est3", IsMultiple = true)]
  [ExportMetadata("NodeLookupXPath", "ReturnState/FinancialTransaction/EstimatedPayments", IsMultiple = true)]
  public class NjEstimateEfile3Visitor : NjEstimateEfileVisitor, IValueNodeVisitor<MefValueNode>
  {
    /// <summary>
    /// Compared with the last id of each payment node's third original path segment; other nodes
    /// are detached.
    /// </summary>
    private const string TargetSegmentId = "NJES-4";
    private const string Quarter = "3";

    public string Name => "NJEstimateEfile3Visitor";

    public void Visit(MefValueNode node)
    {
      Visit(node, TargetSegmentId, Quarter);
    }
  }
}
