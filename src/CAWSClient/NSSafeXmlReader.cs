/*
 * Normalizes XML text for Main.LoadXml. The text is parsed without resolving external resources,
 * written back through XmlNoNamespaceWriter into a UTF-16 stream, and returned as a string without
 * the byte order mark or surrounding whitespace. Parse errors are not caught.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Xml.Schema;
using System.Collections;
using System.Runtime.InteropServices;

namespace CAWSClient
{
    [ProgId("CAWSClient.NSSafeXmlReader")] 
    public class NSSafeXmlReader
    {
        private Main _main;
        private Hashtable _xml_ns;
        public NSSafeXmlReader(Main a_main) {
            this._main = a_main;
        }
       

        public string LoadXml(string a_xml) {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(a_xml);
            MemoryStream strm_out = new MemoryStream();
            XmlNoNamespaceWriter writer = new XmlNoNamespaceWriter(strm_out, Encoding.Unicode);
            doc.WriteTo(writer);
            writer.Flush();
            strm_out.Seek(0, SeekOrigin.Begin);
            // read the stream into a byte array
            byte[] byte_arr = new byte[strm_out.Length];
            // After Flush, Length covers everything written, so one Read fills the array.
            strm_out.Read(byte_arr, 0, (int)strm_out.Length);
            writer.Close();
            // convert to string
            string result_xml = Encoding.Unicode.GetString(byte_arr).TrimStart('\uFEFF').Trim();
            return result_xml;
            
        }


    }

}
