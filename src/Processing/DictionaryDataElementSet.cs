using System.Collections.Generic;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Elements by slot, in the order they were first added; adding at a slot already held
    /// replaces that element in its place.
    /// </summary>
    public class DictionaryDataElementSet : IDataElementSet
    {
        private readonly List<IDataElement> _elements = new List<IDataElement>();
        private readonly Dictionary<DataSlot, int> _index = new Dictionary<DataSlot, int>();

        public IEnumerable<IDataElement> Elements
        {
            get { return _elements; }
        }

        public void Add(IDataElement element)
        {
            int position;
            if (_index.TryGetValue(element.Slot, out position))
            {
                _elements[position] = element;
                return;
            }
            _index.Add(element.Slot, _elements.Count);
            _elements.Add(element);
        }
    }
}
