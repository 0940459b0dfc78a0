using System.Text;
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.EncodingOptions
{
	/// <summary>
	/// One entry of the encoding list: a system encoding, or the platform default under its own
	/// marker web name.
	/// </summary>
	public class EncodingItemViewModel : ViewModelBase
	{
		private bool _IsSelected;

		public EncodingItemViewModel(Encoding encoding) : this(encoding, encoding.EncodingName + " (" + encoding.WebName + ")", encoding.WebName, false)
		{
		}

		private EncodingItemViewModel(Encoding encoding, string displayName, string webName, bool isDefault)
		{
			EncodingItem = encoding;
			DisplayName = displayName;
			WebName = webName;
			IsDefault = isDefault;
		}

		/// <summary>
		/// The entry that stands for the platform default encoding.
		/// </summary>
		public static EncodingItemViewModel GetDefaultEncodingItemViewModel(Encoding encoding, string displayName, string webName)
		{
			return new EncodingItemViewModel(encoding, displayName, webName, true);
		}

		public Encoding EncodingItem { get; }

		public string DisplayName { get; }

		public string WebName { get; }

		public bool IsDefault { get; }

		public bool IsSelected
		{
			get => _IsSelected;
			set => Set(ref _IsSelected, value);
		}

		public override string ToString() => DisplayName;
	}
}
