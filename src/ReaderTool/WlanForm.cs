/*
 * Lets the user pick a WiFi access point the reader can see, enter its password and optionally
 * test it. On load and on Refresh the form sends a scan request to the reader and parses the reply
 * into SSIDs. Choosing an SSID enables the password box. A non-empty password enables OK, and also
 * the test button unless the reader is connected over TCP/IP. The test sends the SSID and password
 * and keeps the network configuration returned; OK publishes the chosen SSID and password.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Quabera
{
	/// <summary>
	/// This form provides functionality for scanning and establishing WiFi connection to access points.
	/// </summary>
	public partial class WlanForm : Form
	{
		private Reader _reader;

		/// <summary>
		/// Selected access point SSID.
		/// </summary>
		public string SelectedWlanSsid { get; private set; }

		/// <summary>
		/// Password for selected access point.
		/// </summary>
		public string WlanPassword { get; private set; }

		/// <summary>
		/// Network interface configuration retrieved after successful connection test.
		/// </summary>
		public NetworkInterfaceConfig NetworkInterfaceConfig { get; private set; }

		/// <summary>
		/// Initializes new instance of WlanForm.
		/// </summary>
		/// <param name="reader"></param>
		public WlanForm(Reader reader)
		{
			InitializeComponent();

			_reader = reader;

			// initialize default network interface to DHCP
			NetworkInterfaceConfig = new NetworkInterfaceConfig();
			// Until a successful test replaces it, the configuration reports DHCP.
			NetworkInterfaceConfig.IsDhcp = true;

			// event handler used for displaying a help tooltip if connection via USB is required for testing. Otherwise the device will fail to response.
			groupBox1.MouseMove += GroupBox1_MouseMove;
		}

		private void WlanForm_Load(object sender, EventArgs e)
		{
			ScanForAccessPoints();
		}

		private void GroupBox1_MouseMove(object sender, MouseEventArgs e)
		{
			// Over TCP/IP the test button is disabled, so this hint is driven by the group box's
			// mouse moves, checked against the button's bounds.
			if (_reader.Device.Type == ConnectionType.TcpIp && OkButton.Enabled)
                {
				if (TestConnectionButton.Bounds.Contains(e.Location))
				{
					var control = sender as GroupBox;
					var pointClient = TestConnectionButton.PointToClient(control.PointToScreen(e.Location));
					// Moves the tip down by half a cursor height so the pointer does not cover it.
					pointClient.Y += System.Windows.Forms.Cursor.Current.Size.Height / 2;
					TestConnectionButtonToolTip.Show("Performing WiFi access point connection test is not possible, because the application is currently connected to the " +
					   "reader via WiFi.\r\n" +
					   "Please connect to the reader via USB port instead in order to use this function.", TestConnectionButton, pointClient);                    
				}
				else TestConnectionButtonToolTip.Hide(TestConnectionButton);
			}
		}
        
		private void ScanForAccessPoints()
        {
            SsidListBox.Items.Clear();
            // The controls are reset because the list is rebuilt; the selection and text handlers
            // enable them again.
            OkButton.Enabled = false;
            PasswordTextBox.Enabled = false;
            TestConnectionButton.Enabled = false;

            MessageBoxAsync m = new MessageBoxAsync("Scanning for WiFi access points ...", "", MessageBoxIcon.Asterisk , true);            
            try
            {
                string response = _reader.StxEtxRequest("10A2");
                m.Close();
				// The first four reply characters are skipped and the rest is the access point
				// list.
				SsidListBox.Items.AddRange(ParseAccessPointList(response.Substring(4)));
            }
            catch (StxEtxException)
            {
                m.Close();
                MessageBox.Show("Scanning failed", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                m.Close();
                throw ex;
            }
		}

		/// <summary>
		/// Two hex digits give the count. Then each entry has two hex digits for its SSID length,
		/// the SSID, and six skipped characters. For example "02", "04Home" plus six, "03Lab" plus
		/// six gives {"Home","Lab"}.
		/// </summary>
		private static string[] ParseAccessPointList(string str)
		{
			int offset = 0;
			byte length = byte.Parse(str.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
			offset += 2;

			// initialize
			string[] accessPoints = new string[length];

			for (int i = 0; i < length; i++)
			{
				byte ssidLength = byte.Parse(str.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
				offset += 2;

				accessPoints[i] = str.Substring(offset, ssidLength);
				offset += ssidLength + 6; // (RSSI = dBm * -1) + Channel + Uptime [s]
			}

			return accessPoints;
		}

		private void SsidListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			PasswordTextBox.Text = "";
			// Clearing a non-empty password also re-runs the TextChanged check, which disables OK.
			PasswordTextBox.Enabled = SsidListBox.SelectedItem != null;

			if (SsidListBox.SelectedItem != null)
				PasswordTextBox.Focus();
		}

		private void PasswordTextBox_TextChanged(object sender, EventArgs e)
		{
			OkButton.Enabled = !string.IsNullOrEmpty(PasswordTextBox.Text) && SsidListBox.SelectedItem != null;
			TestConnectionButton.Enabled = ((_reader.Device.Type != ConnectionType.TcpIp) && OkButton.Enabled);
		}

        void RefreshButton_Click(object sender, EventArgs e)
        {
            ScanForAccessPoints();
        }
        
        void TestConnectionButton_Click(object sender, EventArgs e)
		{
			bool tryConnection;
			MessageBoxAsync m ;            

            string response;
            string accessPoint;
			string password;
			int tmpTimeout;

            tryConnection = false;

			accessPoint = SsidListBox.SelectedItem as string;
			password = PasswordTextBox.Text;

			tmpTimeout = _reader.ReadTimeout;
			// The test can run long, so the read timeout rises to 30000 and is restored on every
			// exit path.
			_reader.ReadTimeout = 30000;

			do
            {
                tryConnection = false;
                m = new MessageBoxAsync("Connecting to " + accessPoint + ", please wait ...", "", MessageBoxIcon.Asterisk, true);
                try
                    {                    
                    // SSID and password each follow their length as two uppercase hex digits, so
                    // "Lab" is sent as "03Lab".
                    response = _reader.StxEtxRequest("10A3" +
                        accessPoint.Length.ToString("X2") + accessPoint +
                        password.Length.ToString("X2") + password);
					m.Close();

					// The fifth reply character holds the result: "0" means connected, and the
					// rest is parsed into the configuration.
					if (response.Substring(4, 1).Equals("0"))
					{
						MessageBox.Show("Successfull!", "Connection Test", MessageBoxButtons.OK, MessageBoxIcon.Information);
						NetworkInterfaceConfig = Quabera.NetworkInterfaceConfig.CreateFromStxEtxRespData(response.Substring(5));
					}
					else
                    {
						MessageBox.Show("Failed to connect!", "Connection Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
						NetworkInterfaceConfig = new Quabera.NetworkInterfaceConfig();
					}                    
                }
                catch (StxEtxException)
				{
                    m.Close();
                    // Only an STX error offers a retry; Yes repeats the whole request, and No
                    // leaves with an empty configuration.
                    tryConnection = MessageBox.Show("An error occured during connection test. Try again?",
						"Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes;
					NetworkInterfaceConfig = new Quabera.NetworkInterfaceConfig();
				}

				catch (Exception ex)
				{
					m.Close();
					_reader.ReadTimeout = tmpTimeout;
					throw ex;
				}
			} while (tryConnection);

			_reader.ReadTimeout = tmpTimeout;
		}

		void CancelButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		void OkButton_Click(object sender, EventArgs e)
		{
			// SSID and password are published only on OK; Cancel leaves them null.
			SelectedWlanSsid = SsidListBox.SelectedItem as string;
			WlanPassword = PasswordTextBox.Text;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
