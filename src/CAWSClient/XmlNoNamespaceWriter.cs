/*
 * Writes XML with every namespace removed: element and attribute names reach XmlTextWriter with
 * their prefix and namespace set to null, so only local names appear. A namespace declaration
 * attribute is dropped together with its value. The attribute methods share one flag that
 * WriteStartAttribute sets, WriteString checks and WriteEndAttribute clears.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace CAWSClient
{
    /// <summary>
    /// Writes elements and attributes by their local names only and leaves out every namespace
    /// declaration, so the document comes out with no namespaces.
    /// </summary>
    public class XmlNoNamespaceWriter : XmlTextWriter
    {
        /// <summary>
        /// True only between the start and the end of an attribute that is being dropped.
        /// </summary>
        private bool m_skip_attribute = false;

        public XmlNoNamespaceWriter(Stream a_stream, Encoding a_encoding) : base(a_stream, a_encoding)
        {
        }

        public override void WriteStartElement(string a_prefix, string a_local_name, string a_ns)
        {
            base.WriteStartElement(null, a_local_name, null);
        }

        public override void WriteStartAttribute(string a_prefix, string a_local_name, string a_ns)
        {
            // Matches a prefixed declaration such as xmlns:wsu as well as a default xmlns with a
            // null or empty prefix.
            this.m_skip_attribute = a_prefix == "xmlns" || (string.IsNullOrEmpty(a_prefix) && a_local_name == "xmlns");
            if( !this.m_skip_attribute ) {
                base.WriteStartAttribute(null, a_local_name, null);
            }
        }

        public override void WriteEndAttribute()
        {
            if( !this.m_skip_attribute ) {
                base.WriteEndAttribute();
            }
            // Cleared at every end, so the next attribute is written unless it is itself a
            // declaration.
            this.m_skip_attribute = false;
        }

        public override void WriteString(string a_text)
        {
            if( !this.m_skip_attribute ) {
                base.WriteString(a_text);
            }
        }
    }
}
