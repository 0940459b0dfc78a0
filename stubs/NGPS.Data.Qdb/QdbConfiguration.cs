// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb): the application-wide database settings (which product flavour runs).
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {
	public enum PiWebMode {
		Default,
		Valvivia
	}

	public class QdbConfiguration {
		public static QdbConfiguration Configuration { get; } = new QdbConfiguration();

		public PiWebMode PiWebMode { get; set; } = PiWebMode.Default;
	}
}
