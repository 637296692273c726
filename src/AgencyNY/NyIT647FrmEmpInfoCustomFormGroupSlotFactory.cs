using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyNY
{
    /// <summary> NYS IT 647 specific custom slot factory. </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.NY", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.NY.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.NY.AMEND", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.NY.NRAMEND", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/processBO/composition/forms/IT647", IsMultiple = true)]
    public class NyIT647FrmEmpInfoCustomFormGroupSlotFactory : CustomFormGroupSlotFactory
    {
        /// <summary> Initializes a new instance of the <see cref="NyIT647FrmEmpInfoCustomFormGroupSlotFactory" /> class. </summary>
        public NyIT647FrmEmpInfoCustomFormGroupSlotFactory() : this("IT647")
        {
        }

        /// <summary> Initializes a new instance of the <see cref="NyIT647FrmEmpInfoCustomFormGroupSlotFactory" /> class. </summary>
        /// <param name="xmlSegmentKey"> The XML segment key. </param>
        public NyIT647FrmEmpInfoCustomFormGroupSlotFactory(string xmlSegmentKey) : base(xmlSegmentKey)
        {
            // Groups the IT647 employer-information sections NY647-1, NY647-2, NY647-3 and NY647-A
            // into one form group. The same grouping applies to the regular, extension and both
            // amended NY sessions.
            AddGroup(false, "NY647-1", "NY647-2", "NY647-3", "NY647-A");
        }
    }
}
