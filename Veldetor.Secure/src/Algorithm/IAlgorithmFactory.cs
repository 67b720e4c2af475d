/*
 * Internal contract that produces an ISecureAlgorithm for a given AlgorithmID.
 */
using Veldetor.Secure.Algorithm.VeldetorStandard;

namespace Veldetor.Secure.Algorithm {
	internal interface IAlgorithmFactory {
		ISecureAlgorithm Produce(AlgorithmID algorithmID);
	} // interface IAlgorithmFactory
} // namespace Veldetor.Secure.Algorithm
