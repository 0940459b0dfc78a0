/*
 * Exposes a PiWeb progress notifier through the INotifier interface, passing each status message
 * on to it and dropping the message when no notifier was supplied.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.QdbImage
{
	using DataService.Tools;

	public class NotifierAdapter : INotifier
	{
		private PiWeb.Common.ProgressNotification.INotifier _Notifier;

		public NotifierAdapter( PiWeb.Common.ProgressNotification.INotifier notifier )
		{
			_Notifier = notifier;
		}

		public void Message(string statusMessage)
		{
			if (_Notifier != null)
				_Notifier.SendMessage(statusMessage);
		}
	}
}
