/*
 * Deletes the loaned and borrowed monthly average amount nodes of an IRS5472 return from the
 * value-node tree under the MEF.CC and MEF.CC.EXT visitor factories. The lookup XPaths in the
 * export metadata match the two slots the visitor resolves.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyUS
{
    /// <summary>
    ///     Removes IRS5472 MonthlyAvgAmt nodes.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.CC", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.CC.EXT", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/IRS5472/LoanedMonthlyAverageAmt", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/IRS5472/BorrowedMonthlyAverageAmt", IsMultiple = true)]
    public class IRS5472MonthlyAvgAmtFixupVisitor : IValueNodeVisitor<MefValueNode>
    {
        private static readonly DataSlot LoanedMonthlyAvgAmtLookup =
            DataSlot.Parse("Return/ReturnData/IRS5472/LoanedMonthlyAverageAmt");

        private static readonly DataSlot BorrowedMonthlyAvgAmtLookup =
            DataSlot.Parse("Return/ReturnData/IRS5472/BorrowedMonthlyAverageAmt");

        public string Name => "IRS5472MonthlyAvgAmtFixupVisitor";

        public void Visit(MefValueNode node)
        {
            // Both resolutions are copied into lists before any node is removed, so detaching
            // nodes cannot disturb a lookup that is still being enumerated.
            var loanedNodes = ValueNodeResolver.Resolve(node, LoanedMonthlyAvgAmtLookup).ToList();
            var borrowedNodes = ValueNodeResolver.Resolve(node, BorrowedMonthlyAvgAmtLookup).ToList();
            // Each match is detached through its own parent.
            loanedNodes.ForEach(n => n.Parent.RemoveChild(n));
            borrowedNodes.ForEach(n => n.Parent.RemoveChild(n));
        }
    }
}
