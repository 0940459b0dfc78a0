/*
 * Builds two WinForms dialogs from hand-made logs and entities, shows them, and reads their
 * private controls by reflection to check the list rows, icons, colors and texts they display.
 * Both tests use DisplayFact, which skips them on Unix when no display is set. Each dialog is
 * shown before it is read, and the message dialog also has its selection changed and its pending
 * events pumped before it is read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DataService.Rest;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Forms;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Dialogs
{
	/// <summary>A WinForms test: it needs a display (under Mono, .ci/run gives it one with xvfb-run), else it is skipped.</summary>
	public sealed class DisplayFactAttribute : FactAttribute
	{
		/// <summary>
		/// The test is skipped only on Unix when DISPLAY is unset or empty. On other platforms this
		/// check never sets Skip.
		/// </summary>
		public DisplayFactAttribute()
		{
			if( Environment.OSVersion.Platform == PlatformID.Unix && string.IsNullOrEmpty( Environment.GetEnvironmentVariable( "DISPLAY" ) ) )
				Skip = "needs a display (xvfb-run)";
		}
	}

	public class DialogTests
	{
		/// <summary>
		/// GetField returns null if the private field is renamed or removed, and GetValue then
		/// throws a NullReferenceException rather than failing an assertion.
		/// </summary>
		private static T Field<T>( object form, string name ) => (T)form.GetType().GetField( name, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( form );

		[DisplayFact]
		public void ImportMessageDialogListsEachLogWithItsStateAndShowsTheSelectedOnesMessages()
		{
			var configuration = new ImportLog( ImportLogType.Configuration, "Configuration" );
			var parser = new ImportLog( ImportLogType.DataStreaming, "Parser" );
			parser.AppendLogItem( LogState.Warning, "Line 3: value skipped" );

			using( var dialog = new ImportMessageDialog() )
			{
				dialog.Initialize( new List<ImportLog> { configuration, parser }, "a.txt" );
				dialog.Show();
				var list = Field<ListView>( dialog, "_MessageListView" );
				list.SelectedIndices.Clear();
				list.SelectedIndices.Add( 1 );
				// Pumping the message queue lets the selection change reach the dialog, so the
				// details box shows the selected log's messages before it is read.
				Application.DoEvents();

				Assert.Equal( new[] { "Configuration", "Parser" }, list.Items.Cast<ListViewItem>().Select( item => item.SubItems[ 2 ].Text ) );
				// The two logs differ only by the warning appended to the parser log, and the
				// expected image indexes 0 and 1 follow that difference.
				Assert.Equal( new[] { 0, 1 }, list.Items.Cast<ListViewItem>().Select( item => item.ImageIndex ) );
				Assert.Equal( "Line 3: value skipped", Field<TextBox>( dialog, "_DetailsTextBox" ).Text );
			}
		}

		[DisplayFact]
		public void ItemDetailDialogListsTheEntityAttributesThenTheImportOnlyOnesGreyed()
		{
			var configuration = DefaultConfiguration.Create();
			var path = new PathInformation( new PathElement( InspectionPlanEntity.Part, "Demo" ), PathElement.Char( "C1" ) );
			var entity = new SimpleInspectionPlanEntity( path, Guid.NewGuid(), new[] { new AttributeValue( 2101, 10.0 ) } );
			// The stored entity has only key 2101, while the imported characteristic adds key
			// 2110, which exists only in the import.
			var imported = new InspectionPlanCharacteristic { Path = path, Attributes = new[] { new Attribute( 2101, "11" ), new Attribute( 2110, "-0.1" ) } };

			using( var dialog = new InspectionPlanItemDetailDialog() )
			{
				dialog.Initialize( configuration, entity, configuration, imported );
				dialog.Show();
				var items = Field<ListView>( dialog, "_ListView" ).Items.Cast<ListViewItem>().ToList();

				Assert.Equal( new[] { "2101", "2110" }, items.Select( item => item.Text ) );
				// The second row is the key 2110 that only the import has, so it must use the gray
				// text color.
				Assert.Equal( SystemColors.GrayText, items[ 1 ].ForeColor );
				Assert.StartsWith( "Details: ", dialog.Text );
			}
		}
	}
}
