/*
 * Exposes toolbar icons as static properties, each fetching its named image from Resource.getImage
 * on every access, so nothing is cached here.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Quabera  
{
	/// <summary>
	/// Class containing Tango icons
	/// </summary>
	public class Tango
	{
		// Icons          
		static public Image Open { get { return (Resource.getImage("tango.document-open.png")); } }
		static public Image Properties { get { return (Resource.getImage("tango.document-properties.png")); } }
		static public Image Delete { get { return (Resource.getImage("tango.edit-delete.png")); } }
		static public Image Help { get { return (Resource.getImage("tango.help-browser.png")); } }
		static public Image LogOut { get { return (Resource.getImage("tango.system-log-out.png")); } }
	}
}
