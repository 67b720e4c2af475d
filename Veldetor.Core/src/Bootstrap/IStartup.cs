namespace Veldetor.Core.Bootstrap
{
	/// <summary>
	/// Implemented by the database starter and the boot classes. An implementation must cope with a
	/// null boot argument.
	/// </summary>
	public interface IStartup
	{
        /// <summary>
        /// The startup method called during bootstrap or when the Ioc container initializes the bootclass.
        /// </summary>
        /// <param name="boot">      
        /// The boot parameter may have a value if the code is called from bootstrap or <code>null</code> if called
        /// from a container or none bootstrap environment.  
        /// </param>

        void Startup(IBootstrapper boot);
    }
}
