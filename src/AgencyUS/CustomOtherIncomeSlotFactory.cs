/*
 * Sends other income codes to a literal-code element when the value is one of the listed codes.
 * The parent factory builds the slot first. If the source value matches a list entry, ignoring
 * case, the OtherIncomeCodeTxt segment is renamed OtherIncomeLitCd and takes the copy of the
 * source slot's last segment. Any other value keeps the text slot as built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/OtherIncomeTypeStatement/OtherIncomeTypeStmt/OtherIncomeCodeTxt", IsMultiple = true)]
    public class CustomOtherIncomeSlotFactory : OneCardinalitySlotFactory
    {
        /// <summary>
        /// Entries are matched whole against the value, so "hsa" matches but "HSA ACCOUNT" does
        /// not.
        /// </summary>
        private readonly List<string> _values = new List<string>
        {
            "MSA", "LTC", "MED MSA", "HSA", "FORM 8814", "GAMBLING WINNINGS", "FORM 2555", "FORM 2555-EZ", "LOSS ON EXCESS DEFER DIST", "NOL",
            "INDIAN GAMING PROCEEDS", "INDIAN TRIBAL DISTRIB", "NATIVE AMERICAN DISTRIB", "NOTICE 2014-7", "AIRLINE PAYMENT", "ABLE"
        };

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException("parentFactory", "The CustomOtherIncomeSlotFactory requires a parent slot factory to use by default");
            }

            var slot = parentFactory.CreateSlot(destSlot, data, sequence);

            // Value.ToString() runs on every element, so a null value throws
            // NullReferenceException here.
            if (_values.Contains(data.Item2.Value.ToString(), StringComparer.OrdinalIgnoreCase))
            {
                slot = ReplaceTextOnSegmentId(slot, data.Item2.Slot.LastSegment.Copy, "OtherIncomeCodeTxt", "OtherIncomeLitCd");
            }

            return slot;
        }

        /// <summary>
        /// Builds a new slot from the segments in their order. Each segment whose id equals
        /// segmentId exactly, with case counted, becomes updatedSegmentId at the given copy and
        /// keeps its metadata when it has any. Every other segment is reused as it is.
        /// </summary>
        private static DataSlot ReplaceTextOnSegmentId(DataSlot originalSlot,  int copy, string segmentId, string updatedSegmentId)
        {
            var segments = new List<DataSlotSegment>();
            foreach (var eachSegment in originalSlot.Segments)
            {
                var resultSegment = eachSegment;

                if (eachSegment.Id.Equals(segmentId))
                {
                    resultSegment = new DataSlotSegment(updatedSegmentId, copy, eachSegment.HasMetadata ? eachSegment.Metadata : null);
                }

                segments.Add(resultSegment);
            }

            return new DataSlot(segments);
        }
    }
}
