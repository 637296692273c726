namespace Sollavo.Etl.Taxes.Efiling.MeF.Schema
{
    /// <summary>
    /// A namespace declared on the return's root element, as the default one or with Prefix.
    /// </summary>
    public class NamespaceInfo
    {
        public NamespaceInfo(string namespaceUri, bool isDefault)
        {
            Namespace = namespaceUri;
            IsDefault = isDefault;
        }

        public string Namespace { get; private set; }

        public bool IsDefault { get; private set; }

        public string Prefix { get; set; }
    }
}
