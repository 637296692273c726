using Sollavo.Core.Metadata;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Storage;

namespace Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing
{
    /// <summary>
    /// Base of the attachment processors: a pool for the processor's own bindings, and the state
    /// processor that maps attachments through the pool registered for the state return.
    /// </summary>
    public abstract class AttachmentMappingProcessorBase : IAttachmentMappingProcessor
    {
        private const string CardinalityJunction = "CardinalityJunction";

        private readonly IBindingPool _localStatePool = new BindingPool();
        private StateAttachmentMappingProcessor _stateprocessor;

        public abstract string Name { get; }

        public abstract void AddBindingsToPool();

        public abstract IDataElementSet Process(IDataElementProcessorContext context, IDataElementSet data);

        protected IBindingPool LocalStatePool
        {
            get { return _localStatePool; }
        }

        /// <summary>
        /// Made with its own bindings in its pool the first time it is asked for.
        /// </summary>
        protected StateAttachmentMappingProcessor Stateprocessor
        {
            get
            {
                if (_stateprocessor == null)
                {
                    _stateprocessor = new StateAttachmentMappingProcessor();
                    _stateprocessor.AddBindingsToPool();
                }
                return _stateprocessor;
            }
        }

        /// <summary>
        /// Marks a binding's segment as a cardinality junction: a repeating segment whose copy
        /// the default slot factory carries from the source junction to the destination one.
        /// </summary>
        protected void SetupMetadata(IHasMetadata item)
        {
            item.Metadata = CardinalityJunction;
        }
    }
}
