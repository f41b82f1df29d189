/*
 * Drives the reader tool's forms and helpers against FakeReader on one long-lived UI thread. Ui
 * posts a test's body to Host's thread, where the body opens modal dialogs. Meanwhile a Windows
 * Forms timer on the same thread offers each visible form to the step at the head of a queue. A
 * step returns true once it has acted, usually by posting a button click, and is then removed, so
 * dialogs must appear in the listed order. Steps capture values into locals, and after Ui returns
 * the test asserts on them and on FakeReader.Requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FenveLix;
using LibBtBase;
using Quabera;
using Quabera.Tests;
using Xunit;

/// <summary>
/// The reader tool's jobs through its real classes, against a reader stand-in on 127.0.0.1.
/// Modal dialogs are answered by steps that a timer on the UI thread runs in turn.
/// </summary>
public class ReaderToolTests
{
	/// <summary>
	/// The same device-info line Trace uses; each FakeReader here starts with it so that a Reader
	/// can open.
	/// </summary>
	const string Init = "102D\t102DSIL9300/1.05/INTF";

	// what InterfaceForm reads: RS232, USB, Ethernet, Bluetooth, WLAN; USB CDC + HID; 9600 baud; 192.168.0.100/24; WiFi station on DemoNet
	static readonly string[] InterfaceLines = { Init, "102906\t1029001F", "102905\t10290003", "102A01\t102A2580", "102A28\t102A0002", "102A31\t102A0000",
		"102A0E\t102AC0A8", "102A0F\t102A0064", "102A10\t102AFFFF", "102A11\t102AFF00", "102A12\t102AC0A8", "102A13\t102A0001", "102A14\t102A2711",
		"10A003\t10A002", "10A001\t10A0DemoNet" };

	[Fact]
	public void A_ConnectDialogConnectsAndCancelLeavesUnconnected()
	{
		using (FakeReader fake = new FakeReader(Init))
		{
			// All discovery kinds are off, so the connect dialog searches nothing and lists only
			// what the Connect step adds.
			GlobalSettings gs = new GlobalSettings() { discover = new Quabera.Discover() { Usb = false, BluetoothOut = false, Network = false } };
			Reader cancelled = null;
			ToolStripReader status = null;
			Ui(() =>
			{
				ConnectionType type = ConnectionType.Unknown;
				// The first dialog is cancelled and gives null; the second is accepted, with the
				// same type and settings passed by reference.
				cancelled = UiUtil.DisplayConnector(ref type, ref gs);
				status = new ToolStripReader(null) { Reader = UiUtil.DisplayConnector(ref type, ref gs) };
			}, Connect(fake, "Cancel"), Connect(fake, "OK"));
			Assert.Null(cancelled);
			Assert.Equal("Connected to SIL9300 (v1.05)", status.Text);
			// Accepting the dialog stores the chosen port in gs.bluetoothport, even over TCP.
			Assert.Equal(fake.Address, gs.bluetoothport);
		}
	}

	[Fact]
	public void B_ReaderInfoShowsNameSerialVersionPortsAndTagCount()
	{
		// "1003" answers 00 for 200C, 1076 and F002 and 01 for 1080, so the tag count comes from
		// the "1080" answer, 0002, and is shown as SW-TagCount.
		using (FakeReader fake = new FakeReader(Init, "1019\t101922490042", "1003200C\t100300", "1026\t10260202010402006400C8",
			"10031080\t100301", "1080\t10800002", "10031076\t100300", "1003F002\t100300"))
		{
			string info = new ReaderInfo(fake.Open()).ToString();
			// Contains checks substrings only, so other lines and their order do not matter.
			foreach (string line in new[] { "Name : SIL9300", "Serial No : 42", "SW-Version : 1.05", "NoAntennas : 4", "MilliwatPerPWRStep : 100;200;", "SW-TagCount : 2" })
				Assert.Contains(line, info);
		}
	}

	[Fact]
	public void C_TagListDownloadScanUploadAndClear()
	{
		// Downloaded items carry the two digits A0 before the value, which the grid drops. The
		// "6F3F" answer holds two Gen2 ids with their PC word, and "6C24" holds one ISO id.
		using (FakeReader fake = new FakeReader(Init, "1080\t10800002", "10810000\t1081A0E20000112233445566778899", "10810001\t1081A0E200001122334455667788AA",
			"1004\t100400040800", "6F3FSR\t6F3F0000023000E200001122334455667788AA3000E200001122334455667788BB",
			"6C24SRI\t6C24000001E004010012345678", "1083\t1083", "1082*\t1082", "1084\t1084"))
		{
			Reader reader = fake.Open();
			DataGridView grid = null;
			// Two message boxes come up during these calls; the first is answered Yes and the
			// second No.
			Ui(() =>
			{
				grid = Grid();
				DeviceUtil device = new DeviceUtil(reader, grid, new ToolStripStatusLabel(), new ToolStripProgressBar());
				device.DownloadTagList();
				device.ScanforTags();
				// The second scan finds the same tags again, yet the expected rows show each one
				// only once.
				device.ScanforTags();
				device.UploadTagList();
				device.clearTagbuffer();
			}, Box("Yes"), Box("No"));
			// Downloaded rows keep their numbers 1 and 2. Scanned tags are marked "new" and are
			// not matched against downloaded ids, which lack the PC word.
			Assert.Equal(new[] { "1|E20000112233445566778899", "2|E200001122334455667788AA", "new|3000E200001122334455667788AA", "new|3000E200001122334455667788BB",
				"new|E004010012345678" }, Rows(grid));
			// From "1083" on, each grid row is sent in grid order as "1082" with 43 before its
			// value, followed by "1084" and then "1080".
			Assert.Equal(new[] { "1083", "108243E20000112233445566778899", "108243E200001122334455667788AA", "1082433000E200001122334455667788AA",
				"1082433000E200001122334455667788BB", "108243E004010012345678", "1084", "1080" }, fake.Requests.SkipWhile(r => r != "1083"));
		}
	}

	[Fact]
	public void D_CsvExportAndImport()
	{
		// A fresh file name in the temp folder; both file-dialog steps enter it as the path.
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
		DataGridView grid = null;
		string[] exported = null;
		Ui(() =>
		{
			grid = Grid();
			grid.Rows.Add(1, "E20000112233445566778899");
			grid.Rows.Add(2, "E200001122334455667788AA");
			// Export writes only the value column, one line per row, as the first assertion
			// checks.
			ImExport.exportToCSV(grid);
			exported = File.ReadAllLines(path);
			grid.Rows.Clear();
			// Import reads the values back, and the rows are numbered again from 1.
			ImExport.importFromCSV(grid);
		}, FileDialog(path), FileDialog(path));
		File.Delete(path);
		Assert.Equal(new[] { "E20000112233445566778899", "E200001122334455667788AA" }, exported);
		Assert.Equal(new[] { "1|E20000112233445566778899", "2|E200001122334455667788AA" }, Rows(grid));
	}

	[Fact]
	public void E_SmartReadExportAndImport()
	{
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".srp");
		// The "E028C" answer holds the type digits 9300 and, at its end, the hex-encoded name that
		// the Name line shows.
		using (FakeReader fake = new FakeReader(Init, "10031068\t100301", "1068\t10680102030405060708",
			"E028C\tE028" + new string('0', 42) + "9300" + new string('0', 10) + "53494C393330", "1069*\t106900"))
		{
			Reader reader = fake.Open();
			string[] exported = null;
			// The steps answer the save dialog, the open dialog and then the import's two message
			// boxes, with Yes and OK.
			Ui(() =>
			{
				ImExport.exportSmartReadConfig(reader, new ToolStripStatusLabel(), new ToolStripProgressBar());
				exported = File.ReadAllLines(path);
				ImExport.importSmartReadConfig(reader, new ToolStripStatusLabel(), new ToolStripProgressBar());
			}, FileDialog(path), FileDialog(path), Box("Yes"), Box("OK"));
			File.Delete(path);
			Assert.Equal(new[] { "SmartProfile", "Version: 1", "Type: 9300", "Name: SIL9300", "Firmware: 1.05", "Data: 0102030405060708",
				"CRC: " + ImExport.ComputeChecksum(ImExport.StringToBytes("0102030405060708")).ToString("X4") }, exported);
			// Import writes the eight data bytes in chunks of four: "1069", then offset and length
			// as four hex digits each, then the bytes.
			Assert.Equal(new[] { "10690000000401020304", "10690004000405060708" }, fake.Requests.Where(r => r.StartsWith("1069")));
		}
	}

	[Fact]
	public void HexToCharDecodesEachHexPair()
	{
		// Each pair of hex digits becomes one character code, so 53 gives S.
		Assert.Equal("SIL", new string(ImExport.HexToChar("53494C")));
	}

	[Fact]
	public void F_InterfaceSettingsShowValidateWriteFreezeAndReset()
	{
		// The extra lines answer the network query, the WiFi scan with two networks, the
		// connection test, and every "102B" and "10A1" write.
		using (FakeReader fake = new FakeReader(InterfaceLines.Concat(new[] { "10A4\t10A40C0A80064FFFFFF00C0A80001",
			"10A2\t10A20207DemoNet3A060109OfficeNet440B02", "10N952LMFAZYOQJ54CAMDFE08\t10A301C0A80065FFFFFF00C0A80001",
			"102B*\t102B", "10A1*\t10A1", "1005\t1005", "1007\t1007" }).ToArray()))
		{
			Reader reader = fake.Open();
			reader.Device.Type = ConnectionType.Usb;	// WiFi connection test is possible over USB only
			GlobalSettings gs = new GlobalSettings();
			DialogResult result = DialogResult.None;
			string shown = null, accessPoints = null, ssid = null;
			Ui(() =>
			{
				Quabera.Device device = reader.Device;
				result = InterfaceForm.ShowDialogAndUpdateReader(ref gs, ref reader, ref device, true, false);
			}, Step<InterfaceForm>(f =>
			{
				// The first values shown come from InterfaceLines; for example, the baud answer
				// 2580 hex is 9600.
				shown = string.Join("|", new[] { "BaudRateComboBox", "UsbInterfaceModeComboBox", "IPTextBox", "WirelessOpModeComboBox", "WlanSsidTextBox" }.Select(n => Field<Control>(f, n).Text));
				// An address with a part above 255 must be refused: the OK click brings up a
				// message box and the form stays open.
				Field<TextBox>(f, "IPTextBox").Text = "300.1.2.3";
				return Click(f, "OkButton");
			}), Box("OK"), Step<InterfaceForm>(f => Click(f, "SelectSsidButton")), Step<WlanForm>(f =>
			{
				ListBox list = Field<ListBox>(f, "SsidListBox");
				// The scan may fill the list after the form is shown, so the step returns false
				// until the list has items.
				if (list.Items.Count == 0)
					return false;
				accessPoints = string.Join("|", list.Items.Cast<string>());
				list.SelectedIndex = 1;
				Field<TextBox>(f, "PasswordTextBox").Text = "secret12";
				// The test request carries the uppercased SSID and password, each preceded by its
				// length in two digits: 09 for the nine-character SSID, 08 for the eight-character
				// password.
				return Click(f, "TestConnectionButton");
			}), Box("OK"), Step<WlanForm>(f => Click(f, "OkButton")), Step<InterfaceForm>(f =>
			{
				ssid = Field<TextBox>(f, "WlanSsidTextBox").Text;
				// The step waits until the form shows the network chosen in WlanForm.
				if (ssid != "OfficeNet")
					return false;
				Field<RadioButton>(f, "StaticRadioButton").Checked = true;
				// Only the last part of the address changes, so the "102B0F" write carries 00C8
				// (200) where 0064 (100) was read.
				Field<TextBox>(f, "IPTextBox").Text = "192.168.0.200";
				return Click(f, "OkButton");
			}));
			Assert.Equal("9600|USB CDC + HID|192.168.0.100|WiFi Station|DemoNet", shown);
			Assert.Equal("DemoNet|OfficeNet", accessPoints);
			Assert.Equal(DialogResult.OK, result);
			Assert.Null(reader);	// reset, not reconnected
			// After the connection test, each interface setting is written with "102B" and each
			// WiFi setting with "10A1", followed by "1005" and "1007".
			Assert.Equal(new[] { "10N952LMFAZYOQJ54CAMDFE08", "102B012580", "102B280002", "102B310000", "102B0EC0A8", "102B0F00C8", "102B10FFFF", "102B11FF00",
				"102B12C0A8", "102B130001", "102B142711", "10A10302", "10A101OFFICENET", "10A102SECRET12", "1005", "1007" }, fake.Requests.SkipWhile(r => r != "10N952LMFAZYOQJ54CAMDFE08"));
		}
	}

	[Fact]
	public void WifiOffKeepsTheEthernetSettingsShown()
	{
		// Only the "10A003" answer changes, from 02 to 00; the network and Ethernet group boxes
		// must stay visible.
		using (FakeReader fake = new FakeReader(InterfaceLines.Select(l => l.StartsWith("10A003") ? "10A003\t10A000" : l).ToArray()))
		{
			Reader reader = fake.Open();
			GlobalSettings gs = new GlobalSettings();
			bool shown = false;
			Ui(() =>
			{
				Quabera.Device device = reader.Device;
				InterfaceForm.ShowDialogAndUpdateReader(ref gs, ref reader, ref device);
			}, Step<InterfaceForm>(f =>
			{
				shown = Field<GroupBox>(f, "NetworkGroupBox").Visible && Field<GroupBox>(f, "EthernetGroupBox").Visible;
				return Click(f, "IForm_CancelButton");
			}));
			Assert.True(shown);
		}
	}

	[Fact]
	public void InvalidOrUnsavedWifiSettingsKeepTheDialogOpen()
	{
		// no Ethernet; WiFi station with a static address; the reader refuses the writes
		using (FakeReader fake = new FakeReader(InterfaceLines.Select(l => l.StartsWith("102906") ? "102906\t1029001B" : l).ToArray()))
		{
			Reader reader = fake.Open();
			GlobalSettings gs = new GlobalSettings();
			DialogResult result = DialogResult.None;
			Ui(() =>
			{
				Quabera.Device device = reader.Device;
				result = InterfaceForm.ShowDialogAndUpdateReader(ref gs, ref reader, ref device, true, false);
			}, Step<InterfaceForm>(f =>
			{
				// An empty address is refused with a message box before anything is written.
				Field<TextBox>(f, "IPTextBox").Text = "";
				return Click(f, "OkButton");
			}), Box("OK"), Step<InterfaceForm>(f =>
			{
				Field<TextBox>(f, "IPTextBox").Text = "192.168.0.200";
				// The lines hold no "102B" answer, so the first write, the baud rate 2580 (9600),
				// fails with error 03. The final assertion checks that no further write follows
				// it.
				return Click(f, "OkButton");
			}), Box("OK"), Step<InterfaceForm>(f => Click(f, "IForm_CancelButton")));
			// The form is finally left through its cancel button, so the result is Cancel.
			Assert.Equal(DialogResult.Cancel, result);
			Assert.Equal(new[] { "102B012580" }, fake.Requests.Where(r => r.StartsWith("102B")));
		}
	}

	[Fact]
	public void ReconnectAfterResetShowsTheConnectDialogOnTheUiThread()
	{
		using (FakeReader fake = new FakeReader(InterfaceLines.Concat(new[] { "102B*\t102B", "10A1*\t10A1", "1005\t1005", "1007\t1007" }).ToArray()))
		{
			Reader reader = fake.Open();
			reader.Device.Type = ConnectionType.Unknown;	// nothing to search after the reset
			GlobalSettings gs = new GlobalSettings() { discover = new Quabera.Discover() { Usb = false, BluetoothOut = false, Network = false } };
			bool onUiThread = false;
			DialogResult result = DialogResult.None;
			Ui(() =>
			{
				Quabera.Device device = reader.Device;
				result = InterfaceForm.ShowDialogAndUpdateReader(ref gs, ref reader, ref device);
			}, Step<InterfaceForm>(f => Click(f, "OkButton")), Step<DiscoveryForm>(f =>
			{
				// InvokeRequired is false only when the form belongs to the thread that reads it,
				// here the UI thread.
				onUiThread = !f.InvokeRequired;
				return Connect(fake, "OK")(f);
			}));
			Assert.True(onUiThread);
			Assert.Equal(DialogResult.OK, result);
			// The reader passed by reference is replaced with the one the connect dialog opened.
			Assert.True(reader.IsConnected);
		}
	}

	[Fact]
	public void G_BluetoothBaseStationListsDevicesAndConnectsOne()
	{
		// The "103A" answer gives the device count 02, then for each device a twelve-digit
		// address, the name length 0A and a ten-character name.
		using (FakeReader fake = new FakeReader(Init, "103A\t103A020012F3A1B2C30AHANDHELD-10012F3D4E5F60AHANDHELD-2", "103B0012F3D4E5F6\t103B"))
		{
			Reader reader = fake.Open();
			string listed = null;
			DialogResult result = DialogResult.None;
			BtDevice chosen = null;
			Ui(() =>
			{
				using (BtSelectForm form = new BtSelectForm() { BaseStation = reader })
				{
					result = form.ShowDialog();
					chosen = form.Device;
				}
			}, Step<BtSelectForm>(f =>
			{
				ListBox list = Field<ListBox>(f, "DeviceList");
				// The list may fill after the form opens, so the step waits for items.
				if (list.Items.Count == 0)
					return false;
				listed = string.Join("|", list.Items.Cast<object>());
				list.SelectedIndex = 1;
				// Selecting index 1 makes the connect request carry the second device's address.
				return Click(f, "ConnectButton");
			}));
			Assert.Equal("HANDHELD-1 (0012F3A1B2C3)|HANDHELD-2 (0012F3D4E5F6)", listed);
			Assert.Equal(DialogResult.OK, result);
			Assert.Equal("HANDHELD-2 (0012F3D4E5F6)", chosen.ToString());
			Assert.Contains("103B0012F3D4E5F6", fake.Requests);
		}
	}

	[Fact]
	public void FailedBluetoothSearchShowsTheErrorAndAnEmptyList()
	{
		using (FakeReader fake = new FakeReader(Init))
		{
			Reader reader = fake.Open();
			int listed = -1;
			// With no "103A" line the search fails with error 03; its message box comes first,
			// then the form shows an empty list.
			Ui(() =>
			{
				using (BtSelectForm form = new BtSelectForm() { BaseStation = reader })
					form.ShowDialog();
			}, Box("OK"), Step<BtSelectForm>(f =>
			{
				listed = Field<ListBox>(f, "DeviceList").Items.Count;
				return Click(f, "CancelButton");
			}));
			Assert.Equal(0, listed);
		}
	}

	[Fact]
	public void FailedBluetoothConnectShowsTheErrorAndStaysOpen()
	{
		using (FakeReader fake = new FakeReader(Init, "103A\t103A020012F3A1B2C30AHANDHELD-10012F3D4E5F60AHANDHELD-2"))
		{
			Reader reader = fake.Open();
			DialogResult result = DialogResult.None;
			// The step clicks Connect once the list has items, without selecting one; the first
			// device's address in the request shows that it was preselected. With no "103B" line
			// the connect fails with a message box, and the form stays open until it is cancelled.
			Ui(() =>
			{
				using (BtSelectForm form = new BtSelectForm() { BaseStation = reader })
					result = form.ShowDialog();
			}, Step<BtSelectForm>(f => Field<ListBox>(f, "DeviceList").Items.Count > 0 && Click(f, "ConnectButton")), Box("OK"),
				Step<BtSelectForm>(f => Click(f, "CancelButton")));
			Assert.Equal(DialogResult.Cancel, result);
			Assert.Contains("103B0012F3A1B2C3", fake.Requests);
		}
	}

	[Fact]
	public void UnsupportedReaderIsRefusedByDeviceUtilConnector()
	{
		// "10031001" answered 00 marks the reader as unsupported; the connector then shows a
		// message box, answered Cancel, returns null and sets type back to Unknown.
		using (FakeReader fake = new FakeReader(Init, "10031001\t100300"))
		{
			Quabera.Discover discover = new Quabera.Discover() { Usb = false, BluetoothOut = false, Network = false };
			ConnectionType type = ConnectionType.TcpIp;
			Reader reader = null;
			Ui(() => reader = DeviceUtil.DisplayConnector(ref discover, ref type), Connect(fake, "OK"), Box("Cancel"));
			Assert.Null(reader);
			Assert.Equal(ConnectionType.Unknown, type);
			Assert.Contains("10031001", fake.Requests);
		}
	}

	[Fact]
	public void NetworkConfigurationNotSupportedAsksForFirmwareUpdate()
	{
		// InterfaceLines has no "10A4" line, so the network query fails and the form puts the
		// error text on the DHCP radio button.
		using (FakeReader fake = new FakeReader(InterfaceLines))
		{
			Reader reader = fake.Open();
			GlobalSettings gs = new GlobalSettings();
			string error = null;
			Ui(() =>
			{
				Quabera.Device device = reader.Device;
				InterfaceForm.ShowDialogAndUpdateReader(ref gs, ref reader, ref device);
			}, Step<InterfaceForm>(f =>
			{
				error = Field<ErrorProvider>(f, "errorProvider").GetError(Field<Control>(f, "DhcpRadioButton"));
				return Click(f, "IForm_CancelButton");
			}));
			Assert.Equal("A firmware update is required in order to retrieve DHCP network configuration.", error);
			Assert.Contains("10A4", fake.Requests);
		}
	}

	[Fact]
	public void FailedWifiScanLeavesTheListEmpty()
	{
		// Without a "10A2" line the scan fails, and its message box comes before the list is read.
		using (FakeReader fake = new FakeReader(Init))
		{
			Reader reader = fake.Open();
			int listed = -1;
			Ui(() =>
			{
				using (WlanForm form = new WlanForm(reader))
					form.ShowDialog();
			}, Box("OK"), Step<WlanForm>(f =>
			{
				listed = Field<ListBox>(f, "SsidListBox").Items.Count;
				return Click(f, "IForm_CancelButton");
			}));
			Assert.Equal(0, listed);
			Assert.Contains("10A2", fake.Requests);
		}
	}

	// --- helpers ---

	/// <summary>
	/// The tool's tag list: number, tag value
	/// </summary>
	static DataGridView Grid()
	{
		// Called only inside Ui bodies, because the grid is added to Host, whose controls belong
		// to the UI thread.
		DataGridView grid = new DataGridView() { Dock = DockStyle.Fill };
		grid.Columns.Add("number", "No.");
		grid.Columns.Add("value", "Tag value");
		Host.Controls.Add(grid);
		return grid;
	}

	static string[] Rows(DataGridView grid)
	{
		// IsNewRow skips the empty row that DataGridView shows for adding rows.
		return grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells[0].Value + "|" + r.Cells[1].Value).ToArray();
	}

	/// <summary>
	/// The tests' UI thread: one, as in the tool (Mono's WindowsFormsSynchronizationContext posts to the first UI thread)
	/// </summary>
	static readonly Form Host = StartHost();

	/// <summary>
	/// The host runs its own message loop on a background thread. WaitOne returns only after Shown,
	/// so Host has a window handle before any BeginInvoke on it.
	/// </summary>
	static Form StartHost()
	{
		Form host = null;
		ManualResetEvent shown = new ManualResetEvent(false);
		new Thread(() =>
		{
			host = new Form() { ShowInTaskbar = false };
			host.Shown += (s, e) => shown.Set();
			Application.Run(host);
		}) { IsBackground = true }.Start();
		shown.WaitOne();
		return host;
	}

	/// <summary>
	/// Runs body on the UI thread, as the tool runs its jobs; a timer hands each open form (seen before) to the current step
	/// until the step acts on it, then goes on with the next step.
	/// </summary>
	static void Ui(Action body, params Func<Form, bool>[] steps)
	{
		// The queue, set and error are used by the body and the tick handler on the UI thread; the
		// test thread reads them only after done is set or the wait times out.
		Queue<Func<Form, bool>> todo = new Queue<Func<Form, bool>>(steps);
		HashSet<Form> seen = new HashSet<Form>();
		Exception error = null;
		ManualResetEvent done = new ManualResetEvent(false);
		Host.BeginInvoke((Action)(() =>
		{
			// A Windows Forms timer ticks on the UI thread, and it keeps ticking while the body
			// sits in a modal ShowDialog, because that dialog's loop dispatches the timer
			// messages.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				try
				{
					// seen.Add is false only for forms seen on an earlier tick, so a new form is
					// handed over no sooner than the next tick, about 100 ms after it opened. At
					// most one step is used per tick; Host is offered too but matches no step.
					foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
						if (!seen.Add(f) && todo.Count > 0 && f.Visible && todo.Peek()(f))
						{
							todo.Dequeue();
							break;
						}
				}
				catch (InvalidOperationException)
				{
					// a form of another thread opened or closed meanwhile
				}
				catch (Exception ex)
				{
					// Any other failure is kept and the queue emptied, so no later step acts.
					error = ex;
					todo.Clear();
				}
			};
			timer.Start();
			try
			{
				body();
			}
			catch (Exception ex)
			{
				// A failure from a step takes precedence over one the body raises after it.
				error = error ?? ex;
			}
			timer.Dispose();
			done.Set();
		}));
		// The 30-second bound turns a dialog that no step answers into a failure that lists the
		// remaining steps and the open forms.
		Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)), "timed out; steps left: " + todo.Count + "; open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + " " + f.Text)));
		if (error != null)
			ExceptionDispatchInfo.Capture(error).Throw();
		// Every step must have been used; a leftover step means a dialog it expected never came.
		Assert.Empty(todo);
	}

	static Func<Form, bool> Step<T>(Func<T, bool> act) where T : Form
	{
		// Forms of other types are passed over by returning false.
		return f => f is T && act((T)f);
	}

	/// <summary>
	/// Answers a MessageBox
	/// </summary>
	static Func<Form, bool> Box(string button)
	{
		// The form is matched by type name, since its type is not referenced here.
		return f => f.GetType().Name == "MessageBoxForm" && Click(f, button);
	}

	/// <summary>
	/// Connect dialog: lists the stand-in (the test searches no network) and closes with the button
	/// </summary>
	static Func<Form, bool> Connect(FakeReader fake, string button)
	{
		return Step<DiscoveryForm>(f =>
		{
			ListBox list = Field<ListBox>(f, "listBoxDevices");
			list.Items.Add(new Quabera.Device() { Type = ConnectionType.TcpIp, Port = fake.Address });
			list.SelectedIndex = 0;
			return Click(f, button);
		});
	}

	/// <summary>
	/// Save or open file dialog: enters the path and accepts it
	/// </summary>
	static Func<Form, bool> FileDialog(string path)
	{
		return f =>
		{
			if (f.GetType().Name != "DialogForm")
				return false;
			// Only editable combo boxes take the path; other boxes keep their contents.
			foreach (ComboBox box in Find<ComboBox>(f).Where(c => c.DropDownStyle == ComboBoxStyle.DropDown))
				box.Text = path;
			// The same helper serves save and open dialogs by clicking whichever of the two
			// buttons exists.
			return Click(f, "Save", "Open");
		};
	}

	/// <summary>
	/// Clicks the button with one of the names or texts, after the timer's tick
	/// </summary>
	static bool Click(Control form, params string[] names)
	{
		// If no button matches, First throws InvalidOperationException, which the tick handler
		// ignores, so the step stays queued and is tried again on the next tick.
		Button button = Find<Button>(form).First(b => names.Contains(b.Name) || names.Contains(b.Text));
		// The click is posted so that a dialog it opens runs after the tick handler has returned,
		// rather than inside it.
		form.BeginInvoke((Action)button.PerformClick);
		return true;
	}

	static IEnumerable<T> Find<T>(Control parent) where T : Control
	{
		// Depth-first: each control is yielded before its own children.
		foreach (Control c in parent.Controls)
		{
			if (c is T)
				yield return (T)c;
			foreach (T t in Find<T>(c))
				yield return t;
		}
	}

	static T Field<T>(object o, string name)
	{
		// Reads an instance field by name, public or not. For an unknown name GetField returns
		// null, and the resulting NullReferenceException reaches the tick handler's error path and
		// fails the test.
		return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
	}
}
