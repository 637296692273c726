using System.Collections.Generic;
using System.Linq;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// The export metadata of a slot factory: the session targets it serves and the destination
    /// paths it builds slots for.
    /// </summary>
    public class SlotFactoryMetadata
    {
        public SlotFactoryMetadata(IDictionary<string, object> metadata)
        {
            SessionTargetId = Strings(metadata, nameof(SessionTargetId));
            FactoryNameId = Strings(metadata, nameof(FactoryNameId));
        }

        public string[] SessionTargetId { get; private set; }

        public string[] FactoryNameId { get; private set; }

        /// <summary>
        /// A metadata value as strings: one value, or the several that IsMultiple collects.
        /// </summary>
        private static string[] Strings(IDictionary<string, object> metadata, string key)
        {
            object value;
            if (!metadata.TryGetValue(key, out value) || value == null)
            {
                return new string[0];
            }
            var values = value as System.Collections.IEnumerable;
            return value is string || values == null
                ? new[] { value.ToString() }
                : values.Cast<object>().Select(v => v.ToString()).ToArray();
        }
    }
}
