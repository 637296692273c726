namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// A value at a slot. RootOriginal is the source element the value was first read from.
    /// </summary>
    public interface IDataElement
    {
        DataSlot Slot { get; }

        object Value { get; }

        int Order { get; }

        IDataElement RootOriginal { get; }
    }
}
