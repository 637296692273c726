using System.Collections.Generic;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.Storage
{
    /// <summary>
    /// Bindings that are mapped together.
    /// </summary>
    public interface IBindingPool : IEnumerable<Binding>
    {
        void Add(Binding binding);
    }
}
