/*
 * Adds file-based values and global variables to an inspection plan item's attribute templates,
 * leaving any entry already present untouched. FileProperties lists the four file-based template
 * names. Both methods throw ArgumentNullException for null arguments.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
	#region

	#endregion

	public static class AttributeTemplateHelper
	{
		#region  Constants

		private const string FileLastWriteTime = "FileLastWriteTime";
		private const string FileCreationTime = "FileCreationTime";
		private const string FilePath = "FilePath";
		private const string SourceFolder = "SourceFolder";

		#endregion

		#region Methods

		public static IEnumerable<string> FileProperties
		{
			get
			{
				return new[]
				{
					FilePath,
					FileCreationTime,
					FileLastWriteTime,
					SourceFolder,
				};
			}
		}

		public static void AddFileProperties(InspectionPlanTreeItem targetItem, IInputSource source)
		{
			if (targetItem == null)
			{
				throw new ArgumentNullException(nameof(targetItem));
			}

			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			// All four source values are read before any check, so every source getter runs even
			// when all the templates already exist.
			var sourceFullName = source.GetSourceFullName();
			var sourceDirectory = source.GetSourceDirectory();
			var creationTime = source.GetSourceCreationTime();
			var lastWriteTime = source.GetSourceLastWriteTime();

			// Each insertion is guarded by Contains, so a template already on the item always
			// wins. Path and folder go in through Replace, while the two times go in through Add.
			if (!targetItem.AttributeTemplates.Contains(FilePath))
			{
				targetItem.AttributeTemplates.Replace(FilePath, new BasicPositionalString(sourceFullName));
			}

			if (!targetItem.AttributeTemplates.Contains(SourceFolder))
			{
				targetItem.AttributeTemplates.Replace(SourceFolder, new BasicPositionalString(sourceDirectory));
			}

			if (!targetItem.AttributeTemplates.Contains(FileCreationTime))
			{
				// The "o" format writes the time in round-trip ISO 8601 form, including fractional
				// seconds.
				targetItem.AttributeTemplates.Add(FileCreationTime, new BasicPositionalString(creationTime.ToString("o")));
			}

			if (!targetItem.AttributeTemplates.Contains(FileLastWriteTime))
			{
				targetItem.AttributeTemplates.Add(FileLastWriteTime, new BasicPositionalString(lastWriteTime.ToString("o")));
			}
		}

		public static void AddGlobalVariables(InspectionPlanTreeItem targetItem, IReadOnlyDictionary<string, string> globalVariables)
		{
			if (targetItem == null)
			{
				throw new ArgumentNullException(nameof(targetItem));
			}

			if (globalVariables == null)
			{
				throw new ArgumentNullException(nameof(globalVariables));
			}

			// Only missing keys are added. When AddFileProperties runs first, its entries take
			// precedence over global variables with the same names, and the reverse holds for the
			// other call order.
			foreach (var globalVariable in globalVariables)
			{
				if (!targetItem.AttributeTemplates.Contains(globalVariable.Key))
				{
					targetItem.AttributeTemplates.Add(globalVariable.Key, new BasicPositionalString(globalVariable.Value));
				}
			}
		}

		#endregion
	}
}
