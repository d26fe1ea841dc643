/*
 * Checks Main's two XML helpers. LoadXml strips prefixes and namespace declarations but keeps
 * attributes. AddNSToXml puts the root into the given default namespace, drops other declarations
 * and prefixed attributes, and indents by two spaces.
 */
using Xunit;

namespace CAWSClient.Tests
{
    public class XmlTests
    {
        [Fact]
        public void LoadXmlDropsPrefixesAndNamespaces()
        {
            string xml = new Main().LoadXml("<a:order xmlns:a=\"urn:a\" xmlns=\"urn:d\" a:id=\"7\"><a:item>x</a:item><note>y</note></a:order>");
            Assert.Equal("<order id=\"7\"><item>x</item><note>y</note></order>", xml);
        }

        [Fact]
        public void AddNSToXmlPutsTheRootIntoTheNamespace()
        {
            string xml = new Main().AddNSToXml("<order xmlns:x=\"urn:x\" x:id=\"7\"><item>x</item></order>", "urn:n");
            Assert.Equal("<order xmlns=\"urn:n\">\n  <item>x</item>\n</order>", xml, ignoreLineEndingDifferences: true);
        }
    }
}
