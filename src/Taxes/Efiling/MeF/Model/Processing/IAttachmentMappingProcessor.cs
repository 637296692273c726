using Sollavo.Etl.Processing;

namespace Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing
{
    /// <summary>
    /// A plug-in that maps a target's attachments. The host calls AddBindingsToPool, then Process
    /// with the target's mapped data set.
    /// </summary>
    public interface IAttachmentMappingProcessor
    {
        string Name { get; }

        void AddBindingsToPool();

        IDataElementSet Process(IDataElementProcessorContext context, IDataElementSet data);
    }
}
