/*
 * Registers, for the MEF.CO session target, a form group slot factory for the TaxPaidOtherStates
 * path that hands its base an XML segment key and two groups.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyCO
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.CO", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormCO104CR/TaxPaidOtherStates/", IsMultiple = true)]
    internal class COTaxesPaidCustomFormGroupSlotFactory : CustomFormGroupSlotFactory
    {
        /// <summary>
        /// Defaults the segment key to TaxPaidOtherStates, the last segment of the exported factory
        /// path.
        /// </summary>
        public COTaxesPaidCustomFormGroupSlotFactory()
            : this("TaxPaidOtherStates")
        {
        }

        public COTaxesPaidCustomFormGroupSlotFactory(string xmlSegmentKey)
            : base(xmlSegmentKey)
        {
            // Adds COCR-2 before COCR-4, with opposite flags.
            AddGroup(false, "COCR-2");
            AddGroup(true, "COCR-4");
        }
    }
}
