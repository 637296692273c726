/*
 * Checks the state attachment mapping end to end. Source elements under ETL/System/Attachment go
 * into the processor, the mapped elements go into a node builder, and the built tree is queried at
 * ReturnState/BinaryAttachment. Bindings are added to the pool before Process is called. The
 * processor then runs twice on one context to show its pool is registered once.
 */
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;
using Xunit;

namespace Sollavo.Etl.Tests.Core
{
    public class AttachmentTests
    {
        [Fact]
        public void StateMappingGivesOneBinaryAttachmentPerSourceAttachmentAndRegistersItsPoolOnce()
        {
            var source = new DictionaryDataElementSet();
            // Items come in pairs: entry i is "copy/field" and entry i+1 is its value, so the two
            // attachments get copies 1 and 2 with three fields each.
            var lines = new[] { "1/Type", "PITCG", "1/Description", "first", "1/Location", "3", "2/Type", "PDF", "2/Description", "second", "2/Location", "4" };
            for (var i = 0; i < lines.Length; i += 2)
            {
                // For example, "2/Location" splits into copy "2" and field "Location", which gives
                // the source slot ETL/System/Attachment[2]/Location with the value "4".
                var parts = lines[i].Split('/');
                source.Add(new DataElement(DataSlot.Parse("ETL/System/Attachment[" + parts[0] + "]/" + parts[1]), lines[i + 1], null, i));
            }
            var context = new DataElementProcessorContext("MEF.NM", new MappingSession(new KeyValuePair<ISlotFactory, SlotFactoryMetadata>[0]), source, null);
            var processor = new StateAttachmentMappingProcessor();
            processor.AddBindingsToPool();
            var data = new DictionaryDataElementSet();

            var result = processor.Process(context, data);
            // A second run on a fresh output set must not add another binding, which the Single
            // check on context.Bindings proves.
            processor.Process(context, new DictionaryDataElementSet());

            Assert.Single(context.Bindings.Keys);
            Assert.Equal(data.Elements, result.Elements);
            // No ETL source slot may reach the output.
            Assert.DoesNotContain(result.Elements, e => e.Slot.Id.StartsWith("ETL"));
            var builder = new DataSlotMappingNodeBuilder(context);
            data.Elements.ToList().ForEach(builder.Add);
            var attachments = builder.Build(null).Resolve(DataSlot.Parse("ReturnState/BinaryAttachment")).ToList();
            Assert.Equal(2, attachments.Count);
            Assert.Equal(new object[] { "PITCG", "PDF" }, attachments.Select(a => a.Element.Value));
            // After its first child, the second attachment holds its Description and Location
            // values in the order they were given in the source.
            Assert.Equal(new object[] { "second", "4" }, attachments[1].Children.Skip(1).Select(c => c.Value));
        }
    }
}
