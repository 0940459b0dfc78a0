using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Tests.Options;
using static Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments.ExternalToolsFragment;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	/// <summary>
	/// The post-processing rules from the start: `ImportHost --settings &lt;folder&gt; import /Demo bracket.txt` with a
	/// Txt.ImportOptions file in the user settings folder that switches them on. The host runs in a process of its own,
	/// because the settings folders are fixed once per process.
	/// </summary>
	public class StartTests
	{
		/// <summary>The Txt options with a rule of each kind switched on, and one wrong mapping.</summary>
		private static ImportOptionsBase Options()
		{
			// The cast gives access to the Txt parser and merge options and throws if the helper
			// returns another options type.
			var options = (ImportOptions<TxtParserOptions>)TxtOptions( "post-processing" );
			var parser = options.ParserOptions;
			// Replaces the whole tool list, so only this script runs; the FlexTxt conversion info
			// message asserted below comes from it.
			parser.ExternalToolsFragment.ExternalToolConfigurations = new List<ExternalToolConfiguration> {
				new ExternalToolConfiguration { IsToolUsed = true, ToolPath = Data( "PostProcessing", "convert.sh" ), ToolArguments = "I $SourcePath $TargetPath" }
			};
			// Single throws unless exactly one mapping has key 8; the added entry turns a value
			// matching Mill* into Smith, checked below as [8]=Smith.
			parser.MappingFragment.Mappings.Single( m => m.AttributeKey == 8 ).Value.TranslationTable.Add( new ReplacementTableEntry( "Mill*", "Smith" ) );
			// The expression result is what the measurement line must show as [3]=Lat.
			parser.MappingFragment.Mappings.Add( new MappingEntry( "Measurement", 3, new MappingValue( "${ String.Left( TOOL, 3 ) }" ) ) );
			// The wrong mapping: the call is never closed, so the import reports a 'Cannot parse
			// mapping entry' warning and carries on.
			parser.MappingFragment.Mappings.Add( new MappingEntry( "Measurement", 9, new MappingValue( "${ String.Left( TOOL, }" ) ) );
			// Together these rules make every path /Demo/Holder/Unknown: a TYPE value matching
			// Conv* becomes Holder, and BLDLEVEL uses Unknown when it gives no value.
			parser.PathRuleFragment.Rules = new List<PathRule> {
				new PathRule( "${TYPE}", new[] { new ReplacementTableEntry( "Conv*", "Holder" ) } ),
				new PathRule( "${BLDLEVEL}" ) { DefaultValue = "Unknown" }
			};
			// An empty PARTNUM only gives a warning, so the import still writes its entities.
			parser.MandatoryFieldFragment.MandatoryFields.Add( new MandatoryFieldEntry { FieldExpression = "${PARTNUM}", FieldProperty = FieldProperty.IsEmpty, ImportMessageType = ImportMessageType.Warning, IsActiv = true } );
			// Appears on the written part as [1001]=Fallback.
			options.MergeOptions.AttributeFallbackValues.Add( new AttributeFallbackValue( 1001, "Fallback" ) );
			return options;
		}

		/// <summary>
		/// Starts ImportHost.exe from the test output folder under mono, with each argument wrapped
		/// in double quotes, and returns the non-empty lines of standard output; standard error is
		/// not captured.
		/// </summary>
		private static List<string> RunHost( params string[] args )
		{
			var start = new ProcessStartInfo( "mono", "\"" + Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "ImportHost.exe" ) + "\" " + string.Join( " ", args.Select( a => "\"" + a + "\"" ) ) ) {
				UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true
			};
			// MONO_IOMAP=all lets Mono ignore case and backslash differences in file paths.
			start.EnvironmentVariables[ "MONO_IOMAP" ] = "all";
			using( var process = Process.Start( start ) )
			{
				// Reading to the end before WaitForExit keeps the host from blocking on a full
				// output pipe; in the other order both sides can wait forever.
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				// Only '\n' splits lines, and RemoveEmptyEntries drops blank ones.
				return output.Split( new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries ).ToList();
			}
		}

		[IomapFact]
		public void OptionsFileSwitchesTheRulesOnInAnImport()
		{
			// A GUID-named folder keeps parallel or repeated runs apart.
			var settings = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
			SaveFile( Path.Combine( settings, "User", "ImportOptions", "Txt.ImportOptions" ), Tree( Options() ) );

			// The assertions below find the written entities and log messages in these output
			// lines.
			var lines = RunHost( "--settings", settings, "--server", "memory://start", "import", "/Demo", Data( "PostProcessing", "bracket.txt" ) );
			// Removed before the assertions, so a failing assertion leaves no folder behind.
			Directory.Delete( settings, true );

			Assert.Contains( "part /Demo/Holder [1001]=Fallback", lines );
			Assert.Contains( "characteristic /Demo/Holder/Unknown/P1 [2342]=Converted", lines );
			// A measurement line carries several attributes, so both pieces are looked for in the
			// same line under the rule-made path.
			Assert.Contains( lines, l => l.StartsWith( "measurement /Demo/Holder/Unknown" ) && l.Contains( "[3]=Lat" ) && l.Contains( "[8]=Smith" ) );
			Assert.Contains( lines, l => l.Contains( "Info" ) && l.EndsWith( "The input source was converted to FlexTxt format." ) );
			Assert.Contains( lines, l => l.Contains( "Warning" ) && l.EndsWith( "The value for the mandatory field expression '${PARTNUM}' is empty or does not exists." ) );
			Assert.Contains( lines, l => l.Contains( "Warning" ) && l.Contains( "Cannot parse mapping entry '${ String.Left( TOOL, }'" ) );
		}
	}
}
