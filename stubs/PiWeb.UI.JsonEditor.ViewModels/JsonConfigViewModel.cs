// Stand-in for the maker's JSON editor (Zenlelio.WELVIREL.PiWeb.UI.JsonEditor.ViewModels): edits a configuration tree as JSON text.
using System;
using GalaSoft.MvvmLight;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.UI.JsonEditor.ViewModels {
	/// <summary>Holds the edited tree as text; <see cref="RootToken"/> is the tree parsed from it.</summary>
	public class JsonConfigViewModel : ViewModelBase, IDisposable {
		private string _Text;

		public JsonConfigViewModel(JToken rootToken, JToken defaultToken) {
			DefaultToken = defaultToken;
			_Text = rootToken?.ToString(Formatting.Indented) ?? "";
		}

		public JToken DefaultToken { get; }

		public string Text {
			get => _Text;
			set => Set(ref _Text, value);
		}

		public JToken RootToken => JToken.Parse(_Text);

		public void Dispose() {
			Cleanup();
		}
	}
}
