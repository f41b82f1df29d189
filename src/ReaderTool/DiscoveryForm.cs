/*
 * Builds a modal connect dialog in code and fills its device list, on Shown and on Refresh, by
 * calling Reader.GetPorts once for each checked kind of connection. Each check box carries its
 * ConnectionType in Tag, so Search needs no mapping of its own. The caller sets up and reads the
 * dialog through the Discover properties, initstrategy and Device, which map straight onto the
 * controls. It can also reveal the public Terminal, Abort and Options controls. Each button closes
 * the dialog through its DialogResult value.
 */
using System;
using System.Windows.Forms;

namespace Quabera
{
	/// <summary>
	/// Connect dialog: lists the readers that Reader.GetPorts finds for the checked kinds of connection.
	/// OK (DialogResult.OK) and Terminal (DialogResult.Yes) take the selected Device, Cancel and Abort give DialogResult.Cancel and DialogResult.Abort.
	/// </summary>
	public class DiscoveryForm : Form
	{
		// display names of the init strategies by InitStrategy value
		static readonly string[] InitStrategyNames = { "Default", "Assume Selected", "Detect Current", "Find Fastest" };

		ListBox listBoxDevices;
		Panel panelOptions;
		CheckBox checkBoxSerial, checkBoxUsb, checkBoxBluetooth, checkBoxBluetoothIn, checkBoxBluetoothDefaultIn, checkBoxNetwork;
		Button buttonOK, buttonCancel, buttonRefresh;

		public Button ButtonOptions, ButtonTerminal, ButtonAbort;
		public CheckedListBox checkedListBoxInitStrategy;
		public ComboBox ComboBoxBaudrate;

		/// <summary>
		/// Shows "Searching ..." while the dialog searches for readers
		/// </summary>
		public bool Splash;

		/// <summary>
		/// Each Discover property reads and writes the Checked state of one check box, so setting
		/// it before ShowDialog decides what the first search covers.
		/// </summary>
		public bool DiscoverSerial { get { return checkBoxSerial.Checked; } set { checkBoxSerial.Checked = value; } }
		public bool DiscoverUsb { get { return checkBoxUsb.Checked; } set { checkBoxUsb.Checked = value; } }
		public bool DiscoverBluetooth { get { return checkBoxBluetooth.Checked; } set { checkBoxBluetooth.Checked = value; } }
		public bool DiscoverBluetoothIn { get { return checkBoxBluetoothIn.Checked; } set { checkBoxBluetoothIn.Checked = value; } }
		public bool DiscoverBluetoothDefaultIn { get { return checkBoxBluetoothDefaultIn.Checked; } set { checkBoxBluetoothDefaultIn.Checked = value; } }
		public bool DiscoverNetwork { get { return checkBoxNetwork.Checked; } set { checkBoxNetwork.Checked = value; } }

		/// <summary>
		/// The checked init strategy (Default when none is checked)
		/// </summary>
		public InitStrategy initstrategy
		{
			get
			{
				// Looks up the text of the first checked item in InitStrategyNames, whose order
				// gives the enum values, not in the list's own display order: "Detect Current"
				// checked gives index 2 and so (InitStrategy)2. No checked item or an unknown text
				// gives Default.
				int index = checkedListBoxInitStrategy.CheckedItems.Count > 0 ? Array.IndexOf(InitStrategyNames, checkedListBoxInitStrategy.CheckedItems[0]) : -1;
				return index < 0 ? InitStrategy.Default : (InitStrategy)index;
			}
			set
			{
				// Checks only the item whose text is the name for value and unchecks the rest; a
				// value beyond the names array unchecks every item, so the getter then returns
				// Default.
				for (int i = 0; i < checkedListBoxInitStrategy.Items.Count; i++)
					checkedListBoxInitStrategy.SetItemChecked(i, (int)value < InitStrategyNames.Length && checkedListBoxInitStrategy.Items[i].Equals(InitStrategyNames[(int)value]));
			}
		}

		/// <summary>
		/// The selected reader
		/// </summary>
		public Device Device { get { return listBoxDevices.SelectedItem as Device; } }

