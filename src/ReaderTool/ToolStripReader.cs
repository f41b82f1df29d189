using System.Windows.Forms;

namespace Quabera
{
	/// <summary>
	/// Toolstrip element to show status of IPRD reader
	/// </summary>
	public class ToolStripReader: ToolStripLabel
	{
		/// <summary>
		/// CTOR
		/// </summary>
		public ToolStripReader(Reader reader)
		{
			_reader = reader;
			NotConnectedText = "Not connected.";
			ConnectedText = "Connected to ";
		}

		/// <summary>
		/// Assigned reader
		/// </summary>
		public Reader Reader
		{
			get { return _reader; }
			set { 
				// Assigning a reader refreshes the label at once.
				_reader = value; 
				UpdateStatus();
			}
		}

		/// <summary>
		/// Text to display when not connected.
		/// </summary>        
		public string NotConnectedText;

		/// <summary>
		/// Text to display when connected
		/// </summary>        
		public string ConnectedText;
		
        /// <summary>
        /// Update the displayed text
        /// </summary>
		public void UpdateStatus()
		{          
			// With no reader, text and image stay unchanged; callers set NotConnectedText
			// themselves.
			if(_reader != null)
			{
				if(_reader.IsConnected)
				{
					// Queries the device on each update, so the call needs a working connection.
					Text = ConnectedText + _reader.SystemControl.ReadDeviceInfo().ToString();					
                    this.Image  = Led.Blue(true);                                        
				}
				else
				{
					Text = NotConnectedText;
					this.Image = Led.Blue(false);
				}
			}
		}

		Reader _reader;
	}	
}
