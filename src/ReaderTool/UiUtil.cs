/*
 * Runs the user-facing connection flow and persists its settings. GlobalSettings, with its
 * Discover flags, holds which transports to search, the init strategy, the timeout and the baud
 * rate. DisplayConnector copies these into a DiscoveryForm, shows it, writes the user's choices
 * back and opens a Reader. After a recoverable error it loops back to the dialog until a
 * connection is made or the user cancels. SaveGlobalSettings and LoadGlobalSettings store and
 * restore the same settings under a per-user registry key for each application.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

// some functions to be used when creating apps
// to communicate with reader/writers

namespace Quabera
{
    /// <summary>
    /// Flags choosing which connection kinds to search; Serial and both incoming Bluetooth flags
    /// default to off, the others to on.
    /// </summary>
    public class Discover
	{
		public Boolean Usb = true;
		public Boolean BluetoothOut = true;		// outgoing Bluetooth connection
		public Boolean Serial = false;
		public Boolean BluetoothDefaultIn = false;
		public Boolean BluetoothIn = false;		// incoming Bluetooth connection
		public Boolean Network = true;
	}

	public class GlobalSettings
	{	
		public GlobalSettings ()
		{
		}    
		/// <summary>
		/// Because both parameters have defaults, a call with no arguments binds to the
		/// parameterless constructor instead; the field initializers give the same values either
		/// way.
		/// </summary>
		public GlobalSettings(InitStrategy _initStrategy = InitStrategy.FindFastest, Boolean _discover_Serial = false)
		{
			initStrategy = _initStrategy;
			discover.Serial = _discover_Serial;
		}
		public Discover discover = new Discover();
		public string bluetoothport = "";
		public InitStrategy initStrategy = InitStrategy.FindFastest;
		public int Timeout = 10000;
        public int Baudrate = 9600;
    }

    internal class UiUtil
    {
        /// <summary>
        /// Shortcut that discards the selected device, last error code and dialog result, and keeps
        /// the defaults for the remaining options.
        /// </summary>
        public static Reader DisplayConnector(ref ConnectionType _connectiontype, ref GlobalSettings _gs, Boolean wantSplash = true)
        {
            Device _selectedDevice = null;
            StxEtxError _lasterrorcode = StxEtxError.None;
            DialogResult res = DialogResult.None;

            return DisplayConnector(ref _connectiontype, ref _gs, ref _selectedDevice, ref _lasterrorcode, ref res, wantSplash);
        }

		// function with more detailed return info
		public static Reader DisplayConnector(ref ConnectionType _connectiontype, ref GlobalSettings _gs, ref Device _selectedDevice, ref StxEtxError _lasterrorcode, ref DialogResult res, bool wantSplash = true, bool wantinit = true, bool ButtonTerminalVisible = false, bool ButtonAbortVisible = false, InitStrategy[] DisplayedInitStrategys = null)
		{
			DiscoveryForm discoveryForm;
			Reader comm = null;
			Boolean newdialog = true;

			// Each pass builds a fresh dialog from _gs. The loop ends with break once a Reader
			// exists, or returns null on cancel or abort.
			while (true)
			{
				discoveryForm = new DiscoveryForm();
				discoveryForm.ButtonOptions.Visible = true;
                discoveryForm.ButtonTerminal.Visible = ButtonTerminalVisible;
                discoveryForm.ButtonAbort.Visible = ButtonAbortVisible;
				discoveryForm.DiscoverNetwork = _gs.discover.Network;
				discoveryForm.DiscoverBluetoothIn = _gs.discover.BluetoothIn;
				discoveryForm.DiscoverBluetooth = _gs.discover.BluetoothOut;
				discoveryForm.DiscoverUsb = _gs.discover.Usb;				
				discoveryForm.DiscoverSerial = _gs.discover.Serial;

				discoveryForm.initstrategy = _gs.initStrategy;                

                discoveryForm.ComboBoxBaudrate.SelectedItem = _gs.Baudrate.ToString();
                // The splash shows only on the first dialog; after an STX error newdialog is
                // cleared, so the retry dialog has none.
                if (wantSplash & newdialog) discoveryForm.Splash = true;

				// A given list replaces the dialog's strategy entries with labels in the given
				// order; a value outside the four cases adds an empty label.
				if (DisplayedInitStrategys != null)
				{
					discoveryForm.checkedListBoxInitStrategy.Items.Clear();
					foreach (InitStrategy strategy in DisplayedInitStrategys)
					{
						string s = "";
						switch (strategy)
						{
							case InitStrategy.AssumeSelected:
								s = "Assume Selected";
								break;
							case InitStrategy.Default:
								s = "Default";
								break;
							case InitStrategy.DetectCurrent:
								s = "Detect Current";
								break;
							case InitStrategy.FindFastest:
								s = "Find Fastest";
								break;
						}
						discoveryForm.checkedListBoxInitStrategy.Items.Add(s);
					}                        
				}

				res = discoveryForm.ShowDialog();

                // Yes comes from the terminal button, so the reader is then opened without
                // initialization.
                if (res == DialogResult.Yes)    // terminal mode                
                    wantinit = false;

				if (res != DialogResult.OK && res != DialogResult.Yes)
					return (null);

                comm = null;
                STTMessageBox m = STTMessageBox.ShowInfo("connecting ... please wait ", "", "Info", MessageBoxIcon.Asterisk, FormStartPosition.CenterScreen);

				try
				{
					_gs.discover.Network = discoveryForm.DiscoverNetwork;
					_gs.discover.BluetoothIn = discoveryForm.DiscoverBluetoothIn;
					_gs.discover.BluetoothOut = discoveryForm.DiscoverBluetooth;
					_gs.discover.Usb = discoveryForm.DiscoverUsb;
					_gs.discover.Serial = discoveryForm.DiscoverSerial;
                    _gs.initStrategy = discoveryForm.initstrategy;
                    _gs.bluetoothport = discoveryForm.Device.Target;
                    // The settings are written back before connecting, so _gs keeps the user's
                    // choices even if the attempt fails. Baud text that is not a number throws
                    // here and is handled by the general catch.
                    _gs.Baudrate = Convert.ToInt32(discoveryForm.ComboBoxBaudrate.Text);
					_selectedDevice = discoveryForm.Device;

                    Application.DoEvents();


                    if (wantinit == true)
                    {                        
                        Boolean init = wantinit;
						// A serial device with AssumeSelected is opened without the init step.
						if (discoveryForm.Device.Type == ConnectionType.Serial && discoveryForm.initstrategy == InitStrategy.AssumeSelected) init = false;						
						comm = new Reader(discoveryForm.Device, discoveryForm.initstrategy, init, _gs.Baudrate);
						comm.ReadTimeout = comm.WriteTimeout = 10000;
						if (init == true) 
                            comm.InitDeviceInfo();
                    }
                    else
                    {
                        comm = new Reader(discoveryForm.Device, discoveryForm.initstrategy, false, _gs.Baudrate);
                        comm.ReadTimeout = comm.WriteTimeout = 10000;
                        comm.NoInit = true;
                    }

                    // Reached only on success; the reported type comes from the chosen device.
                    _connectiontype = discoveryForm.Device.Type;
                    m.Close();
                    break;
				}

				catch (System.IO.IOException ex)
				{
                    // On an I/O failure, Retry reopens the dialog with the saved choices and
                    // Cancel returns null.
                    m.Close();
                    if (comm != null) comm.Close();
					if (System.Windows.Forms.MessageBox.Show("Error opening connection\r\n Details:\r\n" + ex.Message, "Error !", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Cancel)
						return (null);
				}

				catch (Quabera.StxEtxException ex)
				{
                    m.Close();
                    // exception after the reader was created
                    if (comm != null)
                    {
                        // A reader exists, so an STX exchange with it failed: the reader is
                        // closed, the type is reset to Unknown, and Retry shows the dialog again.
                        comm.Close();
                        comm = null;
                        newdialog = false;
                        _connectiontype = ConnectionType.Unknown;

                        if (System.Windows.Forms.MessageBox.Show("Error executing STX function !\r\n is the reader not supported ?\r\nDetails: \r\n" + ex.ToString(), "Error!", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Cancel)
							return (null);
                    }

					// if register is not set properly, we receive esc;0F and throw exception DeviceNotReady
					else if (ex.Code == StxEtxError.DeviceNotReady)
					{
						// With no reader yet and a DeviceNotReady code, the code goes back to the
						// caller. Ignore retries in terminal mode without init, Abort exits the
						// application, and Retry loops unchanged. Other codes loop silently.
						_lasterrorcode = ex.Code;

						DialogResult eres = System.Windows.Forms.MessageBox.Show("Device not ready! \r\n\r\nMaybe SMARTREAD is active and cann't be stopped.\r\n\r\nSwitch the power of your device off and on, then press ignore to start simple terminal to change SMARTREAD configuration\r\nor press Abort to exit the application\r\n", "Error connecting device !", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
						if (eres == DialogResult.Ignore) wantinit = false;
						if (eres == DialogResult.Abort) { Application.Exit(); return (null); }
					}

                    newdialog = false;                    
                }

				catch (Exception ex)
				{
                    m.Close();
                    if (comm != null) comm.Close();
					if (System.Windows.Forms.MessageBox.Show("Something wrong with the port or interface.\r\n\r\nPlease reconnect USB cable or switch the power of your device off and on\r\n\r\nDetails:\r\n" + ex.Message, "Error opening connection !", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Cancel)
						return (null);
                    // After any other failure the next dialog starts preset to DetectCurrent
                    // instead of the user's last strategy.
                    _gs.initStrategy = InitStrategy.DetectCurrent;
				}
			}
            return (comm);
		}

		/// <summary>
		/// Each setting becomes a value named after it under the application's subkey. Booleans and
		/// the enum are stored as text such as "True" or "FindFastest", and ints as numbers, which
		/// is the form LoadGlobalSettings reads back.
		/// </summary>
		protected static void SaveGlobalSettings(GlobalSettings gs, string appName)
		{
			Registry.SetValue(PATH + appName, "ComPortIn", gs.bluetoothport);
			Registry.SetValue(PATH + appName, "DiscoverSerial", gs.discover.Serial);
			Registry.SetValue(PATH + appName, "DiscoverUsb", gs.discover.Usb);
			Registry.SetValue(PATH + appName, "DiscoverBluetoothDefaultIn", gs.discover.BluetoothDefaultIn);
			Registry.SetValue(PATH + appName, "DiscoverBluetoothIn", gs.discover.BluetoothIn);
			Registry.SetValue(PATH + appName, "DiscoverBluetoothOut", gs.discover.BluetoothOut);
			Registry.SetValue(PATH + appName, "DiscoverNetwork", gs.discover.Network);
			Registry.SetValue(PATH + appName, "InitStrategy", gs.initStrategy);
			Registry.SetValue(PATH + appName, "Timeout", gs.Timeout);
			Registry.SetValue(PATH + appName, "Baudrate", gs.Baudrate);
		}

		/// <summary>
		/// Registry.GetValue returns null only when the application key is missing, so the
		/// arguments survive only for an application that never saved. If the key exists but a
		/// value is absent, the literal default given in that GetValue call wins.
		/// </summary>
		protected static GlobalSettings LoadGlobalSettings(string appName, InitStrategy initStrategy = InitStrategy.FindFastest, Boolean _discover_Serial = false)
		{
            GlobalSettings gs = new GlobalSettings(initStrategy, _discover_Serial);
			

			// Load discover settings - Default for Serial and incoming Bluetooth is false, for all other true
			object key;
			// So an existing key without DiscoverSerial yields false, even when _discover_Serial
			// is true.
			key = Registry.GetValue(PATH + appName, "DiscoverSerial", "false");
			if (key != null)
				gs.discover.Serial = Convert.ToBoolean(key);

			key = Registry.GetValue(PATH + appName, "DiscoverUsb", "true");
			if (key != null)
				gs.discover.Usb = Convert.ToBoolean(key);

			key = Registry.GetValue(PATH + appName, "DiscoverBluetoothDefaultIn", "false");
			if (key != null)
				gs.discover.BluetoothDefaultIn = Convert.ToBoolean(key);
			
			key = Registry.GetValue(PATH + appName, "DiscoverBluetoothIn", "false");
			if (key != null)
				gs.discover.BluetoothIn = Convert.ToBoolean(key);

			key = Registry.GetValue(PATH + appName, "DiscoverBluetoothOut", "true");
			if (key != null)
				gs.discover.BluetoothOut = Convert.ToBoolean(key);

			key = Registry.GetValue(PATH + appName, "DiscoverNetwork", "true");
			if (key != null)
				gs.discover.Network = Convert.ToBoolean(key);
			
			key = Registry.GetValue(PATH + appName, "ComPortIn", "");
			if (key != null)
				gs.bluetoothport = key.ToString();			
			
			key = Registry.GetValue(PATH + appName, "InitStrategy", "FindFastest");
			if (key != null)
			{
				switch (key.ToString())
				{
					case "AssumeSelected": gs.initStrategy = InitStrategy.AssumeSelected; break;
					case "Default": gs.initStrategy = InitStrategy.Default; break;
					case "DetectCurrent": gs.initStrategy = InitStrategy.DetectCurrent; break;
					case "FindFastest": gs.initStrategy = InitStrategy.FindFastest; break;
					// Any unrecognised text selects DetectCurrent, not the initStrategy argument.
					default: gs.initStrategy = InitStrategy.DetectCurrent; break;
				}
			}
			
			key = Registry.GetValue(PATH + appName, "Timeout", "10000");
			if (key != null)
				gs.Timeout = Convert.ToInt32(key);
			
			key = Registry.GetValue(PATH + appName, "Baudrate", "9600");
			if (key != null)
				gs.Baudrate = Convert.ToInt32(key);

			return gs;
		}

        /// <summary>
        /// appName is appended directly, so each application reads and writes its own subkey.
        /// </summary>
        static readonly string PATH = @"HKEY_CURRENT_USER\Software\fenveLix\";
    }
}
