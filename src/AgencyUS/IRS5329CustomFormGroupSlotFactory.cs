/*
 * Exports a CustomFormGroupSlotFactory for the IRS5329 segment to MEF under five US session
 * targets. Its constructor registers two groups of paired keys through the base class.
 */
using System.ComponentModel.Composition;
using CustomFormGroupSlotFactory = Sollavo.Etl.Processing.CustomFormGroupSlotFactory;
using ISlotFactory = Sollavo.Etl.Processing.ISlotFactory;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS5329/", IsMultiple = true)]
    public class IRS5329CustomFormGroupSlotFactory : CustomFormGroupSlotFactory
    {
        public IRS5329CustomFormGroupSlotFactory()
            : this("IRS5329")
        {
        }

        /// <summary>
        /// The default constructor chains here with the key IRS5329. Both groups are added after
        /// the base constructor has run with whichever key was given.
        /// </summary>
        public IRS5329CustomFormGroupSlotFactory(string xmlSegmentKey)
            : base(xmlSegmentKey)
        {
                // Uses the AddGroup overload without the leading boolean that the IRS4684 factory
                // passes to each of its groups.
                AddGroup("X5329H1","X5329H2");                    
                AddGroup("X5329W1","X5329W2");
        }
    }
}
