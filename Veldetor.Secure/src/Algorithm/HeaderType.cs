/*
 * Archive kinds; WriteHeaderCommand writes the enum name and ReadHeaderCommand checks it.
 */
namespace Veldetor.Secure.Algorithm {
    internal enum HeaderType {
		Archive,
		SetupRequest,
		SetupReply
    }
}
