/*
 * Loads a localized string table and looks up texts in it by code. The constructor takes the
 * language from the user's LANG setting, with EN as the default, and reads an index file in the
 * profile directory. It finds the relative path for that language and loads the table from it.
 * Each failure is reported through AddError and leaves the table empty.
 */
using System;
using System.Xml;
using System.Security.Cryptography;

namespace CAWSClient
{
    public class StringProvider
    {
        private Main m_main;
        // Empty until the string table loads, so lookups give placeholders if it never does.
        private XmlDocument m_sp = new XmlDocument();

        public StringProvider(Main a_main)
        {
            m_main = a_main;

            string l_lang = Registry.GetConfigField("LANG");
            if (l_lang == null) { l_lang = "EN"; }

            XmlDocument l_sp_index = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            l_sp_index.XmlResolver = null;
            string l_prof_dir = Registry.GetProfileDirectory();            
            string l_file = l_prof_dir + @"\uni_string.xml";
            try
            {
                l_sp_index.Load(l_file);
            }
            catch (Exception exc)
            {
                m_main.AddError("Error while opening " + l_file + ":\n" + exc.Message);
                return;
            }

            XmlNode l_lang_file = l_sp_index.SelectSingleNode(@"/LANGUAGES/LANG[@code='" + l_lang + @"']/@rurl");
            if (l_lang_file == null) { m_main.AddError("Cannot find language definition for language " + l_lang + " in " + l_file); return; }

            string l_lang_path = l_lang_file.Value;

            m_sp = new XmlDocument();
            m_sp.XmlResolver = null;
            try
            {
                // No separator is inserted between the profile directory and the rurl value, so
                // the path join depends on how rurl begins.
                m_sp.Load(l_prof_dir + l_lang_path);
            }
            catch (Exception exc)
            {
                m_main.AddError("Error while opening " + l_lang_path + ":\n" + exc.Message);
            }
        }

        public string GetString(string a_code)
        {
            XmlNode l_string = m_sp.SelectSingleNode(@"/STRINGTABLE/TEXT[@code='" + a_code + @"']");
            // A missing code gives a visible placeholder instead of an error, so code ABC yields
            // "? ABC ?".
            if (l_string == null) { return "? " + a_code + " ?"; }

            return l_string.InnerText.Trim();
        }
    }
}
