/*
 * Exposes a DmoFragment's parser settings for binding and writes each change straight into the
 * model. Each property with model-backed state assigns the model first and then updates its
 * backing field. Init pushes the model's current values through these same setters, so the view
 * model and the fragment start out equal. The dialect list is filled from EnumDmoDialect names,
 * and the stored dialect and user-header syntax are selected only when they parse as enum members.
 * Coordinate systems are edited in a separate DmoCoordinateSystemsViewModel that shares the same
 * fragment and messenger and is opened as its own view through the messenger.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
using log4net;

	/// <summary>
	/// ViewModel for DMO parser options
	/// </summary>
	public class DmoParserOptionsViewModel : ViewModelBase<DmoFragment>
	{
		#region Fields
		/// <summary>
		/// Created once in the constructor and reused each time the configuration view opens.
		/// </summary>
		private readonly DmoCoordinateSystemsViewModel _DmoCoordinateSystemsViewModel;
		private bool _EvaluateIdaMeasurementRegions;
		private bool _CreateFunctionMpAttributes;
		private bool _AllowNamingByOutfil;
		private bool _ImportCalculatedMp;
		private bool _CoordinateSystemsAsParts;
		private string _SelectedDmoDialect;
		private EnumUserHeaderSyntax _SelectedDmoUserHeaderSyntax;
		private ObservableCollection<string> _DmoDialects;
		private bool _UseDeviationConsistencyCheck;
		private ImportMessageType _MessageTypeForConsistencyCheck;
		#endregion

		#region Constructors
		/// <summary>
		/// DMO configuration constructor
		/// </summary>
		public DmoParserOptionsViewModel(DmoFragment model)
			: base(model)
		{
			// Built before Init runs; it reads only the model's coordinate-system members, which
			// Init does not change.
			_DmoCoordinateSystemsViewModel = new DmoCoordinateSystemsViewModel(model, Messenger);
			InitDmoDialect();
			Init();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Command to show the configuration view
		/// </summary>
		public ICommand ShowConfigurationCommand
		{
			get { return new RelayCommand(ExecuteShowConfiguration, CanShowConfiguration); }
		}

		public IMessenger Messenger
		{
			get { return MessengerInstance; }
		}

		/// <summary>
		/// Naming entries in DMO with OUTNAM or OUTSUR attributes instead of DMO filename
		/// </summary>
		public bool AllowNamingByOutfil
		{
			get { return _AllowNamingByOutfil; }
			set
			{
				// The model is assigned on every call, before the field, so the fragment is
				// written even when Set finds the value unchanged.
				Model.OutfilOutputNaming = value;
				Set(ref _AllowNamingByOutfil, value);
			}
		}

		/// <summary>
		/// Handling function MPs as element type <see cref="ResultType.Function"/> instead of <see cref="ResultType.Approx"/>
		/// </summary>
		public bool CreateFunctionMpAttributes
		{
			get { return _CreateFunctionMpAttributes; }
			set
			{
				Model.ApproxFunctions = value;
				Set(ref _CreateFunctionMpAttributes, value);
			}
		}

		/// <summary>
		/// Handling calculated MP as part attribute <see cref="ResultType.Calculated"/>
		/// </summary>
		public bool ImportCalculatedMp
		{
			get { return _ImportCalculatedMp; }
			set
			{
				Model.ImportCalculated = value;
				Set(ref _ImportCalculatedMp, value);
			}
		}

		/// <summary>
		/// Handling DMO coordinate systems as part attribute
		/// </summary>
		public bool CoordinateSystemsAsParts
		{
			get { return _CoordinateSystemsAsParts; }
			set
			{
				Model.CoordinateSystemsAsParts = value;
				Set(ref _CoordinateSystemsAsParts, value);
			}
		}

		/// <summary>
		/// Evaluating IDA measurement regions
		/// </summary>
		public bool EvaluateIdaMeasurementRegions
		{
			get { return _EvaluateIdaMeasurementRegions; }
			set
			{
				Model.EvaluateIdaMeasurementRegions = value;
				Set(ref _EvaluateIdaMeasurementRegions, value);
			}
		}


		/// <summary>
		/// Selected DMO dialect
		/// </summary>
		public string SelectedDmoDialect
		{
			get { return _SelectedDmoDialect; }
			set
			{
				Model.DmoDialect = value;
				Set(ref _SelectedDmoDialect, value);
			}
		}

		/// <summary>
		/// Selected syntax for user header
		/// </summary>
		public EnumUserHeaderSyntax SelectedDmoUserHeaderSyntax
		{
			get { return _SelectedDmoUserHeaderSyntax; }
			set
			{
				// The model stores the enum member's name as a string, and Init parses it back
				// with Enum.TryParse.
				Model.UserHeaderSyntax = value.ToString();
				Set(ref _SelectedDmoUserHeaderSyntax, value);
			}
		}

		/// <summary>
		/// Observable list of all DMO dialects
		/// </summary>
		public ObservableCollection<string> DmoDialects
		{
			get { return _DmoDialects; }
			set { Set(ref _DmoDialects, value); }
		}

		/// <summary>
		/// Consistency check between MP QC and DMO deviations
		/// </summary>
		public bool UseDeviationConsistencyCheck
		{
			get { return _UseDeviationConsistencyCheck; }
			set
			{
				Model.UseDeviationConsistencyCheck = value;
				Set(ref _UseDeviationConsistencyCheck, value);
			}
		}

		/// <summary>
		/// Message type used by the consistency check
		/// </summary>
		public ImportMessageType MessageTypeForConsistencyCheck
		{
			get { return _MessageTypeForConsistencyCheck; }
			set
			{
				Model.MessageTypeForConsistencyCheck = value;
				Set(ref _MessageTypeForConsistencyCheck, value);
			}
		}
		#endregion

		#region Methods
		#region EventHandlers

		private bool CanShowConfiguration()
		{
			// Always true once constructed, because the field is readonly and assigned in the
			// constructor.
			return _DmoCoordinateSystemsViewModel != null;
		}

		private void ExecuteShowConfiguration()
		{
			Messenger.Send(new RequestViewMessage(_DmoCoordinateSystemsViewModel,
					r =>
					{
						// The callback receives a nullable result. Only true raises a change
						// notification for AllowNamingByOutfil; null and false do nothing.
						if (r.HasValue)
						{
							if (r == true)
							{
								RaisePropertyChanged("AllowNamingByOutfil");
							}
						}
					},
					true));
		}
		#endregion

		private void InitDmoDialect()
		{
			//FillCollection
			DmoDialects = new ObservableCollection<string>();

			// Enum.GetNames returns the names ordered by underlying value, and that order becomes
			// the list order.
			foreach (var value in Enum.GetNames(typeof(EnumDmoDialect)))
			{
				DmoDialects.Add(value);
			}

			//DetermineSelection
			try
			{
				// A stored value that does not parse leaves SelectedDmoDialect null and the model
				// untouched. A parsed value goes through the setter, which writes the same string
				// back to the model.
				if (Enum.TryParse<EnumDmoDialect>(Model.DmoDialect, out var outDmoDialect))
				{
					SelectedDmoDialect = Model.DmoDialect;
				}
			}
			catch (Exception ex)
			{
				Log.Error("cannot determine DMO parser option DmoDialect: " + Model.DmoDialect, ex);
			}
		}

		private void Init()
		{
			try
			{
				// Follows the dialect pattern: a null or unparsable UserHeaderSyntax leaves the
				// field at the enum's default value and does not write the model.
				if (Enum.TryParse<EnumUserHeaderSyntax>(Model.UserHeaderSyntax, out var headerSyntax))
				{
					SelectedDmoUserHeaderSyntax = headerSyntax;
				}
			}
			catch (Exception ex)
			{
				Log.Error("cannot determine DMO parser option UserHeaderSyntax: " + Model.UserHeaderSyntax, ex);
			}

			// Assigning through the setters rather than the fields writes each value back to the
			// model unchanged and raises change notifications.
			this.EvaluateIdaMeasurementRegions = Model.EvaluateIdaMeasurementRegions;
			this.CoordinateSystemsAsParts = Model.CoordinateSystemsAsParts;
			this.ImportCalculatedMp = Model.ImportCalculated;
			this.CreateFunctionMpAttributes = Model.ApproxFunctions;
			this.AllowNamingByOutfil = Model.OutfilOutputNaming;
			this.UseDeviationConsistencyCheck = Model.UseDeviationConsistencyCheck;
			this.MessageTypeForConsistencyCheck = Model.MessageTypeForConsistencyCheck;
		}

		#endregion

		/// <summary>
		/// Logger with a fixed name, used for the enum parsing failures in InitDmoDialect and Init.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger("DmoParserOptionsViewModel");
	}
}
