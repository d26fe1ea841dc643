/*
 * Holds one process-wide hashtable, shared through a static field.
 */
using System.Collections;
internal class SharedTable {
	internal static Hashtable Entries;
}
