// Stand-in for the maker's connection library (Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers): login request
// handlers. No sign-in is rebuilt: the stand-in server needs no credentials.
namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers {
	using System.Windows.Forms;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;

	/// <summary>A handler that provides no credentials.</summary>
	public sealed class EmptyLoginRequestHandler : ILoginRequestHandler {
		public static readonly EmptyLoginRequestHandler Instance = new EmptyLoginRequestHandler();

		EmptyLoginRequestHandler() { }
	}

	/// <summary>Creates the handlers for the places a login could be asked from (none, a window, a view's messenger).</summary>
	public static class LoginRequestHandlerFactory {
		public static ILoginRequestHandler CreateWithoutContext() => EmptyLoginRequestHandler.Instance;
		public static ILoginRequestHandler CreateFromControl(Control owner) => EmptyLoginRequestHandler.Instance;
		public static ILoginRequestHandler CreateFromMessenger(object messenger, object token) => EmptyLoginRequestHandler.Instance;
	}
}
