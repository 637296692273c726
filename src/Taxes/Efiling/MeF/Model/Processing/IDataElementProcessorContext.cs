using Sollavo.Etl.Processing;
using Sollavo.Etl.Storage;

namespace Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing
{
    /// <summary>
    /// What a processor of a target's data works with: the target, its session, the source
    /// elements and the session's binding pools.
    /// </summary>
    public interface IDataElementProcessorContext
    {
        string TargetName { get; }

        MappingSession Session { get; }

        IDataElementSet OriginalDataSet { get; }

        /// <summary>
        /// The writer's options, handed on as they are.
        /// </summary>
        object SerializationOptions { get; }

        IItemRepository<string, IBindingPool> Bindings { get; }
    }
}
