/*
 * Drives one call through the client from the command line. It first writes configuration values
 * under the current user's and the machine's registry keys. It then builds a Main through Factory
 * and calls Init, AddParam for each extra argument and one of the two Run methods, in that order.
 * In either mode it then polls IsCompleted, prints Errors or Result, and returns 1 or 0 to match.
 */
using System;
using System.IO;
using System.Threading;
using CAWSClient;

namespace Example
{
    /// <summary>
    /// Does the Excel add-in's part: saves its settings, creates Main through Factory, picks the
    /// certificates in the dialog, adds the parameters, runs the function and prints the answer.
    /// </summary>
    public class Program
    {
        public static int Main(string[] a_args)
        {
            // Arguments from the sixth onward are optional parameters; with fewer than the five
            // fixed ones it prints the usage and exits with 2.
            if (a_args.Length < 5)
            {
                Console.Error.WriteLine("usage: Example PORT USER PASSWORD SYNC|ASYNC FID [name=value:TYPE ...]");
                return 2;
            }
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            Microsoft.Win32.RegistryKey config = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\VB and VBA Program Settings\ClientApplication.xla\Configuration");
            config.SetValue("TEMP_DIR", Path.Combine(dir, "Profile"));
            config.SetValue("SERVER_DIR", "localhost");
            config.SetValue("LANG", "EN");
            config.Close();
            // A key under LocalMachine can only be created with write access to that hive; without
            // it CreateSubKey throws and the program ends here.
            Microsoft.Win32.RegistryKey install = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\ExampleSoft\CysaNixClientApplication");
            install.SetValue("INSTALL_DIR", dir);
            install.Close();

            Main main = new Factory().CreateMainObject();
            main.Init("localhost:" + a_args[0], a_args[1], a_args[2], 0);
            for (int i = 5; i < a_args.Length; i++)
            {
                // The first '=' ends the name and the last ':' starts the type, so the value may
                // itself hold colons: "x=a:b:S" gives equals 1 and colon 5, hence name "x", value
                // "a:b" (3 characters from index 2) and type "S". An argument without '=', or one
                // whose last ':' lies before the '=', makes Substring throw.
                int equals = a_args[i].IndexOf('=');
                int colon = a_args[i].LastIndexOf(':');
                main.AddParam(a_args[i].Substring(0, equals), a_args[i].Substring(equals + 1, colon - equals - 1), a_args[i].Substring(colon + 1));
            }
            // Only ASYNC, in any letter case, picks the asynchronous call; any other word runs
            // synchronously.
            if (a_args[3].ToUpper() == "ASYNC")
            {
                main.RunAsynchrous(a_args[4]);
            }
            else
            {
                main.RunSynchrous(a_args[4]);
            }
            // The loop also runs after RunSynchrous, checking every 500 ms with no time limit.
            while (!main.IsCompleted())
            {
                Thread.Sleep(500);
            }
            Console.WriteLine(main.HasErrors() ? main.Errors : main.Result);
            return main.HasErrors() ? 1 : 0;
        }
    }
}
