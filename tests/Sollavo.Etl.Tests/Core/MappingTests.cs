/*
 * Drives DataSlotMapper.Map with a recording custom factory. It checks that sequence numbers are
 * counted per binding, that an element whose factory returns a null slot is dropped, and that
 * post-processing runs once after all bindings. It then builds the value tree from the mapped
 * elements to check child order, copies and the link from each value node back to its source
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;
using Xunit;

namespace Sollavo.Etl.Tests.Core
{
    public class MappingTests
    {
        /// <summary>
        /// Records each sequence it receives, returns null for the value "skip", and otherwise
        /// delegates to the parent factory.
        /// </summary>
        private class Recorder : CustomSlotFactoryBase
        {
            public readonly List<int> Sequences = new List<int>();
            public int PostProcessed;

            public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
            {
                Sequences.Add(sequence);
                return data.Item2.Value.Equals("skip") ? null : parentFactory.CreateSlot(destSlot, data, sequence);
            }

            public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
            {
                PostProcessed++;
                // By post-processing time, "a" and "c" have each been mapped through two bindings
                // and "skip" has been dropped, which leaves four elements.
                Assert.Equal(4, builder.Elements.Count());
            }
        }

        [Fact]
        public void MapCountsSequencePerBindingSkipsNullSlotsAndPostProcessesOnce()
        {
            var recorder = new Recorder();
            var metadata = new SlotFactoryMetadata(new Dictionary<string, object> { { "FactoryNameId", new[] { "R/D/Form/" } } });
            var session = new MappingSession(new[] { new KeyValuePair<ISlotFactory, SlotFactoryMetadata>(recorder, metadata) });
            var source = new DictionaryDataElementSet();
            var values = new[] { "S/T/F[2]/A", "a", "S/T/F[1]/B", "skip", "S/T/F[1]/A", "c" };
            for (var i = 0; i < values.Length; i += 2)
            {
                source.Add(new DataElement(DataSlot.Parse(values[i]), values[i + 1], null, i));
            }
            var context = new DataElementProcessorContext("T", session, source, null);
            var builder = new DataSlotMappingNodeBuilder(context);
            var bindings = new[] { "S/T/F/A", "R/D/Form/A", "S/T/F/B", "R/D/Form/B", "S/T/F/A", "R/Other/A" };

            DataSlotMapper.Map(context, Enumerable.Range(0, 3).Select(i =>
                new Binding(DataSlot.Parse(bindings[2 * i]), DataSlot.Parse(bindings[2 * i + 1]), null, null)), builder);

            // Counting is per binding: "a" is the first match of binding one (1), "skip" the first
            // of binding two (1), and "c" the second of binding one (2).
            Assert.Equal(new[] { 1, 1, 2 }, recorder.Sequences);
            Assert.Equal(1, recorder.PostProcessed);
            // Elements are taken in source order, each through all of its bindings. The default
            // factory puts copy 2 of F on the segment at index two, so R/Other/A becomes A[2].
            Assert.Equal(new[] { "R[1]/D[1]/Form[2]/A[1]", "R[1]/Other[1]/A[2]", "R[1]/D[1]/Form[1]/A[1]", "R[1]/Other[1]/A[1]" },
                builder.Elements.Select(e => e.Slot.ToString()));
            var root = builder.Build(null);
            // Children keep insertion order rather than copy order, so Form[2] comes before
            // Form[1], and under Other the "a" from A[2] comes before the "c" from A[1].
            Assert.Equal(new[] { "D", "Other" }, root.Children.Select(c => c.Segment.Id));
            Assert.Equal(new[] { 2, 1 }, root.Children.First().Children.Select(c => c.Segment.Copy));
            Assert.Equal(new object[] { "a", "c" }, root.Children.Last().Children.Select(c => c.Value));
            var otherA = root.Children.Last().Children.Last();
            // The mapped node's element still leads back to the source element it came from.
            Assert.Equal("S/T/F[1]/A", ((Sollavo.Etl.Taxes.Efiling.MeF.Model.MefValueNode)otherA).Element.RootOriginal.Slot.ToString());
        }
    }
}
