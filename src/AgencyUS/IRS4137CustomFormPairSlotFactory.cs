/*
 * Registers the form-pair slot factory for Form 4137 under the listed US session targets, passing
 * IRS4137, X4137-H and X4137-W to the base. All slot creation is inherited unchanged.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple=true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS4137/", IsMultiple=true)]
    public class IRS4137CustomFormPairSlotFactory : CustomFormPairSlotFactory
    {
        /// <summary>
        /// The class adds no behavior of its own; these three constructor arguments alone set which
        /// form it handles.
        /// </summary>
        public IRS4137CustomFormPairSlotFactory() : base("IRS4137", "X4137-H", "X4137-W")
        {
            
        }
    }
}
