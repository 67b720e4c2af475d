namespace Veldetor.Core.Security
{
	/// <summary>
	/// Summary description for ISecurityPersist.
	/// </summary>
	public interface ISecurityPersist
	{
		/// <summary>
		/// Raw bytes, whose format is set by the security code.
		/// </summary>
		byte[] ReadSecurityData();
		void WriteSecurityData(byte[] data);
	}
}
