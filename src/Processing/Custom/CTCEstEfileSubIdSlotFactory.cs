/*
 * Picks, for each estimate e-file target, the one current state submission id that belongs to that
 * target's voucher segment. CreateSlot builds the slot through the parent factory. It holds back
 * every element whose original parent segment id passes ContainsIgnoreCase with CTES and returns
 * null for it, and passes all other elements through. DoPostProcessing maps the builder's target
 * name, MEF.CTC.Est1 to Est4, onto CTES-2 to CTES-5 and adds the first held element whose parent
 * segment matches that id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl;


namespace Sollavo.Etl.Processing.Custom
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.CTC.Est1", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.CTC.Est2", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.CTC.Est3", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.CTC.Est4", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", @"ReturnState/AuthenticationHeader/FilingHistory/StateSubmissionIdCurrent", IsMultiple = true)]
    public class CTCEstEfileSubIdSlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _submissionIdNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            DataSlot slot;
            slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var slotOriginal = data.Item2.Slot;
            var copySegment = slotOriginal.Segments.ToArray()[2];
            // Held-back elements are emitted only in post-processing, so returning null here keeps
            // them from being written directly.
            if (slotOriginal.Parent.LastSegment.Id.ContainsIgnoreCase("CTES"))
            {
                _submissionIdNodes.Add(Tuple.Create(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, copySegment.Copy));
                return null;
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            if (_submissionIdNodes.Any() == false)
            {
                return;
            }

            // Target names are compared with ordinal, case-sensitive Equals. A name outside the
            // four leaves the held elements unwritten.
            var est1 = builder.Context.TargetName.Equals("MEF.CTC.Est1");
            var est2 = builder.Context.TargetName.Equals("MEF.CTC.Est2");
            var est3 = builder.Context.TargetName.Equals("MEF.CTC.Est3");
            var est4 = builder.Context.TargetName.Equals("MEF.CTC.Est4");


            if (est1 || est2 || est3 || est4)
            {
                var formValueSource = string.Empty;
                if (est1)
                {
                    formValueSource = "CTES-2";
                }
                else if (est2)
                {
                    formValueSource = "CTES-3";
                }
                else if (est3)
                {
                    formValueSource = "CTES-4";
                }
                else
                {
                    formValueSource = "CTES-5";
                }

                foreach (var node in _submissionIdNodes.Where(node => node.Item2.Slot.Parent.LastSegment.Id.EqualsIgnoreCase(formValueSource)))
                {
                    builder.Add(new DataElement(node.Item3, node.Item2.Value.ToString(), node.Item2, node.Item2.Order));
                    // Only the first match is written, so if several held elements carry the same
                    // segment id, the later ones are dropped.
                    break;
                }
            }
            // The list is cleared so the next run of the factory starts with no held elements.
            _submissionIdNodes.Clear();
        }
    }
}
