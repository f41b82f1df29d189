/*
 * Builds the main window in code around one current Reader kept in _reader. Connect, which also
 * runs once the form is shown, and InterfaceSettings can replace it. Each replacement ends in
 * ReaderChanged, which points the status strip at the new reader and turns the reader-dependent
 * buttons on or off. Tag list actions build a fresh DeviceUtil bound to the current reader on each
 * click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FenveLix;
using LibBtBase;

namespace Quabera
{
	/// <summary>
	/// Main window of the reader tool: toolbar with the reader's jobs, the tag list and a status strip showing the reader
	/// </summary>
	public class MainForm : Form
	{
		GlobalSettings _settings;
		Reader _reader;
		DataGridView dataGridView;
		ToolStripReader toolStripReader;
		ToolStripStatusLabel statusLabel;
		ToolStripProgressBar progressBar;
		ToolStripButton buttonBluetooth;
		/// <summary>
		/// Buttons that need a connected reader; ReaderChanged enables or disables them together.
		/// </summary>
		ToolStripItem[] readerButtons;

		public MainForm()
		{
			Text = Application.ProductName;
			Size = new Size(1000, 500);
			_settings = Program.LoadSettings();

			dataGridView = new DataGridView() { Dock = DockStyle.Fill };
			dataGridView.Columns.Add("number", "No.");
			dataGridView.Columns.Add("value", "Tag value");
			dataGridView.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

			// Starts with no reader; ReaderChanged supplies one after a connect.
			toolStripReader = new ToolStripReader(null);
			toolStripReader.Text = toolStripReader.NotConnectedText;
			statusLabel = new ToolStripStatusLabel() { Spring = true };
			progressBar = new ToolStripProgressBar();
			StatusStrip statusStrip = new StatusStrip();
			statusStrip.Items.AddRange(new ToolStripItem[] { toolStripReader, statusLabel, progressBar });

			// buttonBluetooth is assigned inside the array so that ReaderChanged can also show or
			// hide it.
			readerButtons = new ToolStripItem[] {
				Button("Reader info", Tango.Help, (s, e) => MessageBox.Show(new ReaderInfo(_reader).ToString(), "Reader information")),
				Button("Download", null, (s, e) => TagList().DownloadTagList()),
				Button("Upload", null, (s, e) => TagList().UploadTagList()),
				Button("Scan", null, (s, e) => TagList().ScanforTags()),
				Button("Clear", Tango.Delete, (s, e) => TagList().clearTagbuffer()),
				Button("Export SmartRead", null, (s, e) => ImExport.exportSmartReadConfig(_reader, statusLabel, progressBar)),
				Button("Import SmartRead", Tango.Open, (s, e) => ImExport.importSmartReadConfig(_reader, statusLabel, progressBar)),
				Button("Interface", Tango.Properties, (s, e) => InterfaceSettings()),
				buttonBluetooth = Button("Bluetooth", null, (s, e) => SelectBluetoothDevice()) };
			ToolStrip toolStrip = new ToolStrip() { LayoutStyle = ToolStripLayoutStyle.Flow };
			// Connect and the CSV buttons stay outside readerButtons, so they work without a
			// reader.
			toolStrip.Items.Add(Button("Connect", null, (s, e) => Connect()));
			toolStrip.Items.AddRange(readerButtons);
			toolStrip.Items.Add(Button("Export CSV", null, (s, e) => ImExport.exportToCSV(dataGridView)));
			toolStrip.Items.Add(Button("Import CSV", Tango.Open, (s, e) => ImExport.importFromCSV(dataGridView)));

			Controls.AddRange(new Control[] { dataGridView, toolStrip, statusStrip });
			// Must run after readerButtons and buttonBluetooth exist, so the reader buttons start
			// disabled.
			ReaderChanged();
			Shown += (s, e) => Connect();
		}

		static ToolStripButton Button(string text, Image image, EventHandler click)
		{
			// Buttons without an image show their text only.
			return new ToolStripButton(text, image, click) { DisplayStyle = image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText };
		}

		DeviceUtil TagList()
		{
			// A new DeviceUtil for each action, so it always uses the current _reader.
			return new DeviceUtil(_reader, dataGridView, statusLabel, progressBar);
		}

		/// <summary>
		/// Connect dialog; the settings are saved after a connect
		/// </summary>
		void Connect()
		{
			if (_reader != null)
				_reader.Close(); // frees the port for the dialog
			ConnectionType type = ConnectionType.Unknown;
			// Settings are saved only when the dialog returns a reader; with null the reader
			// buttons are disabled.
			_reader = UiUtil.DisplayConnector(ref type, ref _settings);
			if (_reader != null)
				Program.SaveSettings(_settings);
			ReaderChanged();
		}

		void InterfaceSettings()
		{
			Device device = _reader.Device;
			// The dialog may replace _reader by ref, so ReaderChanged runs afterwards to sync the
			// form.
			InterfaceForm.ShowDialogAndUpdateReader(ref _settings, ref _reader, ref device);
			Program.SaveSettings(_settings);
			ReaderChanged();
		}

		void SelectBluetoothDevice()
		{
			// The status strip is refreshed only when a device was chosen with OK.
			if (new BtSelectForm() { BaseStation = _reader }.ShowDialog(this) == DialogResult.OK)
				toolStripReader.UpdateStatus();
		}

		void ReaderChanged()
		{
			toolStripReader.Reader = _reader;
			if (_reader == null)
				toolStripReader.Text = toolStripReader.NotConnectedText;
			foreach (ToolStripItem button in readerButtons)
				button.Enabled = _reader != null;
			// The Bluetooth button is shown only when the connected reader is a base station.
			buttonBluetooth.Visible = _reader != null && _reader.Bluetooth.IsBaseStation();
		}
	}
}
