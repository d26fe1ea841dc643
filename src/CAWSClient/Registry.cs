/*
 * Reads string settings from two registry keys, one under the current user and one under the local
 * machine, and returns null when the key or the value is missing. The directory helpers build on
 * these readers: the install directory comes from the machine key's INSTALL_DIR value, and the
 * profile directory joins the user key's TEMP_DIR and SERVER_DIR values.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;

namespace CAWSClient
{
	public class Registry
	{
		public Registry()
		{
		}

        public static string GetConfigField(string a_field)
        {
            Microsoft.Win32.RegistryKey l_key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\VB and VBA Program Settings\ClientApplication.xla\Configuration", false);

            string value = null;
            if (l_key != null)
            {
                // A missing value gives null rather than an empty string, so callers can tell an
                // absent setting from a blank one.
                if (l_key.GetValue(a_field) != null)
                {
                    value = l_key.GetValue(a_field).ToString();
                }
                l_key.Close();
            }

            return value;
        }

        public static string GetLocalMachineConfigField(string a_field)
        {
            Microsoft.Win32.RegistryKey l_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\ExampleSoft\CysaNixClientApplication", false);

            string value = null;
            if (l_key != null) 
            {
                if (l_key.GetValue(a_field) != null) { value = l_key.GetValue(a_field).ToString(); }
                l_key.Close();
            }

            return value;
        }

        public static string GetInstallDirectory()
        {
            string l_install_dir = GetLocalMachineConfigField("INSTALL_DIR");
            if (l_install_dir == null) { throw new Exception("Cannot find installation directory for e-Trace Client Application."); }
            // Only one trailing backslash is dropped, so "C:\App\" becomes "C:\App"; callers add
            // their own separator.
            if (l_install_dir.EndsWith(@"\")) { l_install_dir = l_install_dir.Substring(0, l_install_dir.Length - 1); }

            return l_install_dir;
        }

        public static string GetProfileDirectory()
        {
            string l_temp_dir = GetConfigField("TEMP_DIR");            
            // Trimming here stops a doubled separator: TEMP_DIR "C:\T\" with SERVER_DIR "S" gives
            // "C:\T\S".
            if (l_temp_dir.EndsWith(@"\")) { l_temp_dir = l_temp_dir.Substring(0, l_temp_dir.Length - 1); }
            return l_temp_dir + @"\" + GetConfigField("SERVER_DIR");
        }

	}
}
