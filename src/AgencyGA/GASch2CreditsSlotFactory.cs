/*
 * Holds back FormGA500 elements whose destination slot id contains "Sch2Credits" instead of
 * emitting them at once. CreateSlot still builds their slot through the parent factory, records it
 * with the element's original group and source copy, and returns null. DoPostProcessing then emits
 * them ordered by copy and group with rewritten indices, so it must run after every CreateSlot
 * call of a pass.
 */
using Sollavo.Etl;
using Sollavo.Etl.Processing;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyGA
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.GA", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormGA500/", IsMultiple = true)]
    public class GASch2CreditsSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Item1 is the element's original element group, Item2 the source element, Item3 the slot
        /// built by the parent factory, and Item4 the copy number of the third source segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _sch2CreditNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains(@"Sch2Credits"))
            {
                _sch2CreditNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup,
                                                                                  data.Item2, slot, copy));
                return null;
            }

            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var creditNode
                in _sch2CreditNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // Each entry holds three groups: groups 1 to 3 go to entry 1, 4 to 6 to entry 2,
                // and any other group, including 0 or anything above 6, to entry 3.
                var passThru = 0;
                if (creditNode.Item1 == 1 || creditNode.Item1 == 2 || creditNode.Item1 == 3)
                {
                    passThru = 1;
                }
                else if (creditNode.Item1 == 4 || creditNode.Item1 == 5 || creditNode.Item1 == 6)
                {
                    passThru = 2;
                }
                else
                {
                    passThru = 3;
                }

                // For group 8 this gives PassThruCreditInfo[3] and an origination index of 8 - 3*2
                // = 2.
                var newSlot = ReplaceCopyOnSegment(creditNode.Item3, "PassThruCreditInfo", passThru);
                // The origination index is counted within its entry, so group 5 becomes
                // PassThruCreditInfo[2]:CreditOriginationInfo[2].
                newSlot = ReplaceCopyOnSegment(newSlot, "CreditOriginationInfo", creditNode.Item1 - 3 * (passThru - 1));
                builder.Add(new DataElement(newSlot, creditNode.Item2.Value, creditNode.Item2, creditNode.Item2.Order));
            }

            // Emptying the list keeps these elements from being emitted again by a later
            // post-processing pass.
            _sch2CreditNodes.Clear();
        }
    }
}
