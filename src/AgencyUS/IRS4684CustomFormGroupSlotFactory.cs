/*
 * Exports, through MEF metadata, a slot factory for the IRS4684 segment under five MEF.US session
 * targets and one factory name path. Its constructor sets up the groups it inherits from
 * CustomFormGroupSlotFactory.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;
using ISlotFactory = Sollavo.Etl.Processing.ISlotFactory;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS4684/", IsMultiple = true)]
    public class IRS4684CustomFormGroupSlotFactory : CustomFormGroupSlotFactory
    {
        public IRS4684CustomFormGroupSlotFactory()
            : this("IRS4684")
        {
        }

        /// <summary>
        /// The parameterless constructor passes the key IRS4684 here. A caller that passes another
        /// key still gets the same three groups.
        /// </summary>
        public IRS4684CustomFormGroupSlotFactory(string xmlSegmentKey)
            : base(xmlSegmentKey)
        {
                // The paired keys are registered with false as the first argument, while the two
                // single-key groups below use true.
                AddGroup(false, "X4684-1", "X4684-2");
                AddGroup(true, "X4684-A");
                AddGroup(true, "X4684-B");
        }
    }
}
