using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.Example
{
    /// <summary>
    /// The host's part: composes the library's exports, maps the input for a target, runs the
    /// target's attachment processors and visitors, and writes the return.
    /// </summary>
    public static class EtlHost
    {
        private const string AllTargets = "MEF.ALL";

        /// <summary>
        /// The metadata with which SetupMetadata marks a segment as a cardinality junction.
        /// </summary>
        private const string CardinalityJunction = "CardinalityJunction";

        /// <summary>
        /// Maps the input text for the target and returns the return as XML; empty when nothing
        /// was mapped. The schema, when given, describes the nodes.
        /// </summary>
        public static string Run(string target, string input, string schemaPath = null)
        {
            var root = Build(target, input, schemaPath);
            return root == null ? string.Empty : ReturnXmlWriter.Write(root);
        }

        /// <summary>
        /// Maps the input text for the target and returns the visited tree; null when nothing was
        /// mapped.
        /// </summary>
        public static MefValueNode Build(string target, string input, string schemaPath = null)
        {
            var container = Compose();
            var bindings = new List<Binding>();
            var source = new DictionaryDataElementSet();
            Read(input, bindings, source);

            var context = new DataElementProcessorContext(target, CreateSession(container, target), source, null);
            var builder = new DataSlotMappingNodeBuilder(context);
            DataSlotMapper.Map(context, bindings, builder);
            var processors = container.GetExports<IAttachmentMappingProcessor, IAttachmentMetadata>()
                .Where(e => e.Metadata.FactoryNameId.Contains(target)).Select(e => e.Value);
            foreach (var processor in processors.OrderBy(p => p.GetType().FullName, StringComparer.Ordinal).ToList())
            {
                processor.AddBindingsToPool();
                processor.Process(context, builder);
            }

            var root = builder.Build(schemaPath == null ? null : SchemaInfo.Load(schemaPath));
            if (root == null)
            {
                return null;
            }
            var visitors = container.GetExports<IValueNodeVisitor<MefValueNode>, IVisitorMetadata>()
                .Where(e => e.Metadata.VisitorFactoryName.Any(name => name == target || name == AllTargets));
            foreach (var visitor in visitors.OrderBy(e => e.Value.GetType().FullName, StringComparer.Ordinal).ToList())
            {
                if (visitor.Metadata.NodeLookupXPath.Any(path => root.Resolve(DataSlot.Parse(path)).Any()))
                {
                    visitor.Value.Visit(root);
                }
            }
            return root;
        }

        /// <summary>
        /// The library's exports, internal parts included.
        /// </summary>
        public static CompositionContainer Compose()
        {
            return new CompositionContainer(new AssemblyCatalog(typeof(ISlotFactory).Assembly));
        }

        /// <summary>
        /// A session holding the slot factories whose SessionTargetId holds the target.
        /// </summary>
        public static MappingSession CreateSession(CompositionContainer container, string target)
        {
            return new MappingSession(container.GetExports<ISlotFactory, SlotFactoryMetadata>()
                .Where(e => e.Metadata.SessionTargetId.Contains(target))
                .Select(e => new KeyValuePair<ISlotFactory, SlotFactoryMetadata>(e.Value, e.Metadata)));
        }

        /// <summary>
        /// Reads a binding path in which a segment written with a trailing "*" is a cardinality
        /// junction: the "*" is dropped and the segment marked as SetupMetadata marks one.
        /// </summary>
        private static DataSlot ParseBindingSlot(string path)
        {
            var ids = path.Split('/');
            var slot = DataSlot.Parse(string.Join("/", ids.Select(id => id.EndsWith("*") ? id.Substring(0, id.Length - 1) : id)));
            for (var i = 0; i < slot.SegmentCount; i++)
            {
                if (ids[i].EndsWith("*"))
                {
                    slot[i].Metadata = CardinalityJunction;
                }
            }
            return slot;
        }

        /// <summary>
        /// Reads "map SOURCE DESTINATION" bindings, whose segments may be marked as junctions, and
        /// "SLOT = VALUE" source elements, whose line order is their Order; blank lines and lines
        /// starting with "#" are skipped.
        /// </summary>
        private static void Read(string input, List<Binding> bindings, IDataElementSet source)
        {
            var lines = input.Split('\n');
            for (var number = 1; number <= lines.Length; number++)
            {
                var line = lines[number - 1].Trim();
                try
                {
                    if (line.Length == 0 || line.StartsWith("#"))
                    {
                        continue;
                    }
                    var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    var assignment = line.IndexOf('=');
                    if (words[0] == "map")
                    {
                        if (words.Length != 3 || line.Contains("["))
                        {
                            throw new EtlException("a binding is 'map SOURCE DESTINATION', with paths without numbers");
                        }
                        bindings.Add(new Binding(ParseBindingSlot(words[1]), ParseBindingSlot(words[2]), null, null));
                    }
                    else if (assignment > 0)
                    {
                        source.Add(new DataElement(DataSlot.Parse(line.Substring(0, assignment).Trim()), line.Substring(assignment + 1).Trim(), null, number));
                    }
                    else
                    {
                        throw new EtlException("expected 'map SOURCE DESTINATION' or 'SLOT = VALUE'");
                    }
                }
                catch (EtlException e)
                {
                    throw new EtlException("line " + number + ": " + e.Message);
                }
            }
        }
    }
}
