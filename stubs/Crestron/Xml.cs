// Stand-in for the Crestron SDK's XML and IO wrappers (CrestronXmlLinq, CrestronXml, CrestronIO): the .NET
// types themselves (System.Xml.Linq comes in as a global using of the projects that compile our code), plus
// what the code calls that .NET lacks.
using System.Xml.Linq;

namespace Crestron.SimplSharp.CrestronXmlLinq
{
    public static class XNameExtensions
    {
        /// <summary>True when the element's local name holds the text.</summary>
        public static bool Contains(this XName name, string value) { return name.LocalName.Contains(value); }
    }
}

namespace Crestron.SimplSharp.CrestronXml
{
    public class XmlTextReader : System.Xml.XmlTextReader
    {
        public XmlTextReader(System.IO.TextReader reader) : base(reader) { }
    }
}

namespace Crestron.SimplSharp.CrestronIO
{
    public class StringReader : System.IO.StringReader
    {
        public StringReader(string text) : base(text) { }
    }
}
