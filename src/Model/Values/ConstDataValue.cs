namespace Sollavo.Etl.Model.Values
{
    /// <summary>
    /// A fixed value given to a node that no source element fills.
    /// </summary>
    public class ConstDataValue
    {
        private ConstDataValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public static ConstDataValue Create(object value, bool isConstant)
        {
            return new ConstDataValue(value);
        }
    }
}
