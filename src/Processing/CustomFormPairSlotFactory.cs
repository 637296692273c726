using System;
using System.Linq;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Puts a pair of source forms, such as a taxpayer's and a spouse's, on copies 1 and 2 of
    /// one destination segment. Source forms are read from segment 2 of the source slot,
    /// ignoring case; any other form keeps the parent factory's slot.
    /// </summary>
    public class CustomFormPairSlotFactory : CustomSlotFactoryBase
    {
        private readonly string _xmlSegmentKey;
        private readonly string _firstFormId;
        private readonly string _secondFormId;

        public CustomFormPairSlotFactory(string xmlSegmentKey, string firstFormId, string secondFormId)
        {
            _xmlSegmentKey = xmlSegmentKey;
            _firstFormId = firstFormId;
            _secondFormId = secondFormId;
        }

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException("parentFactory", "The CustomFormPairSlotFactory requires a parent slot factory to use by default");
            }
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);
            var form = data.Item2.Slot.Segments.ElementAt(2).Id;
            if (form.EqualsIgnoreCase(_firstFormId))
            {
                return ReplaceCopyOnSegment(slot, _xmlSegmentKey, 1);
            }
            return form.EqualsIgnoreCase(_secondFormId) ? ReplaceCopyOnSegment(slot, _xmlSegmentKey, 2) : slot;
        }
    }
}
