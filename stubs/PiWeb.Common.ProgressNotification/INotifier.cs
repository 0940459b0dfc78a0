// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification): reports progress and status messages of long operations.
using System;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification {
	public interface INotifier {
		/// <summary>
		/// Opens a scope that takes <paramref name="range"/> percent of the enclosing scope and is
		/// divided into <paramref name="stepCount"/> steps, of which <paramref name="startStep"/>
		/// are already done. Disposing it closes the scope and completes its range.
		/// </summary>
		IDisposable PushScope(int range, int startStep = 0, int stepCount = 1);

		/// <summary>Advances the innermost scope by one step.</summary>
		void SetProgress();

		void SendMessage(string message);

		/// <summary>Shows the message until the returned object is disposed, then the previous one again.</summary>
		IDisposable PushMessage(string message);
	}
}
