/*
 * Moves a Schedule K1 shareholder name supplied as a BusinessNameLine1 value into a
 * PartII/ShareholderName/BusinessData/Name/BusinessNameLine1 child chain under each ScheduleK1
 * node. Each step of the chain is fetched with GetChild, passing true as the second argument. Each
 * fetched node then gets as NodeInfo the root element whose id matches the corresponding static
 * lookup.
 */
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyAL
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/ScheduleK1", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.AL", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.AL.NONRES", IsMultiple = true)]
    public class ALScheduleK1ShareholderNameChoiceVisitor : IValueNodeVisitor<MefValueNode>
    {
        /// <summary>
        /// ScheduleK1Lookup resolves the nodes to visit; the others are used only for their Id,
        /// which picks the schema element assigned as NodeInfo.
        /// </summary>
        private static readonly DataSlot ScheduleK1Lookup = DataSlot.Parse("ReturnState/ReturnDataState/ScheduleK1");
        private static readonly DataSlot PartIIElementLookup = DataSlot.Parse("ReturnState/ReturnDataState/ScheduleK1/PartII").ToNonInstanceSlot();
        private static readonly DataSlot ShareholderNameLookup = DataSlot.Parse("ReturnState/ReturnDataState/ScheduleK1/PartII/ShareholderName");
        private static readonly DataSlot BusinessDataElementLookup = DataSlot.Parse("ReturnState/ReturnDataState/ScheduleK1/PartII/ShareholderName/BusinessData").ToNonInstanceSlot();
        private static readonly DataSlot BusinessDataNameElementLookup = DataSlot.Parse("ReturnState/ReturnDataState/ScheduleK1/PartII/ShareholderName/BusinessData/Name").ToNonInstanceSlot();
        private static readonly DataSlot BusinessDataNameLine1ElementLookup = DataSlot.Parse("ReturnState/ReturnDataState/ScheduleK1/PartII/ShareholderName/BusinessData/Name/BusinessNameLine1").ToNonInstanceSlot();

        public string Name { get { return "ALScheduleK1ShareholderNameChoiceVisitor"; } }

        public void Visit(MefValueNode node)
        {
            // ToList materializes the resolved nodes before children are fetched or changed under
            // them.
            var scheduleK1 = node.Resolve(ScheduleK1Lookup).ToList();

            if (!scheduleK1.Any()) return;

            foreach (var scheduleK1Node in scheduleK1)
            {
                // Copy number 1 is used at every level, so each ScheduleK1 gets one PartII chain.
                var partII = (MefValueNode)scheduleK1Node.GetChild(new DataSlotSegment("PartII", 1), true);
                partII.NodeInfo = node.NodeInfo.Root.GetElement(PartIIElementLookup.Id);
                var shareHolderName = (MefValueNode)partII.GetChild(new DataSlotSegment("ShareholderName", 1), true);
                shareHolderName.NodeInfo = node.NodeInfo.Root.GetElement(ShareholderNameLookup.Id);

                // Only a ShareholderName whose element slot ends in BusinessNameLine1 is
                // rewritten. A missing element or any other ending leaves that ScheduleK1 with
                // only the PartII and ShareholderName children fetched above.
                if (shareHolderName.Element == null || !shareHolderName.Element.Slot.LastSegment.Id.Equals("BusinessNameLine1")) continue;

                var businessData = (MefValueNode)shareHolderName.GetChild(new DataSlotSegment("BusinessData", 1), true);
                businessData.NodeInfo = node.NodeInfo.Root.GetElement(BusinessDataElementLookup.Id);
                var name = (MefValueNode)businessData.GetChild(new DataSlotSegment("Name", 1), true);
                name.NodeInfo = node.NodeInfo.Root.GetElement(BusinessDataNameElementLookup.Id);
                var businessNameLine1 = (MefValueNode)name.GetChild(new DataSlotSegment("BusinessNameLine1", 1), true);
                businessNameLine1.NodeInfo = node.NodeInfo.Root.GetElement(BusinessDataNameLine1ElementLookup.Id);

                // The innermost node takes the ShareholderName element's value, placing it under
                // BusinessData/Name.
                businessNameLine1.Value = shareHolderName.Element.Value;
            }
        }
    }
}
