/*
 * Lets the user pick a Bluetooth device found through a Reader, connects to it, and then closes
 * the dialog with OK. A search runs when the form is first shown and again on Refresh. Searching
 * and connecting both run on a BackgroundWorker, and the completion handler runs on the UI thread,
 * where it fills the list or closes the dialog. While work runs, SetBusy shows a centered picture
 * and disables the whole button and list panel. BaseStation is handed to GetBtDevices when
 * searching, and its SmartRead is suspended after connecting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Quabera;

namespace LibBtBase {
    public partial class BtSelectForm : Form {
        /// <summary>
        /// Set from the list selection. The `as` cast makes it null when nothing is selected, and
        /// then Connect closes with OK without connecting.
        /// </summary>
        private BtDevice _btdevice;
        private Reader _reader;
        /// <summary>
        /// A new worker is created for each search or connect. The buttons that start one sit
        /// inside the panel that SetBusy disables, so they cannot start a second operation while
        /// one runs.
        /// </summary>
        private BackgroundWorker _worker;
        /// <summary>
        /// WorkerSearch writes this on the worker thread. SearchFinshed reads it on the UI thread
        /// only after the worker has completed.
        /// </summary>
        private List<BtDevice> _btdevices;

        public BtSelectForm() {
            InitializeComponent();
            // Centers the busy picture in the client area, and Resize repeats this. For example, a
            // 384x261 client area and a 40x40 picture give Left 172 and Top 110, since integer
            // division drops the half.
            pictureBox.Left = (this.ClientRectangle.Width - pictureBox.Width) / 2;
            pictureBox.Top = (this.ClientRectangle.Height - pictureBox.Height) / 2;
        }

        public Reader BaseStation {
            get {
                return _reader;
            }
            set {
                _reader = value;
            }
        }

        public BtDevice Device {
            get {
                return _btdevice;
            }
        }

        private void CancelButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// With a device selected, the work runs in the background and ConnectFinshed closes the
        /// form. Otherwise the form closes with OK at once, and Device stays null.
        /// </summary>
        private void ConnectButton_Click(object sender, EventArgs e) {
            if (_btdevice != null) {
                SetBusy(true);
                _worker = new BackgroundWorker();
                _worker.DoWork += new DoWorkEventHandler(WorkerConnect);
                _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ConnectFinshed);
                _worker.RunWorkerAsync();
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Runs on the worker thread. If Connect throws, the exception reaches ConnectFinshed as
        /// e.Error and SmartRead is not suspended.
        /// </summary>
        private void WorkerConnect(object sender, DoWorkEventArgs e) {
            _btdevice.Connect();
            _reader.SmartRead.Suspend();
        }

        /// <summary>
        /// On failure the form stays open with its controls re-enabled, so the user can pick again
        /// or cancel.
        /// </summary>
        private void ConnectFinshed(object sender, RunWorkerCompletedEventArgs e) {
            SetBusy(false);
            if (e.Error != null) {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void DeviceList_SelectedIndexChanged(object sender, EventArgs e) {
            _btdevice = DeviceList.SelectedItem as BtDevice;
        }

        private void SearchDevices() {
            SetBusy(true);
            DeviceList.Items.Clear();
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(WorkerSearch);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SearchFinshed);
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// The list was cleared before the worker started, so after an error it stays empty.
        /// Selecting index 0 raises SelectedIndexChanged, which sets _btdevice, so Connect works
        /// without a click.
        /// </summary>
        private void SearchFinshed(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Error != null) {
                SetBusy(false);
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            foreach (BtDevice device in _btdevices) {
                DeviceList.Items.Add(device);
            }
            if (DeviceList.Items.Count > 0) {
                DeviceList.SelectedIndex = 0;
            }
            SetBusy(false);
        }

        private void WorkerSearch(object sender, DoWorkEventArgs e) {
            _btdevices = BtDevice.GetBtDevices(_reader);
        }

        private void SetBusy(bool busy) {
            pictureBox.Visible = busy;
            tableLayoutPanel1.Enabled = !busy;
        }

        private void RefreshButton_Click(object sender, EventArgs e) {
            SearchDevices();
        }

        private void BtSelectForm_Resize(object sender, EventArgs e) {
            pictureBox.Left = (this.ClientRectangle.Width - pictureBox.Width) / 2;
            pictureBox.Top = (this.ClientRectangle.Height - pictureBox.Height) / 2;
        }

        private void BtSelectForm_Shown(object sender, EventArgs e) {
            SearchDevices();
        }
    }
}
