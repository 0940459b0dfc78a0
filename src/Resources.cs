using log4net;


using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;

#pragma warning disable 1591

namespace Zenlelio.WELVIREL.Qdb.Import {
	/// <summary>
	/// Has no members; it only exists as a type.
	/// </summary>
	public class Resources {
		public Resources() {
		}
	}
}
