using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Maps source elements through bindings and the target's slot factories.
    /// </summary>
    public static class DataSlotMapper
    {
        /// <summary>
        /// Maps each element of the context's original data set, in order, through every binding
        /// whose source id is the element's slot id: the session's factory for the destination
        /// builds the slot with the default factory as its parent, or the default factory alone
        /// does. The sequence counts the elements mapped through each binding from 1. A null slot
        /// adds nothing. Then DoPostProcessing runs once on each factory of the session.
        /// </summary>
        public static void Map(IDataElementProcessorContext context, IEnumerable<Binding> bindings, DataSlotMappingNodeBuilder builder)
        {
            var parentFactory = new DefaultSlotFactory();
            var sequences = new Dictionary<Binding, int>();
            var bindingList = bindings.ToList();
            foreach (var element in context.OriginalDataSet.Elements.ToList())
            {
                foreach (var binding in bindingList.Where(b => b.Source.Id == element.Slot.Id))
                {
                    var sequence = sequences.GetOrAdd(binding, () => 0) + 1;
                    sequences[binding] = sequence;
                    var data = Tuple.Create(binding, element);
                    var factory = context.Session.GetSlotFactory(binding.Destination);
                    var slot = factory == null
                        ? parentFactory.CreateSlot(binding.Destination, data, sequence)
                        : factory.CreateSlot(binding.Destination, data, sequence, parentFactory);
                    if (slot != null)
                    {
                        builder.Add(new DataElement(slot, element.Value, element, element.Order));
                    }
                }
            }
            foreach (var factory in context.Session.SlotFactories)
            {
                factory.DoPostProcessing(builder);
            }
        }
    }
}
