using Veldetor.Secure.Parameters;

namespace Veldetor.Secure.Algorithm {
	/// <summary>
	/// Generic interface for all secure algorithm.
	/// </summary>
	public interface IAlgorithm {
		/// <summary>
		/// Gets the algorithm's ID.
		/// </summary>
		AlgorithmID AlgorithmID();
	} // interface IAlgorithm
} // namespace Veldetor.Secure.Algorithm
