namespace Sollavo.Etl.Taxes.Efiling.MeF.Schema
{
    /// <summary>
    /// What the schema says of one item: its names, namespace and where it was declared.
    /// FullName has the form "namespace:name".
    /// </summary>
    public class SchemaInfoBase
    {
        public SchemaInfoBase()
        {
            SourceUri = string.Empty;
        }

        public string Name { get; set; }

        public string FullName { get; set; }

        public string Namespace { get; set; }

        public bool IsQualified { get; set; }

        /// <summary>
        /// The schema the item belongs to.
        /// </summary>
        public SchemaInfo Root { get; set; }

        /// <summary>
        /// The location of the schema file that declares the item; empty when unknown.
        /// </summary>
        public string SourceUri { get; set; }

        public int LineNumber { get; set; }

        public int LinePosition { get; set; }
    }
}
