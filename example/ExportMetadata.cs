namespace Sollavo.Etl.Example
{
    /// <summary>
    /// The export metadata of a value node visitor: the targets it runs for and the paths that
    /// must resolve for it to run.
    /// </summary>
    public interface IVisitorMetadata
    {
        string[] VisitorFactoryName { get; }

        string[] NodeLookupXPath { get; }
    }

    /// <summary>
    /// The export metadata of an attachment mapping processor: the targets it runs for.
    /// </summary>
    public interface IAttachmentMetadata
    {
        string[] FactoryNameId { get; }
    }
}
