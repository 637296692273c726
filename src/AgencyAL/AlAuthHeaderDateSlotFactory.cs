/*
 * Rewrites FilingHistory submission date values for the AL return targets. It keeps the first two
 * slash-separated parts and only the first four characters of the third, then holds each rewritten
 * value until post-processing adds it to the builder. Values with fewer than three parts go to the
 * parent factory unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyAL
{
    [ExportMetadata("FactoryNameId", "ReturnState/AuthenticationHeader/FilingHistory/StateSubmissionIdDateOrig", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/AuthenticationHeader/FilingHistory/FederalOriginalSubmissionIdDt", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.ALC", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.ALS", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.ALP", IsMultiple = true)]
    [Export(typeof(ISlotFactory))]
    public class AlAuthHeaderDateSlotFactory : CustomSlotFactoryBase
    {
        readonly List<Tuple<IDataElement, DataSlot, int>> nodes = new List<Tuple<IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // The parent factory builds every slot here, so a missing one is an error.
            if (parentFactory == null)
            {
                throw new EtlException("ParentFactory must not be null");
            }

            var binding = data.Item1;
            var element = data.Item2;
            var slot = data.Item2.Slot;
            var parts = element.Value.ToString().Split('/');
            var splitValues = parts.Take(2).ToList();
            // A value such as "AA/BB" has fewer than three parts and is mapped as it is.
            if (parts.Count() < 3) return parentFactory.CreateSlot(destSlot, data, sequence);
            var date = parts[2];
            // Keeps the first four characters, so "AA/BB/CCCCxyz" becomes "AA/BB/CCCC". The third
            // part must be at least four characters long or Remove throws; any parts after the
            // third are dropped.
            var dateTimePart = date.Remove(4, date.Length - 4);
            var firstPart = splitValues[0];
            var secondPart = splitValues[1];
            var input = firstPart + '/' + secondPart + '/' + dateTimePart;
            // The rewritten element keeps the source slot, has no source element, and uses
            // sequence as its order.
            IDataElement newElement = new DataElement(slot, input, null, sequence);
            var newSlot = parentFactory.CreateSlot(destSlot, Tuple.Create(binding, newElement), sequence);
            nodes.Add(Tuple.Create(newElement, newSlot, sequence));
            // Returning null defers the value; DoPostProcessing adds it with the slot built here.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            if (nodes.Count == 0) return;
            foreach (var t in nodes)
            {
                var slot = t.Item2;
                var element = t.Item1;
                var value = t.Item1.Value;
                var order = t.Item3;
                // The stored element is passed as its own source, with its sequence as order.
                builder.Add(new DataElement(slot, value, element, order));
            }
            // Clearing stops values from one run being added again in the next.
            nodes.Clear();
        }
    }
}
