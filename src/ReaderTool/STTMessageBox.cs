using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Quabera
{
	/// <summary>
	/// Message box with details and an optional progress bar.
	/// ShowInfo shows it without waiting (close it with Close()), Show waits for the user's answer.
	/// </summary>
	public class STTMessageBox : Form
	{
		/// <summary>
		/// Progress bar, visible when asked for
		/// </summary>
		public ProgressBar progressBar1;

		// buttons by MessageBoxButtons value
		static readonly DialogResult[][] ButtonResults = {
			new[] { DialogResult.OK },
			new[] { DialogResult.OK, DialogResult.Cancel },
			new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore },
			new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel },
			new[] { DialogResult.Yes, DialogResult.No },
			new[] { DialogResult.Retry, DialogResult.Cancel } };

		/// <summary>
		/// With buttons null the box has no buttons and must be closed by code, as ShowInfo does.
		/// </summary>
		STTMessageBox(string text, string details, string caption, DialogResult[] buttons, MessageBoxIcon icon, bool progressbar, FormStartPosition position)
		{
			Text = caption;
			StartPosition = position;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;

			FlowLayoutPanel panel = new FlowLayoutPanel() { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
			// Every icon other than None, Error, Warning and Question shows Information; aliases
			// such as Hand or Exclamation share those values.
			Icon image = icon == MessageBoxIcon.None ? null : icon == MessageBoxIcon.Error ? SystemIcons.Error : icon == MessageBoxIcon.Warning ? SystemIcons.Warning : icon == MessageBoxIcon.Question ? SystemIcons.Question : SystemIcons.Information;
			if (image != null)
				panel.Controls.Add(new PictureBox() { Image = image.ToBitmap(), Size = image.Size });
			// A height of 0 lets the label grow downward while wrapping at 400 pixels.
			panel.Controls.Add(new Label() { Text = text, AutoSize = true, MaximumSize = new Size(400, 0) });
			if (!string.IsNullOrEmpty(details))
				panel.Controls.Add(new TextBox() { Text = details, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Size = new Size(400, 80) });
			// PerformStep advances by 10, so ten steps fill the default range of 0 to 100.
			progressBar1 = new ProgressBar() { Visible = progressbar, Size = new Size(300, 20), Step = 10 };
			panel.Controls.Add(progressBar1);
			if (buttons != null)
			{
				FlowLayoutPanel buttonPanel = new FlowLayoutPanel() { AutoSize = true };
				foreach (DialogResult result in buttons)
				{
					Button button = new Button() { Text = result.ToString(), DialogResult = result };
					buttonPanel.Controls.Add(button);
					// The first button answers Enter.
					if (AcceptButton == null)
						AcceptButton = button;
					// Cancel answers Escape; a lone button answers both Enter and Escape.
					if (result == DialogResult.Cancel || buttons.Length == 1)
						CancelButton = button;
				}
				panel.Controls.Add(buttonPanel);
			}
			Controls.Add(panel);
		}

		/// <summary>
		/// Shows the message without waiting; the caller closes it.
		/// Called from a worker thread (e.g. MessageBoxAsync's), the UI thread shows the box, and closes it when the calling thread ends.
		/// </summary>
		public static STTMessageBox ShowInfo(string text, string details, string caption, MessageBoxIcon icon, FormStartPosition position, bool progressbar = false)
		{
			// Not on a Windows Forms UI thread: the box is created on the thread of the first open
			// form, so at least one form must be open. A timer checks the calling thread every 100
			// ms and closes the box once that thread has ended.
			if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
			{
				Thread caller = Thread.CurrentThread;
				return (STTMessageBox)Application.OpenForms[0].Invoke((Func<STTMessageBox>)(() =>
				{
					STTMessageBox info = ShowInfo(text, details, caption, icon, position, progressbar);
					System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer() { Interval = 100 };
					watch.Tick += (s, e) =>
					{
						if (!caller.IsAlive)
						{
							watch.Dispose();
							info.Close();
						}
					};
					watch.Start();
					return info;
				}));
			}
			STTMessageBox box = new STTMessageBox(text, details, caption, null, icon, progressbar, position);
			box.Show();
			// Paints at once, because the caller may keep the UI thread busy right after this.
			box.Refresh();
			return box;
		}

		/// <summary>
		/// Shows the message and waits for the user's answer
		/// </summary>
		public static DialogResult Show(string text, string details, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			// ButtonResults is indexed by the MessageBoxButtons value, from 0 for OK to 5 for
			// RetryCancel.
			using (STTMessageBox box = new STTMessageBox(text, details, caption, ButtonResults[(int)buttons], icon, false, FormStartPosition.CenterScreen))
			{
				return box.ShowDialog();
			}
		}
	}
}
