using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Algorithm {
	/// <summary>
	/// Generic command interface for all algorithm commands.
	/// </summary>
	public interface ICommand {
		/// <summary>
		/// Attempts to execute the command.
		/// </summary>
		/// 
		/// <exception cref="Veldetor.Secure.Algorithm.InvalidParametersException">An invalid parameter has been given.</exception>
		void Execute();

		/// <summary>
		/// Checks if the command can be executed.
		/// </summary>
		/// 
		/// <returns>True, if the command's execution is guarantised, otherwise false</returns>
		bool CanExecute();
	} // interface ICommand
} // namespace Veldetor.Secure.Algorithm
