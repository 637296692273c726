using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Sollavo.Etl.Example
{
    /// <summary>
    /// dotnet run --project example -- TARGET INPUT [SCHEMA.xsd]: maps INPUT for the session target
    /// TARGET through the plug-ins and prints the return as XML.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length > 3)
            {
                Console.Error.WriteLine("usage: TARGET INPUT [SCHEMA.xsd]");
                return 2;
            }
            try
            {
                Console.WriteLine(EtlHost.Run(args[0], File.ReadAllText(args[1]), args.Length == 3 ? args[2] : null));
                return 0;
            }
            catch (Exception e) when (e is EtlException || e is IOException || e is XmlException || e is XmlSchemaException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
