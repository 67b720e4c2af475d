using System;

namespace Veldetor.Secure.Algorithm {
	/// <summary>
	/// Base of the algorithm commands: runs the command's logic only when it can execute.
	/// </summary>
	public abstract class Command : ICommand {
		/// <summary>
		/// Runs <see cref="ExecuteLogic"/> when <see cref="CanExecute"/> holds.
		/// </summary>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidCommandException">The command cannot be executed.</exception>
		public void Execute() {
			if (!CanExecute()) {
				throw new InvalidCommandException("command", this);
			}

			ExecuteLogic();
		} // Execute()

		/// <summary>
		/// The command's work; called by <see cref="Execute"/>.
		/// </summary>
		public abstract void ExecuteLogic();

		public abstract bool CanExecute();
	} // class Command
} // namespace Veldetor.Secure.Algorithm
