using System.Drawing;

namespace Quabera
{
	/// <summary>
	/// Images embedded in the program (Resources/*.png, named by their file name)
	/// </summary>
	public class Resource
	{
		/// <summary>
		/// Loads an embedded image, e.g. "tango.document-open.png"
		/// </summary>
		static public Image getImage(string name)
		{
			// The name must match the manifest resource name exactly; an unknown name gives no
			// stream, and the load fails.
			return Image.FromStream(typeof(Resource).Assembly.GetManifestResourceStream(name));
		}
	}

	/// <summary>
	/// Status LEDs
	/// </summary>
	public class Led
	{
		/// <summary>
		/// Blue LED, lit or not
		/// </summary>
		static public Image Blue(bool on)
		{
			return Resource.getImage(on ? "led.blue-on.png" : "led.blue-off.png");
		}
	}
}
