// Stand-in for the maker's commanding library (Zenlelio.WELVIREL.PiWeb.UI.Commanding): a command that runs an asynchronous method.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Zenlelio.WELVIREL.PiWeb.UI.Commanding {
	public interface IAsyncCommand : ICommand {
		Task ExecuteAsync(object parameter);
	}

	/// <summary>Runs the method with the command parameter; while it runs the command cannot execute again.</summary>
	public class AsyncCommand<T> : IAsyncCommand {
		private readonly Func<T, Task> _Execute;
		private bool _IsRunning;

		/// <param name="execute">the method</param>
		/// <param name="keepTargetAlive">as for MvvmLight's RelayCommand; this stand-in always holds the method strongly</param>
		public AsyncCommand(Func<T, Task> execute, bool keepTargetAlive = false) {
			_Execute = execute;
		}

		public event EventHandler CanExecuteChanged {
			add => CommandManager.RequerySuggested += value;
			remove => CommandManager.RequerySuggested -= value;
		}

		public bool CanExecute(object parameter) {
			return !_IsRunning;
		}

		public async void Execute(object parameter) {
			await ExecuteAsync(parameter);
		}

		public async Task ExecuteAsync(object parameter) {
			_IsRunning = true;
			try {
				await _Execute(Cast(parameter));
			} finally {
				_IsRunning = false;
			}
		}

		private static T Cast(object parameter) {
			return parameter is T value ? value : default(T);
		}
	}
}
