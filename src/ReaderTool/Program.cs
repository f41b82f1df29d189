/*
 * Entry point: enables visual styles, shows unhandled exceptions on the UI thread in a message box
 * with full details, and runs MainForm. LoadSettings and SaveSettings key the inherited settings
 * storage by product name.
 */
using System;
using System.Windows.Forms;

namespace Quabera
{
	/// <summary>
	/// Starts the reader tool; keeps its GlobalSettings in the registry
	/// </summary>
	internal class Program : UiUtil
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.ThreadException += (s, e) => STTMessageBox.Show(e.Exception.Message, e.Exception.ToString(), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			Application.Run(new MainForm());
		}

		internal static GlobalSettings LoadSettings()
		{
			return LoadGlobalSettings(Application.ProductName);
		}

		internal static void SaveSettings(GlobalSettings gs)
		{
			SaveGlobalSettings(gs, Application.ProductName);
		}
	}
}
