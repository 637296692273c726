namespace Sollavo.Etl.Processing
{
    public class DataElement : IDataElement
    {
        private readonly IDataElement _original;

        /// <summary>
        /// A value at a slot; original is the element it was made from, null for a source element.
        /// </summary>
        public DataElement(DataSlot slot, object value, IDataElement original, int order)
        {
            Slot = slot;
            Value = value;
            _original = original;
            Order = order;
        }

        public DataSlot Slot { get; private set; }

        public object Value { get; private set; }

        public int Order { get; private set; }

        public IDataElement RootOriginal
        {
            get { return _original == null ? this : _original.RootOriginal; }
        }
    }
}
