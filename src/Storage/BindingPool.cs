/*
 * A list-backed pool, which DataSlotMapper.Map enumerates once per mapping run.
 */
using System.Collections;
using System.Collections.Generic;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.Storage
{
    /// <summary>
    /// Bindings in the order they were added.
    /// </summary>
    public class BindingPool : IBindingPool
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public void Add(Binding binding)
        {
            // There is no duplicate check, so a binding added twice maps each element twice, with
            // both passes counting on one sequence.
            _bindings.Add(binding);
        }

        public IEnumerator<Binding> GetEnumerator()
        {
            return _bindings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
