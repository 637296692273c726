/*
 * Holds what one target's mapping run needs. It is set only in the constructor and is passed to
 * attachment processors and on to DataSlotMapper.Map.
 */
using Sollavo.Etl.Processing;
using Sollavo.Etl.Storage;

namespace Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing
{
    public class DataElementProcessorContext : IDataElementProcessorContext
    {
        public DataElementProcessorContext(string targetName, MappingSession session, IDataElementSet originalDataSet, object serializationOptions)
        {
            TargetName = targetName;
            Session = session;
            OriginalDataSet = originalDataSet;
            SerializationOptions = serializationOptions;
        }

        public string TargetName { get; private set; }

        public MappingSession Session { get; private set; }

        public IDataElementSet OriginalDataSet { get; private set; }

        public object SerializationOptions { get; private set; }

        /// <summary>
        /// The session's binding pools.
        /// </summary>
        public IItemRepository<string, IBindingPool> Bindings
        {
            // Reads through to the session on each call, so a pool that one processor registers
            // here is seen by every later processor that shares the session.
            get { return Session.Bindings; }
        }
    }
}
