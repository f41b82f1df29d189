/*
 * Wraps a connected reader for a WinForms tool: ReaderInfo collects label/value pairs that
 * describe the device, and DeviceUtil moves tag lists between the reader's tag buffer and a
 * DataGridView, reads and writes SmartRead configurations and lets the user pick a device.
 * Instance operations first go through DeviceConnect, which opens the reader with the default init
 * strategy at 9600 and suspends SmartRead when it is not already connected. Long operations update
 * the status label and progress bar and call Application.DoEvents so the form keeps repainting.
 * DisplayConnector is the static entry point that produces the Reader the other members work on.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Quabera;
using System.Threading;
using System.Linq;

namespace FenveLix
{
    /// <summary>
    /// Snapshot of device properties taken once, in the constructor; later changes on the reader
    /// are not reflected until a new instance is built.
    /// </summary>
    public class ReaderInfo
    {
        readonly Reader _reader;

        /// <summary>
        /// Each entry is a two-element array of label and value. It stays empty when the
        /// constructor gets a null reader.
        /// </summary>
        public List<string[]> info = new List<string[]>();

        public ReaderInfo(Reader reader)
        {
            if (reader != null)
            {
                _reader = reader;

                info =Info();
            }
        }

        /// <summary>
        /// Builds the label/value list in a fixed order: name, serial, version, then optional
        /// entries gated by the reader's Supports flags. The outer catch swallows every failure but
        /// still returns r, so entries added before the failing call are kept.
        /// </summary>
        List<string[]> Info()
        {
            List<string[]> r = new List<string[]>(); 

            try
            {
                if (DeviceUtil.DeviceConnect(_reader))
                {
                    var systemInfo = _reader.SystemControl.ReadDeviceInfo();
                    var serialInfo = _reader.SystemControl.ReadSerial();
                    
                    r.Add(new string[2] { "Name", systemInfo.Name });
                    r.Add(new string[2] { "Serial No", serialInfo.Serial.ToString() });
                    r.Add(new string[2] { "SW-Version", systemInfo.Version });

                    if (_reader.Supports.Multiplexer)
                    {
                        r.Add(new string[2] { "Multiplexer status", _reader.PeripheryControl.GetAntennaMuxStatus().ToString() });
                    }
                    // Port configuration entries are appended as returned, after being turned into
                    // a list, so their layout must match the two-element pairs that ToString
                    // indexes.
                    r.AddRange( _reader.PeripheryControl.GetPortConfiguration().ToList());
                    if (_reader.Supports.Tagbuffer)
                    {
                        r.Add(new string[2] { "SW-TagCount", _reader.Tagbuffer.GetItemCount().ToString() });
                    }
                    if (_reader.Supports.SmartRead)
                    {
                        r.Add(new string[2] { "SW-active SmartRead configuration", _reader.SmartRead.QueryConfiguration() });
                    }
                    // The battery entry is optional: any failure in the request or the parse is
                    // ignored and the entry is simply left out.
                    if (_reader.Supports.Function(0xF002))
                    {
                        try
                        {
                            String buf = _reader.StxEtxRequest("F002").Substring(4);
                            // Skips the first four characters of the response and parses the rest
                            // as a 16-bit number, shown with a percent sign.
                            short iVal =  Int16.Parse(_reader.StxEtxRequest("F002").Substring(4));
                            r.Add(new string[2] { "Battery", iVal.ToString() + " %" });
                        }
                        catch (Exception)
                        {
                        }

                    }

                }
            }
            catch
            {
            }
            return r;

        }

        /// <summary>
        /// Renders one "label : value" line per entry, each ending in CRLF; for an empty list the
        /// result is the empty string.
        /// </summary>
        public override string ToString()
        {
            string r = "";

            for (int i = 0; i < info.Count; i++)
            {
                r += info[i][0] + " : " + info[i][1] + "\r\n";
            }
            return r;

        }



    }

    /// <summary>
    /// Instance helper tied to one reader and the grid, status label and progress bar it drives;
    /// static members can be used without an instance.
    /// </summary>
    public class DeviceUtil
    {
        Reader _reader;
        DataGridView _dataGridView1;
        ToolStripLabel _StatusLabelAktion;
        ToolStripProgressBar _ProgressBar1;

        public DeviceUtil(Reader reader, DataGridView dataGridView1, ToolStripLabel StatusLabelAktion, ToolStripProgressBar ProgressBar1)
        {
            if (reader != null)
            {
                _reader = reader;
            }
            // A null label or progress bar is replaced with a fresh control that belongs to no
            // form, so the methods below can set text and values without null checks. The grid
            // gets no such substitute; the ImExport configuration paths pass null for it and use
            // no grid methods.
            if (StatusLabelAktion == null)
            {
                StatusLabelAktion = new ToolStripStatusLabel();
            }
            if (ProgressBar1 == null)
            {
                ProgressBar1 = new ToolStripProgressBar();
            }
            _dataGridView1 = dataGridView1;
            _ProgressBar1 = ProgressBar1;
            _StatusLabelAktion = StatusLabelAktion;

        }
        /// <summary>
        /// Shows the discovery dialog in a loop until a supported reader is opened or the user
        /// cancels. On success the discovery options chosen in the dialog are written back through
        /// discover, connectiontype is set from the chosen device, and the open reader is returned;
        /// every other exit returns null.
        /// </summary>
        public static Reader DisplayConnector(ref Discover discover, ref ConnectionType connectiontype)
        {
            DiscoveryForm discoveryForm;
            DialogResult r;
            Reader reader;
            bool splashflag = true;
            do
            {
                discoveryForm = new DiscoveryForm();
                // The splash appears only on the first showing; after an unsupported reader the
                // dialog is shown again without it.
                if (splashflag)
                {
                    discoveryForm.Splash = true;
                }
                discoveryForm.DiscoverSerial = discover.Serial;
                discoveryForm.DiscoverUsb = discover.Usb;
                discoveryForm.DiscoverBluetooth = discover.BluetoothOut;
                discoveryForm.DiscoverBluetoothIn = false;
                discoveryForm.DiscoverBluetoothDefaultIn = false;
                discoveryForm.DiscoverNetwork = discover.Network;


                discoveryForm.ButtonOptions.Visible = true;
                discoveryForm.initstrategy = InitStrategy.DetectCurrent;

                r = discoveryForm.ShowDialog();

                if (r == System.Windows.Forms.DialogResult.OK)
                {
                    reader = null;


                    // Runs the "please wait" box on its own thread so it can animate while the
                    // Reader constructor blocks; the thread is aborted once the constructor
                    // returns and again in finally for the error paths.
                    Thread tmessagebox = new Thread(new ThreadStart(MessageBoxAsync.Show));
                    try
                    {

                        tmessagebox.Start();
                        System.Windows.Forms.Application.DoEvents();
                        reader = new Reader(discoveryForm.Device, discoveryForm.initstrategy, true, 9600);

                        tmessagebox.Abort();
                        reader.ReadTimeout = 10000;
                        reader.WriteTimeout = 10000;
                        // SmartRead is suspended right after opening, as DeviceConnect also does,
                        // before any further request is sent.
                        reader.SmartRead.Suspend();
                        // A reader lacking function 0x1001 is closed and rejected. Retry re-enters
                        // the loop with r still OK, so the dialog is shown again; Cancel sets r to
                        // Cancel so the loop condition ends it.
                        if (!reader.SystemControl.IsSupportedFunction(0x1001))
                        {
                            reader.Close();
                            reader = null;
                            splashflag = false;
                            connectiontype = ConnectionType.Unknown;

                            DialogResult r2 = MessageBox.Show("Unsupported Reader", "Error!", MessageBoxButtons.RetryCancel, MessageBoxIcon.Hand);

                            if (r2 == DialogResult.Cancel)
                                r = System.Windows.Forms.DialogResult.Cancel;

                            continue;

                        }

                        // Copies the options back only on success, so a cancelled or failed
                        // attempt leaves the caller's discover settings as they were.
                        discover.Serial = discoveryForm.DiscoverSerial;
                        discover.Usb = discoveryForm.DiscoverUsb;
                        discover.BluetoothOut = discoveryForm.DiscoverBluetooth;
                        discover.BluetoothIn = discoveryForm.DiscoverBluetoothIn;
                        discover.BluetoothDefaultIn = discoveryForm.DiscoverBluetoothDefaultIn;
                        discover.Network = discoveryForm.DiscoverNetwork;
                        connectiontype = discoveryForm.Device.Type;
                        return reader;

                    }
                    catch (System.IO.IOException e)
                    {
                        STTMessageBox.Show("Error opening connection", "Details:\r\n" + e.Message, Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        if (reader != null) reader.Close();
                        return null;
                    }
                    catch (Exception e)
                    {
                        STTMessageBox.Show("Error connecting device", "Details:\r\n" + e.Message, Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        if (reader != null) reader.Close();
                        return null;
                    }
                    finally
                    {
                        tmessagebox.Abort();
                        discoveryForm.Dispose();
                    }

                }
            }
            while (r != System.Windows.Forms.DialogResult.Cancel);

            discoveryForm.Dispose();
            return null;

        }

        /// <summary>
        /// Progress box shown while a connection is being opened. Its Show method never returns by
        /// itself; it ends only when the thread running it is aborted.
        /// </summary>
        private class MessageBoxAsync
        {

            public static void Show()
            {

                STTMessageBox r = STTMessageBox.ShowInfo("Connecting reader\r\nPlease wait...", "", Application.ProductName, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.FormStartPosition.CenterScreen, true);
                Application.DoEvents();
                while (true)
                {
                    // Steps the bar every 200 ms and wraps it to 0 once it reaches 100, so the bar
                    // keeps cycling for as long as the connection attempt takes.
                    r.progressBar1.PerformStep();
                    if (r.progressBar1.Value >= 100)
                        r.progressBar1.Value = 0;
                    System.Threading.Thread.Sleep(200);
                };

            }
        }

        public string Name()
        {
            return Name(_reader);
        }

        /// <summary>
        /// Returns the device name, or an empty string when the reader cannot be connected.
        /// </summary>
        public static string Name(Reader reader)
        {
            string r = "";

            if (DeviceConnect(reader))
            {
                DeviceInfo devinfo = reader.SystemControl.ReadDeviceInfo();
                r = devinfo.Name;
            }
            return r;
        }

        /// <summary>
        /// Same pattern as Name, returning the version text from the same device info request.
        /// </summary>
        public static string Version(Reader reader)
        {
            string r = "";

            if (DeviceConnect(reader))

            {
                DeviceInfo devinfo = reader.SystemControl.ReadDeviceInfo();
                r = devinfo.Version;
            }
            return r;
        }

        public string Version()
        {
            return Version(_reader);
        }

        /// <summary>
        /// Replaces the grid contents with the reader's tag buffer: one row per item, numbered from
        /// 1, with the first two characters of each stored item removed. The progress bar maximum
        /// is set to the item count and restored to 100 at the end.
        /// </summary>
        public void DownloadTagList()
        {
            if (DeviceConnect())

            {
                _ProgressBar1.Value = 0;
                _dataGridView1.Rows.Clear();
                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();
                // DeviceConnect already tried to open the reader, so this check only guards
                // against the connection having dropped since.
                if (_reader.IsConnected)
                {
                    var count = _reader.Tagbuffer.GetItemCount();
                    _ProgressBar1.Maximum = count;
                    _dataGridView1.SuspendLayout();
                    for (ushort i = 0; i < count; i++)
                    {
                        _dataGridView1.Rows.Add(i + 1, _reader.Tagbuffer.ReadItem(i).Substring(2));
                        _ProgressBar1.Increment(1);
                        Application.DoEvents();
                    }
                    _dataGridView1.ResumeLayout();
                    _ProgressBar1.Value = 0;
                    _ProgressBar1.Maximum = 100;
                    _StatusLabelAktion.Text = " ";
                }
            }
        }
        /// <summary>
        /// Writes column 1 of every grid row into the reader's tag buffer after clearing it, then
        /// freezes the buffer. The user is asked to confirm only when the reader already holds
        /// items; with zero items the upload goes ahead without a prompt.
        /// </summary>
        public void UploadTagList()
        {
            if (DeviceConnect())

            {
                _ProgressBar1.Value = 0;
                // The type byte passed with each item defaults to 0xF0 and is overridden by the
                // supported tag types. The Iso15693 check comes last, so a reader supporting both
                // types gets 0x43.
                byte tagtype = 0xF0;

                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();
                if (_reader.IsConnected)
                {

                    var supportedTagTypes = _reader.SystemControl.GetSupportedTagTypes();
                    if ((supportedTagTypes & TagType.Gen2) == TagType.Gen2)
                    {
                        tagtype = 0xA0;
                    }
                    if ((supportedTagTypes & TagType.Iso15693) == TagType.Iso15693)
                    {
                        tagtype = 0x43;
                    }

                    var count = _reader.Tagbuffer.GetItemCount();
                    _ProgressBar1.Maximum = count;
                    DialogResult dialogResult = DialogResult.Yes;
                    if (count > 0)
                    {
                        dialogResult = MessageBox.Show("The reader has stored " + count + " items.\r\nDo you want to override ?\r\nAll exisisting items in the reader will be cleared!", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    }

                    if (dialogResult == System.Windows.Forms.DialogResult.Yes)
                    {
                        _reader.Tagbuffer.Clear();
                        foreach (DataGridViewRow row in _dataGridView1.Rows)
                        {
                            if (row.Cells[1].Value != null)
                            {
                                String tagval = row.Cells[1].Value.ToString();
                                // Odd-length values get a leading zero so the string has whole
                                // byte pairs, e.g. "ABC" becomes "0ABC".
                                if ((tagval.Length % 2) == 1)
                                {
                                    tagval = "0" + tagval;
                                }

                                _reader.Tagbuffer.AddItem(tagtype, tagval);
                            }
                            // The progress bar advances for every row, including rows whose value
                            // cell is empty and were skipped.
                            _ProgressBar1.Increment(1);
                            Application.DoEvents();
                        }
                        _reader.Tagbuffer.Freeze();
                    }
                }
                _StatusLabelAktion.Text = " ";
                _ProgressBar1.Value = 0;
                _ProgressBar1.Maximum = 100;
            }
        }

        /// <summary>
        /// Sends a configuration string to SmartRead and returns its result; returns false without
        /// sending when the reader cannot be connected. The second DeviceConnect re-checks the
        /// connection after DoEvents has let the UI run.
        /// </summary>
        public bool setSmartReadConfig(string buf)
        {
            bool res = false;
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();
                if (DeviceConnect())
                {
                    res = _reader.SmartRead.SetConfiguration(buf);
                }
                _StatusLabelAktion.Text = " ";
            }
            return res;
        }
        /// <summary>
        /// Overload that passes the configuration as a list of lines; used for the line-based
        /// configuration import.
        /// </summary>
        public bool setSmartReadConfig(List<string> buf)
        {
            bool res = false;
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();
                if (DeviceConnect())
                {
                    res = _reader.SmartRead.SetConfiguration(buf);
                }
                _StatusLabelAktion.Text = " ";
            }
            return res;
        }

        /// <summary>
        /// Reads a SmartRead configuration; an empty cfgname is passed through as is. Returns an
        /// empty string when the reader cannot be connected.
        /// </summary>
        public string getSmartReadConfig(string cfgname = "")
        {
            string res = "";
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                _StatusLabelAktion.Text = "loading ...";
                Application.DoEvents();
                if (DeviceConnect())
                {
                    res = _reader.SmartRead.GetConfiguration(cfgname);
                }
                _StatusLabelAktion.Text = " ";
            }
            return res;


        }

        /// <summary>
        /// Returns the configuration names the reader reports, or null when it cannot be connected;
        /// callers must handle both null and an empty array.
        /// </summary>
        public string[] GetConfigurations()
        {
            if (DeviceConnect())
            {
                return _reader.SmartRead.GetConfigurations();
            }
            return null;

        }
        /// <summary>
        /// Runs an inventory for each supported tag type, Gen2 first and then Iso15693, merges the
        /// results, and adds each value not yet in grid column 1 as a row marked "new". Existing
        /// rows are never removed.
        /// </summary>
        public void ScanforTags()

        {
            if (DeviceConnect())
            {
                _ProgressBar1.Value = 0;
                string[] buf = new string[0];

                _StatusLabelAktion.Text = "scanning ...";
                Application.DoEvents();
                if (_reader.IsConnected)
                {

                    var supportedTagTypes = _reader.SystemControl.GetSupportedTagTypes();

                    if ((supportedTagTypes & TagType.Gen2) == TagType.Gen2)
                    {
                        buf = _reader.Gen2.CreateAndGetInventory(false , true).ToStringArray();
                    }


                    if ((supportedTagTypes & TagType.Iso15693) == TagType.Iso15693)
                    {
                        Inventory inventory = _reader.Iso15693.CreateAndGetInventory(false , true, InventoryGetMode.Uid);
                        List<string> b = new List<string>(buf);

                        foreach (Tag tag in inventory)
                        {
                            b.Add(tag.ToString());
                        }
                        buf = b.ToArray();
                    }


                    // The duplicate check searches the grid, which already holds rows added
                    // earlier in this loop, so a value reported twice in one scan is added only
                    // once.
                    foreach (string tagval in buf)
                    {
                        bool gefunden = false;
                        foreach (DataGridViewRow row in _dataGridView1.Rows)
                        {
                            if (row.Cells[1].Value != null)
                                if (row.Cells[1].Value.Equals(tagval))
                                {
                                    gefunden = true;
                                }
                        }
                        if (!gefunden)
                        {
                            this._dataGridView1.Rows.Add("new", tagval);
                        }

                    }

                    _StatusLabelAktion.Text = " ";
                }

            }
        }
        /// <summary>
        /// Attempts to connect and reports the state afterwards.
        /// </summary>
        public bool DeviceConnect()
        {
            DeviceConnect(_reader); 
            return _reader.IsConnected;
        }

        /// <summary>
        /// Opens a closed reader with the default init strategy at 9600 and suspends SmartRead; an
        /// already connected reader is left untouched. Exceptions from Open reach the caller.
        /// </summary>
        public static bool DeviceConnect(Reader reader)
        {
            if (!reader.IsConnected)
            {
                reader.Open(InitStrategy.Default, 9600);
                reader.SmartRead.Suspend();
            }
            return reader.IsConnected;
        }
        /// <summary>
        /// Clears the reader's tag buffer, asking for confirmation only when it holds items; with
        /// zero items Clear runs without a prompt.
        /// </summary>
        public void clearTagbuffer()
        {
            if (DeviceConnect())
            {
                var count = _reader.Tagbuffer.GetItemCount();
                DialogResult dialogResult = DialogResult.Yes;
                if (count > 0)
                {
                    dialogResult = MessageBox.Show("The reader has stored " + count + " items.\r\nDo you want to delete them ?\r\nAll exisisting items in the reader will be cleared!", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                }
                if (dialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    _reader.Tagbuffer.Clear();
                }
            }
        }
        /// <summary>
        /// Returns a two-element array: device ID and a six-character text, both cut from the
        /// response at fixed offsets; both stay empty when the reader cannot be connected.
        /// </summary>
        public string[] getPageHeader()
        {
            string[] buf = new string[2] { "", "" };
            string resp = "";

            if (DeviceConnect())
            {
                try
                {
                    resp = _reader.StxEtxRequest("E028c");
                }
                catch (StxEtxException b)
                {
                    // Only "function not supported" triggers the fallback request; any other
                    // reader error is rethrown to the caller.
                    if (b.Code == StxEtxError.FunctionNotSupported)
                    {
                        resp = _reader.StxEtxRequest("E018c");
                    }
                    else
                        throw;

                }

                // Takes 4 characters from offset 46 (0x2e) as the device ID, then 12 hex
                // characters from offset 60 (0x3c), decoded to 6 bytes and read as ASCII. A
                // response shorter than 72 characters makes Substring throw.
                buf[0] = resp.Substring(0x2e, 4); //Device ID;
                byte[] bufA = ImExport.HexToBytes(resp.Substring(0x3c, 12));
                buf[1] = System.Text.Encoding.ASCII.GetString(bufA);
            }
            return buf;
        }
        public bool SupportsFunction(ushort funktionnr)
        {
            return _reader.Supports.Function(funktionnr);
        }

        /// <summary>
        /// Builds a modal list box of the reader's configuration names and returns the selected
        /// one. Returns an empty string when there are no configurations, the reader is not
        /// connected, or the user cancels; the first entry is preselected so OK always has a
        /// selection.
        /// </summary>
        public string MessageBoxSelectSmartReadConig()
        {
            System.Windows.Forms.Form dlg = new System.Windows.Forms.Form();
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.MinimizeBox = dlg.MaximizeBox = false;
            dlg.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            dlg.Text = "Export Configuration";
            System.Windows.Forms.Panel pan = new System.Windows.Forms.Panel();
            pan.Dock = DockStyle.Bottom;


            Label lbl = new Label();
            lbl.Text = "Please select one configuration: ";
            lbl.Dock = DockStyle.Top;
            lbl.BackColor = System.Drawing.SystemColors.ActiveBorder;
            lbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            System.Windows.Forms.Button btn2 = new System.Windows.Forms.Button();
            btn2.Text = "Cancel";
            btn2.Dock = DockStyle.Right;
            btn2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            pan.Controls.Add(btn2);
            System.Windows.Forms.Button btn1 = new System.Windows.Forms.Button();
            btn1.Text = "OK";
            btn1.Dock = DockStyle.Right;
            btn1.DialogResult = System.Windows.Forms.DialogResult.OK;
            pan.Height = btn1.Height + 2;
            pan.Controls.Add(btn1);
            string[] cfgs = GetConfigurations();
            if (cfgs == null || cfgs.Length == 0)
                return "";
            System.Windows.Forms.ListBox listBox1 = new System.Windows.Forms.ListBox();
            foreach (string s in cfgs)
            {
                listBox1.Items.Add(s);
            }
            listBox1.SelectedIndex = 0;

            listBox1.AutoSize = true;
            listBox1.Dock = DockStyle.Fill;
            // The dialog width follows the prompt label's preferred width and the height adds up
            // the label, list and button heights plus a fixed margin.
            dlg.Width = lbl.PreferredWidth + lbl.Margin.Left + lbl.Margin.Left+20;

            dlg.Height = lbl.PreferredHeight + listBox1.PreferredHeight + btn1.PreferredSize.Height + 60;


            dlg.Controls.Add(pan);
            dlg.Controls.Add(listBox1);
            dlg.Controls.Add(lbl);
            int width;
            // The two buttons each take half of the bottom panel's width.
            btn1.Width = width = pan.Width / 2;
            btn2.Width = width;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                return listBox1.SelectedItem.ToString();
            }
            else
                return "";
        }



    }

}