		public DiscoveryForm()
		{
			Text = "Connect to reader";
			Size = new System.Drawing.Size(520, 360);
			StartPosition = FormStartPosition.CenterParent;

			listBoxDevices = new ListBox() { Name = "listBoxDevices", Dock = DockStyle.Fill };
			// OK and Terminal are enabled only while the selected item is a Device, so neither can
			// close the dialog without a choice.
			listBoxDevices.SelectedIndexChanged += (s, e) => buttonOK.Enabled = ButtonTerminal.Enabled = Device != null;

			// The ConnectionType kept in Tag is what Search passes to Reader.GetPorts.
			checkBoxSerial = new CheckBox() { Text = "Serial", Tag = ConnectionType.Serial };
			checkBoxUsb = new CheckBox() { Text = "USB", Tag = ConnectionType.Usb };
			checkBoxBluetooth = new CheckBox() { Text = "Bluetooth", Tag = ConnectionType.Bluetooth };
			checkBoxBluetoothIn = new CheckBox() { Text = "Bluetooth in", Tag = ConnectionType.BluetoothIn };
			checkBoxBluetoothDefaultIn = new CheckBox() { Text = "Bluetooth default in", Tag = ConnectionType.BluetoothDefaultIn, AutoSize = true };
			checkBoxNetwork = new CheckBox() { Text = "Network", Tag = ConnectionType.TcpIp };
			checkedListBoxInitStrategy = new CheckedListBox() { CheckOnClick = true, Height = 70 };
			checkedListBoxInitStrategy.Items.AddRange(new object[] { "Assume Selected", "Default", "Detect Current", "Find Fastest" });
			checkedListBoxInitStrategy.ItemCheck += (s, e) =>
			{
				// ItemCheck fires before the new state applies; unchecking every other item keeps
				// at most one checked, so the getter's CheckedItems[0] is the single choice. The
				// nested unchecks raise ItemCheck again with Unchecked, which this test ignores.
				if (e.NewValue == CheckState.Checked)
					for (int i = 0; i < checkedListBoxInitStrategy.Items.Count; i++)
						if (i != e.Index)
							checkedListBoxInitStrategy.SetItemChecked(i, false);
			};
			ComboBoxBaudrate = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList };
			ComboBoxBaudrate.Items.AddRange(new object[] { "4800", "9600", "14400", "19200", "28800", "38400", "57600", "115200", "230400" });
			// The selected text must be one of the items just added, here 9600.
			ComboBoxBaudrate.SelectedItem = "9600";
			FlowLayoutPanel options = new FlowLayoutPanel() { Dock = DockStyle.Fill };
			options.Controls.AddRange(new Control[] { checkBoxSerial, checkBoxUsb, checkBoxBluetooth, checkBoxBluetoothIn, checkBoxBluetoothDefaultIn, checkBoxNetwork,
				checkedListBoxInitStrategy, new Label() { Text = "Baud rate", AutoSize = true }, ComboBoxBaudrate });
			// The options stay hidden until the Options button toggles them.
			panelOptions = new Panel() { Dock = DockStyle.Bottom, Height = 140, Visible = false };
			panelOptions.Controls.Add(options);

			buttonCancel = new Button() { Text = "Cancel", DialogResult = DialogResult.Cancel };
			buttonOK = new Button() { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };
			// Terminal and Abort start hidden and are public so that a caller can offer them.
			ButtonTerminal = new Button() { Text = "Terminal", DialogResult = DialogResult.Yes, Enabled = false, Visible = false };
			ButtonAbort = new Button() { Text = "Abort", DialogResult = DialogResult.Abort, Visible = false };
			ButtonOptions = new Button() { Text = "Options" };
			ButtonOptions.Click += (s, e) => panelOptions.Visible = !panelOptions.Visible;
			buttonRefresh = new Button() { Text = "Refresh" };
			buttonRefresh.Click += (s, e) => Search();
			FlowLayoutPanel buttons = new FlowLayoutPanel() { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.AddRange(new Control[] { buttonCancel, buttonOK, ButtonTerminal, ButtonAbort, ButtonOptions, buttonRefresh });

			Controls.AddRange(new Control[] { listBoxDevices, panelOptions, buttons });
			// Enter acts as OK and Escape as Cancel.
			AcceptButton = buttonOK;
			CancelButton = buttonCancel;
			// Searching on Shown lets the dialog appear before the possibly slow search starts.
			Shown += (s, e) => Search();
		}

		/// <summary>
		/// Lists the readers found for the checked kinds; a kind that cannot be searched here does not stop the others
		/// </summary>
		void Search()
		{
			// The splash box appears only when Splash is set and is closed after the search.
			STTMessageBox splash = Splash ? STTMessageBox.ShowInfo("Searching for readers ...", "", Text, MessageBoxIcon.Information, FormStartPosition.CenterScreen) : null;
			Cursor = Cursors.WaitCursor;
			// Clearing first makes Refresh replace the earlier results rather than add to them.
			listBoxDevices.Items.Clear();
			foreach (CheckBox kind in new[] { checkBoxSerial, checkBoxUsb, checkBoxBluetooth, checkBoxBluetoothIn, checkBoxBluetoothDefaultIn, checkBoxNetwork })
			{
				try
				{
					// Unchecked kinds are skipped inside the try, so each checked kind is searched
					// on its own.
					if (kind.Checked)
						listBoxDevices.Items.AddRange(Reader.GetPorts((ConnectionType)kind.Tag));
				}
				catch (Exception)
				{
				}
			}
			// Selecting the first device raises SelectedIndexChanged, which enables OK and
			// Terminal.
			if (listBoxDevices.Items.Count > 0)
				listBoxDevices.SelectedIndex = 0;
			Cursor = Cursors.Default;
			if (splash != null)
				splash.Close();
		}
	}
}
