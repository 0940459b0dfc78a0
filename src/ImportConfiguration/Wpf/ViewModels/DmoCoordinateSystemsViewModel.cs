/*
 * Lets the user edit a DmoFragment's default coordinate system, its allowed coordinate systems and
 * its rename mapping as free text. On construction and on cancel, the model is turned into
 * strings: a localized header text followed by one line per allowed value or per "key: value"
 * pair. Saving parses those strings back into the model, skipping blank lines and lines that start
 * with "#". It then sends a close message with a true result through the messenger; cancelling
 * reloads from the model and closes with false.
 */
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.IO;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
	internal class DmoCoordinateSystemsViewModel : ViewModelBase<DmoFragment>
	{
		#region Fields
		private bool _IsDefaultCoordinateSystemUsed;
		private string _DefaultCoordinateSystemName;
		private string _CoordinateSystemsAllowedSet;
		private string _CoordinateSystemsRenameDictionary;
		#endregion

		#region Properties
		public ICommand SaveChangesCommand
		{
			get { return new RelayCommand(ExecuteSaveChanges); }
		}

		public ICommand CancelCommand
		{
			get { return new RelayCommand(ExecuteCancel); }
		}

		public IMessenger Messenger
		{
			get { return MessengerInstance; }
		}


		public bool IsDefaultCoordinateSystemUsed
		{
			get { return _IsDefaultCoordinateSystemUsed; }
			set { Set(ref _IsDefaultCoordinateSystemUsed, value); }
		}

		public string DefaultCoordinateSystemName
		{
			get { return _DefaultCoordinateSystemName; }
			set { Set(ref _DefaultCoordinateSystemName, value); }
		}

		public string CoordinateSystemsAllowedSet
		{
			get { return _CoordinateSystemsAllowedSet; }
			set { Set(ref _CoordinateSystemsAllowedSet, value); }
		}

		public string CoordinateSystemsRenameDictionary
		{
			get { return _CoordinateSystemsRenameDictionary; }
			set { Set(ref _CoordinateSystemsRenameDictionary, value); }
		}
		#endregion

		#region Constructors
		public DmoCoordinateSystemsViewModel(DmoFragment model, IMessenger messenger = null) : base(model, messenger)
		{
			LoadFromModel();
		}

		private void LoadFromModel()
		{
			// A null or empty name means no default is used, and the text box then holds an empty
			// string rather than null.
			if (Model.DefaultCoordinateSystemName.IsNullOrEmpty())
			{
				IsDefaultCoordinateSystemUsed = false;
				DefaultCoordinateSystemName = "";
			}
            else
			{
				IsDefaultCoordinateSystemUsed = true;
				DefaultCoordinateSystemName = Model.DefaultCoordinateSystemName;
			}

			CoordinateSystemsAllowedSet = ResourceHelper.Get<DmoCoordinateSystemsViewModel>("AllowedSetComment");
			if (Model.CoordinateSystemsAllowedSet != null)
			{
				foreach (var value in Model.CoordinateSystemsAllowedSet)
				{
					// Values are appended in the set's enumeration order, each on its own line
					// after the header text.
					CoordinateSystemsAllowedSet += Environment.NewLine + value;
				}
			}

			CoordinateSystemsRenameDictionary = ResourceHelper.Get<DmoCoordinateSystemsViewModel>("RenameDictionaryComment");
			if (Model.CoordinateSystemsMapping != null)
			{
				foreach (var dmoCoordinateSystemsRenameDictionaryEntry in Model.CoordinateSystemsMapping)
				{
					CoordinateSystemsRenameDictionary += Environment.NewLine + dmoCoordinateSystemsRenameDictionaryEntry.Key + ": " + dmoCoordinateSystemsRenameDictionaryEntry.Value;
				}
			}
		}

		#endregion

		#region Event handlers
		private void ExecuteSaveChanges()
		{
			// When the option is off the model gets null rather than an empty string, which
			// matches the null-or-empty test in LoadFromModel.
			Model.DefaultCoordinateSystemName = _IsDefaultCoordinateSystemUsed ? _DefaultCoordinateSystemName.Trim() : null;

			// If the text is empty, the model's allowed set stays as it was. Otherwise the set is
			// cleared, or created if missing, and refilled from the lines.
			if (!CoordinateSystemsAllowedSet.IsNullOrEmpty())
			{
				if (Model.CoordinateSystemsAllowedSet != null)
				{
					Model.CoordinateSystemsAllowedSet.Clear();
				}
				else
				{
					Model.CoordinateSystemsAllowedSet = new InsertionOrderedSet<string>();
				}
				using (var stringReader = new StringReader(CoordinateSystemsAllowedSet))
				{
					string lineContent;
					while ((lineContent = stringReader.ReadLine()) != null)
					{
						var trimmedLine = lineContent.Trim();
						if (!trimmedLine.StartsWith("#") && !trimmedLine.IsEmpty())
						{
							Model.CoordinateSystemsAllowedSet.Add(trimmedLine);
						}
					}
				}
			}

			if (!CoordinateSystemsRenameDictionary.IsNullOrEmpty())
			{
				if (Model.CoordinateSystemsMapping != null)
				{
					Model.CoordinateSystemsMapping.Clear();
				}
				else
				{
					Model.CoordinateSystemsMapping = new InsertionOrderedDictionary<string, string>();
				}
				using (var stringReader = new StringReader(CoordinateSystemsRenameDictionary))
				{
					string lineContent;
					while ((lineContent = stringReader.ReadLine()) != null)
					{
						var trimmedLine = lineContent.Trim();
						if (!trimmedLine.StartsWith("#") && !trimmedLine.IsEmpty())
						{
							// Only lines with exactly one colon and non-blank text on both sides
							// are kept. For example, " CS1 : Base " maps CS1 to Base, while
							// "A:B:C" and "A:" are dropped. A later line with the same key
							// overwrites the earlier one.
							var values = trimmedLine.Split(':');
							if (values.Length == 2 && !values[0].Trim().IsEmpty() && !values[1].Trim().IsEmpty())
							{
								Model.CoordinateSystemsMapping[values[0].Trim()] = values[1].Trim();
							}
						}
					}
				}
			}
			Messenger.Send(new CloseViewMessage(true));
		}

		private void ExecuteCancel()
		{
			// Reloading throws away unsaved edits, so the next time the view opens it shows the
			// model's current values.
			LoadFromModel();
			Messenger.Send(new CloseViewMessage(false));
		}
		#endregion
	}
}
