namespace Sollavo.Etl.Model
{
    /// <summary>
    /// A plug-in that rewrites the value node tree of a return before it is written.
    /// </summary>
    public interface IValueNodeVisitor<T>
    {
        string Name { get; }

        void Visit(T node);
    }
}
