/*
 * Argument exception for bad request parameters; the second constructor appends the parameters'
 * ToString text to the message and records the parameter name.
 */
using System;

namespace Veldetor.Secure.Parameters {
	internal class InvalidRequestException : ArgumentException {
		public InvalidRequestException()
			: base("The given request parameters are invalid.") {
		}

		public InvalidRequestException(string paramName, RequestParameters invalidRequest)
			: base("The given request parameters are invalid. (" + invalidRequest + ")", paramName) {
		}
	} // class InvalidRequestException
} // namespace Veldetor.Secure.Parameters
