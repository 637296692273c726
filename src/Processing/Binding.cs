namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Maps the elements at a source path onto a destination path; both paths are without
    /// numbers.
    /// </summary>
    public class Binding
    {
        /// <summary>
        /// The last two arguments are reserved; every caller passes null.
        /// </summary>
        public Binding(DataSlot source, DataSlot destination, object sourceInfo, object destinationInfo)
        {
            Source = source;
            Destination = destination;
        }

        public DataSlot Source { get; private set; }

        public DataSlot Destination { get; private set; }
    }
}
