/*
 * Serializable struct that holds each RSA key component (private exponent, CRT values, exponent,
 * modulus, primes) as a byte array.
 */
using System;

namespace Veldetor.Secure.Algorithm.VeldetorStandard {
	[Serializable]
	internal struct RSAWrapper {
		public byte[] D;
		public byte[] DP;
		public byte[] DQ;
		public byte[] Exponent;
		public byte[] InverseQ;
		public byte[] Modulus;
		public byte[] P;
		public byte[] Q;
	} // struct RSAWrapper
} // namespace Veldetor.Secure.Algorithm.VeldetorStandard
