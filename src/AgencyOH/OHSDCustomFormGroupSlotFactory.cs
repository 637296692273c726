/*
 * Exports a MEF slot factory, tagged for FormSD100 and the MEF.OH target, that adds one group of
 * two names to its base.
 */
namespace Sollavo.Etl.AgencyOH
{
    using Sollavo.Etl.Processing;
    using System.ComponentModel.Composition;

    [Export(typeof(ISlotFactory))]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormSD100", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.OH", IsMultiple = true)]             
    public class OHSDCustomFormGroupSlotFactory : CustomFormGroupSlotFactory
    {
        /// <summary>
        /// Chains to the keyed constructor with FormSD100, so the group is added either way.
        /// </summary>
        public OHSDCustomFormGroupSlotFactory() : this("FormSD100")
        {
        }

        public OHSDCustomFormGroupSlotFactory(string xmlSegmentKey) : base(xmlSegmentKey)
        {
            this.AddGroup(new string[]{"OHSD-1", "OHSD-2"});
        }
    }
}
