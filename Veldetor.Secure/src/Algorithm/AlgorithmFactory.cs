using Veldetor.Secure.Algorithm.VeldetorStandard;

namespace Veldetor.Secure.Algorithm {
	/// <summary>
	/// Gives the secure algorithm whose id an archive or setup file names in its header.
	/// </summary>
	internal class AlgorithmFactory : IAlgorithmFactory {
		private static AlgorithmFactory instance = new AlgorithmFactory();

		private ISecureAlgorithm[] algorithms = { VeldetorStandard.VeldetorStandard.Instance };

		private AlgorithmFactory() {
		}

		public static AlgorithmFactory Instance {
			get { return instance; }
		}

		/// <exception cref="Veldetor.Secure.Algorithm.InvalidAlgorithmIDException">No algorithm has the given id.</exception>
		public ISecureAlgorithm Produce(AlgorithmID algorithmID) {
			foreach (ISecureAlgorithm algorithm in algorithms) {
				if (algorithm.AlgorithmID().Equals(algorithmID)) {
					return algorithm;
				}
			}

			throw new InvalidAlgorithmIDException("algorithmID", algorithmID);
		} // Produce()
	} // class AlgorithmFactory
} // namespace Veldetor.Secure.Algorithm
