/*
 * Makes a slot factory for the IRS8606 segment available to MEF for the same five US session
 * targets as the other form factories. Its constructor adds two paired-key groups on top of the
 * base setup.
 */
using System.ComponentModel.Composition;
using ISlotFactory = Sollavo.Etl.Processing.ISlotFactory;
using CustomFormGroupSlotFactory = Sollavo.Etl.Processing.CustomFormGroupSlotFactory;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8606/", IsMultiple = true)]
    public class IRS8606CustomFormGroupSlotFactory : CustomFormGroupSlotFactory
    {
        public IRS8606CustomFormGroupSlotFactory()
            : this("IRS8606")
        {
        }
        
        /// <summary>
        /// Receives IRS8606 from the parameterless constructor. Any other key goes to the base
        /// class unchanged, and the two groups below are still added after it.
        /// </summary>
        public IRS8606CustomFormGroupSlotFactory(string xmlSegmentKey)
            : base(xmlSegmentKey)
        {
                // Each pair goes through the overload without a boolean flag, in the same way as
                // the IRS5329 factory.
                AddGroup("X8606H", "X8606H2");
                AddGroup("X8606S", "X8606S2");
        }
    }
}
