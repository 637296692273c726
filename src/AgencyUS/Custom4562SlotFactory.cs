using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    /// <summary>
    /// Places the X4562 summary data into an IRS4562 copy that follows every X4562-1 copy seen so
    /// far.
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FF", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS4562/", IsMultiple = true)]
    public class Custom4562SlotFactory : CustomSlotFactoryBase
    {
        // This dictionary contains parent (ex. 1040) DataSlot and max copy number for the X4562 data slot
        private readonly Dictionary<DataSlot, int> _x4562Count = new Dictionary<DataSlot, int>();

        /// <summary>
        /// Zero means not yet computed; once set it stays fixed for the life of this instance.
        /// </summary>
        private int _summaryCopy;

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException("parentFactory", "The Custom4562SlotFactory requires a parent slot factory to use by default");
            }

            var dataSlot = data.Item2.Slot;
            var segments = dataSlot.Segments.ToArray();

            // Only four-segment data slots are adjusted; any other shape is passed straight to the
            // parent factory.
            if (segments.Length != 4)
            {
                return parentFactory.CreateSlot(destSlot, data, sequence);
            }

            // Records the highest copy seen per parent, overwriting earlier entries for the same
            // parent.
            if (segments[2].Id.Equals("X4562-1"))
            {
                var parentDataSlot = dataSlot.Parent;
                _x4562Count[parentDataSlot] = parentDataSlot.LastSegment.Copy;
            }

            var slot = parentFactory.CreateSlot(destSlot, data, sequence);

            // Only X4562 data slot needs copy adjustment
            if (!segments[2].Id.Equals("X4562"))
            {
                return slot;
            }

            // As we need to get the first batch of X4562 count out from the start,
            // we can defer the calculation of the pivot copy number till we need it (ie for the first time we need it).
            if (_summaryCopy == 0 && _x4562Count.Count > 0)
            {
                _summaryCopy = _x4562Count.Values.Max() + 1;
            }

            // With no X4562-1 items recorded this stays 0, and copy 0 is written.
            slot = ReplaceCopyOnSegment(slot, "IRS4562", _summaryCopy);

            return slot;
        }
    }
}
