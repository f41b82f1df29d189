/*
 * Moves data between files and the UI or reader: tag lists are saved from and loaded into column 1
 * of a DataGridView, one value per line, and SmartRead configurations are exported or imported
 * through a DeviceUtil. The configuration format depends on whether the reader supports function
 * 0x1068: if so, a seven-line profile carrying a checksum of its data; otherwise the raw
 * configuration text, chosen by name. The hex and checksum helpers at the end serve these paths
 * and DeviceUtil.getPageHeader.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Quabera;
using System.Collections.Generic;

namespace FenveLix
{
    public static class ImExport
    {

        /// <summary>
        /// Writes column 1 of each row whose column 0 is set, one value per line. A row with a set
        /// number but an empty value writes an empty line. Any failure while opening or writing is
        /// shown in a message box instead of being thrown.
        /// </summary>
        public static void exportToCSV(DataGridView dataGridView1)
        {

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "txt files (*.txt)|*.txt|csv files (*.csv)|*.csv|All files (*.*)|*.*";
            // FilterIndex is 1-based, so 2 preselects the csv entry.
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.RestoreDirectory = true;
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    if ((saveFileDialog1.OpenFile()) is Stream fileStream)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        foreach (DataGridViewRow row in dataGridView1.Rows)
                        {
                            if (row.Cells[0].Value != null)
                            {
                                sb.AppendLine(row.Cells[1].Value?.ToString());
                            }
                        }

                        using (fileStream)
                        {
                            byte[] info = new System.Text.UTF8Encoding(true).GetBytes(sb.ToString());
                            fileStream.Write(info, 0, info.Length);
                            fileStream.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not save file to disk. Original error: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Replaces the grid contents with the file's lines, skipping lines already present in
        /// column 1. Row numbers count only the lines that were added, so "a", "b", "a" yields rows
        /// 1 "a" and 2 "b".
        /// </summary>
        public static void importFromCSV(DataGridView dataGridView1)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "txt files (*.txt)|*.txt|csv files (*.csv)|*.csv|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 2;
            openFileDialog1.RestoreDirectory = true;
            string readLine = "";
            if (openFileDialog1.ShowDialog() == DialogResult.OK && openFileDialog1.FileName != "")
            {
                try
                {
                    dataGridView1.Rows.Clear();
                    StreamReader streamReader = new StreamReader(openFileDialog1.FileName);
                    int nr = 1;
                    while ((readLine = streamReader.ReadLine()) != null)
                    {

                        bool gefunden = false;
                        foreach (DataGridViewRow row in dataGridView1.Rows)
                        {
                            if (row.Cells[1].Value != null)
                                if (row.Cells[1].Value.Equals(readLine))
                                {
                                    gefunden = true;
                                }
                        }
                        if (!gefunden)
                        {
                            dataGridView1.Rows.Add(nr++, readLine);
                        }
                    }
                    streamReader.Close();
                    // Moves the current cell to column 1 of the last grid row.
                    dataGridView1.CurrentCell = dataGridView1[1, (dataGridView1.RowCount - 1)];
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not open file from disk. Original error: " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Convenience overloads build a DeviceUtil without a grid, which this configuration path
        /// does not need.
        /// </summary>
        public static void exportSmartReadConfig(Reader reader, ToolStripLabel StatusLabelAktion, ToolStripProgressBar ProgressBar1)
        {
            exportSmartReadConfig(new DeviceUtil(reader, null, StatusLabelAktion, ProgressBar1));
        }

        /// <summary>
        /// Exports the reader's SmartRead configuration to a file chosen by the user. Without
        /// function 0x1068 the user first picks a configuration name, which also becomes the
        /// default file name; cancelling that choice ends the export before the save dialog
        /// appears.
        /// </summary>
        public static void exportSmartReadConfig(DeviceUtil _device)
        {
            string cfg = "";
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            if (_device.SupportsFunction(0x1068))
            {
                saveFileDialog1.Filter = "SmardRead configuration files (*.srp)|*.srp|All files (*.*)|*.*";
            }
            else
            {
                saveFileDialog1.Filter = "SmardRead configuration files (*.ini)|*.ini|All files (*.*)|*.*";
                cfg = _device.MessageBoxSelectSmartReadConig();

                if (cfg == "")
                    return;
                else
                    saveFileDialog1.FileName = cfg;

            }

            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != "")
            {
                try
                {
                    if (_device.SupportsFunction(0x1068))
                    {

                        string data = _device.getSmartReadConfig();
                        string devicename = _device.Name();
                        string firmware = _device.Version();
                        string[] pageheader = _device.getPageHeader();
                        data = _device.getSmartReadConfig();
                        // The checksum covers the ASCII bytes of the data string and is written as
                        // four uppercase hex digits, e.g. 0xFFFE becomes "FFFE".
                        string crc = ComputeChecksum(StringToBytes(data)).ToString("X4");
                        StreamWriter streamWriter = new StreamWriter(saveFileDialog1.FileName);
                        // Line order is fixed: importSmartReadConfig reads the data from the sixth
                        // line (index 5) and shows the first five as a summary.
                        streamWriter.WriteLine("SmartProfile");
                        streamWriter.WriteLine("Version: " + 1);
                        streamWriter.WriteLine("Type: " + pageheader[0]);
                        streamWriter.WriteLine("Name: " + devicename);
                        streamWriter.WriteLine("Firmware: " + firmware);
                        streamWriter.WriteLine("Data: " + data);
                        streamWriter.WriteLine("CRC: " + crc);
                        streamWriter.Close();
                    }
                    else
                    {
                        string smartConfig = _device.getSmartReadConfig(cfg);
                        StreamWriter streamWriter = new StreamWriter(saveFileDialog1.FileName);
                        streamWriter.Write(smartConfig);
                        streamWriter.Close();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not save file to disk. Original error: " + ex.Message);
                }
            }

        }


        public static void importSmartReadConfig(Reader reader, ToolStripLabel StatusLabelAktion, ToolStripProgressBar ProgressBar1)
        {
            importSmartReadConfig(new DeviceUtil(reader, null, StatusLabelAktion, ProgressBar1));
        }

        /// <summary>
        /// Imports a configuration file and sends it to the reader after the user confirms.
        /// errorcode is updated before each phase so the single catch can say whether reading the
        /// file or sending to the device failed.
        /// </summary>
        public static void importSmartReadConfig(DeviceUtil _device)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            if (_device.SupportsFunction(0x1068))
            {
                openFileDialog1.Filter = "SmardRead configuration files (*.srp)|*.srp|All files (*.*)|*.*";
            }
            else
            {
                openFileDialog1.Filter = "SmardRead configuration files (*.ini)|*.ini|All files (*.*)|*.*";
            }

            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            string readLine = "";
            var importText = new List<string>();
            string errorcode = "Import SMART Read Configuration";
            if (openFileDialog1.ShowDialog() == DialogResult.OK && openFileDialog1.FileName != "")
            {
                try
                {
                    errorcode = "Could not open file from disk. \r\nDetails: ";
                    StreamReader streamReader = new StreamReader(openFileDialog1.FileName);
                    while ((readLine = streamReader.ReadLine()) != null)
                    {
                        importText.Add(readLine);
                    }
                    streamReader.Close();
                    errorcode = "Can not send configuration to devic! \r\nDetails: ";

                    if (_device.SupportsFunction(0x1068))
                    {
                        // The profile must have at least six lines; a shorter file throws here and
                        // is reported through the catch.
                        if (importText[5].Contains("Data:"))
                        {
                            if (MessageBox.Show(importText[0] + "\r\n" + importText[1] + "\r\n" + importText[2] + "\r\n" + importText[3] + "\r\n" + importText[4] + "\r\n\r\nwill be imported to Reader\r\nDo you want to continue ?", "Import SmardRead configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                // Substring(6) drops the "Data: " prefix, six characters, leaving
                                // only the configuration text.
                                if (_device.setSmartReadConfig(importText[5].Substring(6)))
                                {
                                    MessageBox.Show("New configuration loaded to device", "Success");
                                }
                                else
                                {
                                    MessageBox.Show("Error: no valid configuration file", "Error");
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Error: no valid configuration file", "Error");
                        }

                    }
                    else
                    {
                        // Value after the first '=' of the first line containing S_DEV_NAME. A
                        // file without such a line makes Find return null, and the following
                        // Substring throws into the catch.
                        string deviceName = importText.Find(item => item.Contains("S_DEV_NAME"));
                        deviceName = deviceName.Substring(deviceName.IndexOf("=") + 1);
                        string cfgname = importText.Find(item => item.Contains("S_NAME"));
                        // Without an S_NAME entry, an [ID] section with a default name is
                        // appended, so the lines sent to the reader always carry a name. The
                        // displayed name keeps its quotes, e.g. "SmartRead" with the quotation
                        // marks.
                        if (cfgname == null)
                        {
                            cfgname = "S_NAME=\"SmartRead\"";
                            importText.Add("[ID]");
                            importText.Add(cfgname);
                        }
                        cfgname = cfgname.Substring(cfgname.IndexOf("=") + 1);

                        if (MessageBox.Show("Configuration name: " + cfgname + "\r\nDevice: " + deviceName + "\r\n\r\nwill be imported to Reader\r\nDo you want to continue ?", "Import SmardRead configuration", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            if (_device.setSmartReadConfig(importText))
                            {
                                MessageBox.Show("New configuration loaded to device", "Success");
                            }
                            else
                            {
                                MessageBox.Show("Error: no valid configuration file", "Error");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(errorcode + ex.Message, "Error");
                }

            }
        }




        /// <summary>
        /// Decodes hex pairs into bytes; "4142" gives {0x41, 0x42}. An odd trailing character is
        /// ignored, so "414" gives {0x41}, and a non-hex pair makes Convert.ToByte throw.
        /// </summary>
        public static byte[] HexToBytes(string input)
        {
            byte[] r = new byte[input.Length / 2];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = System.Convert.ToByte(input.Substring(2 * i, 2), 16);
            }
            return r;
        }

        /// <summary>
        /// Same decoding as HexToBytes, with each byte widened to a char; "4142" gives {'A', 'B'}.
        /// </summary>
        public static char[] HexToChar(string input)
        {
            char[] r = new char[input.Length / 2];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = (char)System.Convert.ToByte(input.Substring(2 * i, 2), 16);
            }
            return r;
        }

        /// <summary>
        /// ASCII encoding replaces each non-ASCII character with '?', which then feeds into the
        /// checksum.
        /// </summary>
        public static byte[] StringToBytes(string input)
        {
            return System.Text.Encoding.ASCII.GetBytes(input);

        }
        /// <summary>
        /// Bitwise reflected CRC-16 with polynomial 0x8408, starting from 0xFFFE with no final
        /// inversion. Each byte is XORed into the low bits, then shifted out one bit at a time over
        /// eight rounds. An empty array returns 0xFFFE unchanged.
        /// </summary>
        public static ushort ComputeChecksum(byte[] bytes)
        {
            ushort num = 0xFFFE;
            for (int i = 0; i < bytes.Length; i++)
            {
                num ^= bytes[i];
                for (byte b = 0; b < 8; b += 1)
                {
                    if ((num & 1) != 0)
                    {
                        num = (ushort)((num >> 1 ^ 0x8408));
                    }
                    else
                    {
                        num >>= 1;
                    }
                }
            }
            return num;
        }
    }
}
