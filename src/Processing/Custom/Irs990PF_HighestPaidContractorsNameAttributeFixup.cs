/*
 * Prunes empty name elements from each node found under the 990PF highest-paid contractor group.
 * Each resolved PersonNm or BusinessName child whose value is empty and whose children are all
 * empty is removed from its parent, so only filled name elements stay in the output.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.Processing.Custom
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.US.990PF", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/IRS990PF/OfficerDirTrstKeyEmplInfoGrp/CompensationOfHghstPdCntrctGrp", 
        IsMultiple = true)]
    public class Irs990PF_HighestPaidContractorsNameAttributeFixup : IValueNodeVisitor<MefValueNode>
    {
        public string Name { get { return "Irs990PF_HighestPaidContractorsNameAttributeFixup"; } }
        /// <summary>
        /// Both lookup paths are static, so they are parsed once and shared by every visit and
        /// every instance.
        /// </summary>
        private static readonly DataSlot PersonNmLookup =
            DataSlot.Parse("Return/ReturnData/IRS990PF/OfficerDirTrstKeyEmplInfoGrp/CompensationOfHghstPdCntrctGrp/PersonNm");

        private static readonly DataSlot BusinessNameLookup =
            DataSlot.Parse("Return/ReturnData/IRS990PF/OfficerDirTrstKeyEmplInfoGrp/CompensationOfHghstPdCntrctGrp/BusinessName");
        
        public void Visit(MefValueNode node)
        {
            var personNode = node.Resolve(PersonNmLookup).ToList();
            if (personNode.Any())
            {
                // Resolve's matches are already copied into a list by ToList above, so removing a
                // child from its parent does not change the sequence being walked.
                personNode.Where(n => n.ValueIsEmpty && n.ChildrenAreEmpty)
                    .ForEach(n => n.Parent.RemoveChild(n));
            }
                
            var businessNode = node.Resolve(BusinessNameLookup).ToList();
            if (businessNode.Any())
            {
                businessNode.Where(n => n.ValueIsEmpty && n.ChildrenAreEmpty)
                    .ForEach(n => n.Parent.RemoveChild(n));
            }
        }
    }
}
