// Stand-in for the maker's common library (Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification): the plain notifier that keeps message and progress.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification {
	/// <summary>
	/// Keeps the current message and a stack of progress scopes; <see cref="Progress"/> is the
	/// overall fraction done.
	/// </summary>
	public class Notifier : INotifier {
		private readonly Stack<Scope> _Scopes = new Stack<Scope>();
		private double _Done;
		private string _Message;

		/// <summary>The current status message.</summary>
		public string Message => _Message;

		/// <summary>The overall progress, 0 to 1.</summary>
		public double Progress => Math.Min(1.0, _Done);

		public virtual IDisposable PushScope(int range, int startStep = 0, int stepCount = 1) {
			var parentWidth = _Scopes.Count == 0 ? 1.0 : _Scopes.Peek().StepWidth;
			var width = parentWidth * range / 100.0;
			var scope = new Scope(this, _Done, width, Math.Max(1, stepCount));
			_Scopes.Push(scope);
			SetDone(scope.Start + scope.StepWidth * startStep);
			return scope;
		}

		public virtual void SetProgress() {
			if (_Scopes.Count == 0)
				return;
			var scope = _Scopes.Peek();
			SetDone(Math.Min(scope.Start + scope.Width, _Done + scope.StepWidth));
		}

		public virtual void SendMessage(string message) {
			_Message = message;
		}

		public virtual IDisposable PushMessage(string message) {
			var previous = _Message;
			SendMessage(message);
			return new Restore(() => SendMessage(previous));
		}

		private void SetDone(double done) {
			_Done = done;
		}

		private void PopScope(Scope scope) {
			while (_Scopes.Count > 0) {
				if (_Scopes.Pop() == scope)
					break;
			}
			SetDone(scope.Start + scope.Width);
		}

		private class Scope : IDisposable {
			private readonly Notifier _Owner;
			private bool _Disposed;

			public Scope(Notifier owner, double start, double width, int stepCount) {
				_Owner = owner;
				Start = start;
				Width = width;
				StepWidth = width / stepCount;
			}

			public double Start { get; }
			public double Width { get; }
			public double StepWidth { get; }

			public void Dispose() {
				if (_Disposed)
					return;
				_Disposed = true;
				_Owner.PopScope(this);
			}
		}

		private class Restore : IDisposable {
			private Action _Action;

			public Restore(Action action) {
				_Action = action;
			}

			public void Dispose() {
				_Action?.Invoke();
				_Action = null;
			}
		}
	}
}
