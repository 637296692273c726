/*
 * A set of elements; depending on the implementation, Add appends or replaces by slot.
 */
using System.Collections.Generic;

namespace Sollavo.Etl.Processing
{
    public interface IDataElementSet
    {
        IEnumerable<IDataElement> Elements { get; }

        void Add(IDataElement element);
    }
}
