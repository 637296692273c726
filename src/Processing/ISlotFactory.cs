using System;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Builds the destination slot of each source element mapped through a binding. A null slot
    /// adds nothing now; held elements are added by DoPostProcessing, which runs once after every
    /// mapping pass.
    /// </summary>
    public interface ISlotFactory
    {
        DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null);

        void DoPostProcessing(DataSlotMappingNodeBuilder builder);
    }
}
