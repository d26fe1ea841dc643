/*
 * Checks XML against XML schemas, and offers helpers that rewrite an element's namespace
 * attributes. Each validator wraps its input in a schema-validating reader and collects validation
 * messages in one shared buffer. Callers add schemas, then call Validate, then read GetErrors. The
 * two static helpers remove an element's namespaced attributes and prepend new namespace or
 * schema-location declarations.
 */
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Text;
using System.Collections;

namespace CAWSClient
{
	class XSDValidator
	{
		private XmlValidatingReader xmlVal;
		private StringBuilder sb_Error = new StringBuilder();
		
		public XSDValidator(string xmlText)
		{
			StringReader SR = new StringReader(xmlText);
			xmlVal = new XmlValidatingReader(new XmlTextReader(SR));
			xmlVal.ValidationType = ValidationType.Schema;
			xmlVal.ValidationEventHandler +=new ValidationEventHandler(reader_ValidationEventHandler);
		}

		public XSDValidator(System.Xml.XmlTextReader xmlTR)
		{
			xmlVal = new XmlValidatingReader(xmlTR);
			xmlVal.ValidationType = ValidationType.Schema;
			xmlVal.ValidationEventHandler +=new ValidationEventHandler(reader_ValidationEventHandler);
			
		}

		public void AddSchema(string ns, string url)
		{
			// Add schemas before calling Validate, because the reader checks against the set it
			// holds while it reads.
			xmlVal.Schemas.Add(ns, url);

		}

		public bool Validate()
		{
			// Reading to the end is what runs validation. Problems arrive only through the
			// handler, so an empty buffer means the input passed.
			while (xmlVal.Read()) {}

			if(sb_Error.Length == 0) { return true; }
			return false;
		}

		public string GetErrors()
		{
			return sb_Error.ToString();
		}

		private void reader_ValidationEventHandler (object sender, ValidationEventArgs e)
		{
			sb_Error.Append(string.Format("{0}  \n", e.Message));
		}

		public static void SetDefaultNamespace(ref XmlElement a_node, string a_ns_uri)
		{
			ArrayList atrToDel = new ArrayList();
			foreach (XmlAttribute attr in a_node.Attributes)
			{
				// Names are gathered first because removing attributes during the foreach would
				// change the collection being enumerated.
				if (attr.NamespaceURI != "") { atrToDel.Add(attr.Name); }
			}
			foreach (string a in atrToDel) { a_node.RemoveAttribute(a); }

			XmlAttribute xa = a_node.OwnerDocument.CreateAttribute("xmlns");
			xa.Value = a_ns_uri;
			a_node.Attributes.Prepend(xa);
		}

		public static void SetNoNamespaceSchemaLocation(ref XmlElement a_node, string a_dir, string a_xsd)
		{
			ArrayList atrToDel = new ArrayList();
			foreach (XmlAttribute attr in a_node.Attributes)
			{
				if (attr.NamespaceURI != "") { atrToDel.Add(attr.Name); }
			}
			foreach (string a in atrToDel) { a_node.RemoveAttribute(a); }

			XmlAttribute xa_xsd = a_node.OwnerDocument.CreateAttribute("xmlns", "xsi", "http://www.w3.org/2000/xmlns/");
			xa_xsd.Value = "http://www.w3.org/2001/XMLSchema-instance";

			XmlAttribute xa = a_node.OwnerDocument.CreateAttribute(@"xsi", "noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
			// a_dir and a_xsd are joined with no separator, so a_dir must end with one.
			xa.Value = a_dir + a_xsd;

			// After the three prepends, the element begins with xmlns="", then xmlns:xsi, then
			// xsi:noNamespaceSchemaLocation.
			a_node.Attributes.Prepend(xa);
			a_node.Attributes.Prepend(xa_xsd);

			XmlAttribute xa_ns = a_node.OwnerDocument.CreateAttribute("xmlns");
			xa_ns.Value = "";
			a_node.Attributes.Prepend(xa_ns);
		}
	}
}
