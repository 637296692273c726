using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyNY
{
    /// <summary> The NYC slot factory. </summary>
    [Export(typeof(ISlotFactory))] // MEF parts are always created as exports - there can be one or more exports per-part.
    [ExportMetadata("SessionTargetId", "MEF.NY.NYC", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/AuthenticationHeader/FinancialResolution/Submission/", IsMultiple = true)]
    public class NYCNoUBASlotFactory : CustomSlotFactoryBase
    {
        /// <summary> Create a MeF data slot from incoming data. </summary>
        /// <param name="destSlot">      The destination slot. </param>
        /// <param name="data">          The data. </param>
        /// <param name="sequence">      The sequence. </param>
        /// <param name="parentFactory"> (Optional) the parent factory. </param>
        /// <returns> The slot. </returns>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // parentFactory is called without a null check, although it is declared optional.
            var outSlot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // Uses the copy number of the third source segment. For example, with copies 1, 2 and
            // 3 of the same data, only copy 1 survives for NoUBADisbursementCdSubmit.
            var itemCopy = data.Item2.Slot.Segments.ToArray()[2].Copy;
            // Only NoUBADisbursementCdSubmit slots are deduplicated. Returning null suppresses the
            // slot, and all other ids pass through unchanged.
            if (destSlot.Id.Contains("NoUBADisbursementCdSubmit") && itemCopy > 1)
                return null;
            return outSlot;
        }
    }
}
