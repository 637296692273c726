/*
 * Checks MEF.OH layouts: ITDA out-of-state rows numbered two per form copy, SD100 keeping each
 * source copy, and the SD custom form group putting both SD100 pages on one form. The last test
 * maps through a MappingSession built by hand so that only the group slot factory takes part.
 */
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.AgencyOH;
using Sollavo.Etl.Example;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyOHTests
    {
        /// <summary>
        /// SD100 page 1 district at copy 2 and page 2 tax at copy 3. The first two entries are the
        /// map lines that the group test reuses.
        /// </summary>
        private static readonly string[] SD100 =
        {
            "map O/S/OHSD-1/D ReturnState/ReturnDataState/FormSD100/District", "map O/S/OHSD-2/T ReturnState/ReturnDataState/FormSD100/Tax",
            "O/S/OHSD-1[2]/D = 4501", "O/S/OHSD-2[3]/T = 7"
        };

        [Fact]
        public void ITDANumbersOutOfStateRowsTwoPerFormCopy()
        {
            // Fits copy = 2 × (form copy − 1) + original row. A[1] row 2 gives 2, A[2] row 1 gives
            // 2 + 1 = 3, and A[2] row 2 gives 4. Domiciled and Abode share the one numbering.
            var tree = Pipeline.Tree("MEF.OH",
                "map O/I/A/D ReturnState/ReturnDataState/FormITDA/FormDetail/OutOfStateDomiciled/State",
                "map O/I/A/B ReturnState/ReturnDataState/FormITDA/FormDetail/OutOfStateAbode/State",
                "O/I/A[1]/D[2;2] = IN", "O/I/A[2]/D[1;1] = KY", "O/I/A[2]/B[2;2] = PA");
            // Flattens every FormDetail child to id, copy and its single value, such as
            // OutOfStateDomiciled2IN.
            var states = tree.Resolve(DataSlot.Parse("ReturnState/ReturnDataState/FormITDA/FormDetail")).SelectMany(d => d.Children)
                .Select(c => c.Segment.Id + c.Segment.Copy + c.Children.Single().Value);
            Assert.Equal(new[] { "OutOfStateDomiciled2IN", "OutOfStateDomiciled3KY", "OutOfStateAbode4PA" }, states);
        }

        [Fact]
        public void SD100KeepsEachSourceCopy()
        {
            // The default factory keeps copies 2 and 3 apart, each with one child.
            var forms = Pipeline.Tree("MEF.OH", SD100).Resolve(DataSlot.Parse("ReturnState/ReturnDataState/FormSD100"));
            Assert.Equal(new[] { "2:4501", "3:7" }, forms.Select(f => f.Segment.Copy + ":" + f.Children.Single().Value));
        }

        [Fact]
        public void SDCustomFormGroupPutsBothPagesOnOneForm()
        {
            // The host's tie rule gives the shared export to OHFormSD100SlotFactory, so this maps
            // through a session that holds only the group factory's export.
            var export = EtlHost.Compose().GetExports<ISlotFactory, SlotFactoryMetadata>().Single(e => e.Value is OHSDCustomFormGroupSlotFactory);
            // Loads the two value lines straight into a source set, without Pipeline's text
            // parsing.
            var source = new DictionaryDataElementSet();
            source.Add(new DataElement(DataSlot.Parse("O/S/OHSD-1[2]/D"), "4501", null, 1));
            source.Add(new DataElement(DataSlot.Parse("O/S/OHSD-2[3]/T"), "7", null, 2));
            // The session holds only the group factory's export, so no other factory can claim the
            // FormSD100 slots.
            var context = new DataElementProcessorContext("MEF.OH", new MappingSession(new[] { new KeyValuePair<ISlotFactory, SlotFactoryMetadata>(export.Value, export.Metadata) }), source, null);
            var builder = new DataSlotMappingNodeBuilder(context);
            // Splitting each of the first two SD100 map lines on spaces gives "map", source and
            // target. Words 1 and 2 become the binding's source and target.
            DataSlotMapper.Map(context, SD100.Take(2).Select(l => l.Split(' ')).Select(w => new Binding(DataSlot.Parse(w[1]), DataSlot.Parse(w[2]), null, null)), builder);
            // Confirms the export's metadata lists MEF.OH among its session targets.
            Assert.Contains("MEF.OH", export.Metadata.SessionTargetId);
            // Both pages land on FormSD100 copy 1, and the children concatenate 4501 and 7 into
            // "45017".
            Assert.Equal("1:45017", string.Join(",", builder.Build(null).Resolve(DataSlot.Parse("ReturnState/ReturnDataState/FormSD100")).Select(f => f.Segment.Copy + ":" + f.Children.Select(c => c.Value).Aggregate(string.Concat))));
        }
    }
}
