// Stand-in for the maker's client library (Zenlelio.WELVIREL.PiWeb.Api.Common.Client): what answers a server's request for credentials.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Client {
	/// <summary>Asks the user for credentials when a server wants them. The stand-in server asks for none, so nothing is called.</summary>
	public interface ILoginRequestHandler {
	}
}
