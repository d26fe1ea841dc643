// Stand-in for Microsoft WSE 2.0 (Microsoft.Web.Services2.Security.Xml): exclusive XML
// canonicalization, as System.Security.Cryptography.Xml does it.
namespace Microsoft.Web.Services2.Security.Xml
{
    public class XmlDsigExcC14NTransform : System.Security.Cryptography.Xml.XmlDsigExcC14NTransform
    {
    }
}
