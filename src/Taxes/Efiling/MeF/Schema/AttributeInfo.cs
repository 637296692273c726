/*
 * An attribute's schema info, with fixed and default values copied by SchemaInfo.Load.
 */
namespace Sollavo.Etl.Taxes.Efiling.MeF.Schema
{
    public class AttributeInfo : SchemaInfoBase
    {
        public string FixedValue { get; set; }

        public string DefaultValue { get; set; }
    }
}
