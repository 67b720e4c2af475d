namespace Veldetor.Core.Bootstrap
{
	/// <summary>
	/// Summary description for IBootstrapper.
	/// </summary>
	public interface IBootstrapper
	{
		/// <summary>
		/// Can be called more than once during startup.
		/// </summary>
		void KillSplashForm();
		/// <summary>
		/// Message text comes from the Startup resource table.
		/// </summary>
		void GiveUserFeedBack(string message);
		void Abort(string title, string msgShort, string msgDetail);
	}
}
