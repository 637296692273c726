using System;

namespace Sollavo.Etl
{
    /// <summary>
    /// Raised when data cannot be mapped or a slot cannot be read.
    /// </summary>
    public class EtlException : Exception
    {
        public EtlException(string message) : base(message)
        {
        }
    }
}
