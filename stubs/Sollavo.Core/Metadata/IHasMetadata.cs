// Stand-in for the maker's shared library Sollavo.Core, which is not served by any registry:
// only the members this repository calls are declared here.
namespace Sollavo.Core.Metadata
{
    /// <summary>
    /// An item that can carry metadata, such as a data slot segment marked as a cardinality
    /// junction.
    /// </summary>
    public interface IHasMetadata
    {
        bool HasMetadata { get; }

        object Metadata { get; set; }
    }
}
