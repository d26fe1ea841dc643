/*
 * Writes a message of the given type to the Windows event log under a fixed source name.
 */
using System.Diagnostics;

namespace CAWSClient
{
    public class Log
    {
        public static void WriteToEventLog(string a_mess, EventLogEntryType a_log_type) {
            using(EventLog eventlog = new EventLog()) {
                eventlog.Source = "CAWSClient.dll";
                eventlog.WriteEntry(a_mess, a_log_type);
            }
        }
    }
}
