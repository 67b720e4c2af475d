using System.Windows.Forms;

namespace Veldetor.Core
{
	/// <summary>
	/// Base form of the Veldetor Framework dialogs.
	/// </summary>
	public class TelraraForm : Form
	{
		public TelraraForm()
		{
		}
	}
}
