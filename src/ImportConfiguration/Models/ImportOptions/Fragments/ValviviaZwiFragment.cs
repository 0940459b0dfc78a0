/*
 * Holds a string-to-string map of custom extension entries that keeps insertion order and starts
 * empty.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

public class ValviviaZwiFragment
{
	public ValviviaZwiFragment()
	{
		CustomExtensionMapping = new InsertionOrderedDictionary<string, string>();
	}

	public InsertionOrderedDictionary<string, string> CustomExtensionMapping { get; set; }
}
