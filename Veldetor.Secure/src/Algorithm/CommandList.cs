using System;
using System.Collections.Generic;

namespace Veldetor.Secure.Algorithm {
	/// <summary>
	/// Executes its commands in the order they were added. A command is checked only when its
	/// turn comes, because earlier commands fill what later ones need (such as the session key).
	/// </summary>
	public class CommandList {
		private List<ICommand> commands = new List<ICommand>();

		/// <exception cref="Veldetor.Secure.Algorithm.InvalidCommandException">The command is a null reference.</exception>
		public void Add(ICommand command) {
			if (command == null) {
				throw new InvalidCommandException();
			}

			commands.Add(command);
		} // Add()

		public void Execute() {
			foreach (ICommand command in commands) {
				command.Execute();
			}
		} // Execute()
	} // class CommandList
} // namespace Veldetor.Secure.Algorithm
