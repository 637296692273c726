using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    /// <summary>
    /// Joins the LINE-n pieces of the Form 8832 late election explanation into one text value.
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.PP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.PP.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.SS", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.SS.EXT", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8832/LateFiledEntyClsElectnExplnTxt", IsMultiple = true)]
    public class Custom8832SlotFactory : CustomSlotFactoryBase
    {
        //The private list of processed items
        private readonly IList<Tuple<DataSlot, IDataElement, int>> items = new List<Tuple<DataSlot, IDataElement, int>>();

        /// <summary>
        /// Returns null so that no slot is emitted now; matching pieces are held back until
        /// post-processing.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> tuple, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException("parentFactory", "The Custom8832SlotFactory requires a parent slot factory to use by default");
            }
            var slot = parentFactory.CreateSlot(destSlot, tuple, sequence); //Create the slot by calling the default implementation
            var node = tuple.Item2;
            if (IsSegmentLineDescription(node.Slot.LastSegment.Id)) // the value changed is "LINE-1" or "Line-2" etc.
            {
                items.Add(new Tuple<DataSlot, IDataElement, int>(slot, node, sequence));
            }
            return null;
        }

        private static bool IsSegmentLineDescription(string lastSegmentId)
        {
            // Counts as a line only when exactly one "LINE-" followed by a digit appears, ignoring
            // case. Only a single digit is required, so "LINE-12" also matches.
            return Regex.Matches(lastSegmentId, "(LINE\\-[0-9])", RegexOptions.IgnoreCase).Count == 1;
        }

        // Once all the elements are added to the tree we need to Consolidate the elements
        //and property name should be LateFiledEntyClsElectnExplnTxt
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            if (items.Count == 0)
            {
                return;
            }
            var sb = new StringBuilder();
            // loop thru all the items in the items list
            foreach (var item in items)
            {
                sb.Append(item.Item2.Value);
            }
            var firstItem = items.FirstOrDefault();

            if (!(firstItem is null))
            {
                builder.Add(new DataElement(firstItem.Item1, sb.ToString(), firstItem.Item2, firstItem.Item3));
            }
            // clear the items
            items.Clear();
        }
    }
}
