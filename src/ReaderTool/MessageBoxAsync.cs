/*
 * Shows an info box with a cycling progress bar on a separate thread while the caller keeps
 * working, then stops it when asked. The constructor starts the worker thread and pauses so the
 * box can appear. The worker steps the bar until Close sets statAbort. Close then polls statActive
 * to learn whether the worker loop has ended.
 */
using System.Windows.Forms; 
using System.Threading;

namespace Quabera
{
    /// <summary>
    /// Message Box zum Anzeigen von laengeren Aktionen ohne Reaktion des Anwenders
    /// Beispieleaufruf
    ///   MessageBoxAsync c = new MessageBoxAsync("Nachricht", "Details", MessageBoxIcon.Error, true);
    ///   System.Threading.Thread.Sleep(1000);
	///   c.Close();
    /// </summary>
	public class MessageBoxAsync
	{
		string text = "";
		string details = "";
		MessageBoxIcon icon = MessageBoxIcon.Asterisk;
        System.Threading.ThreadStart infoThreadDelegate;
        System.Threading.Thread infoThread;
        bool progressbar;

        public bool statActive;
        bool statAbort;

		public MessageBoxAsync(string _text, string _details = "", MessageBoxIcon _icon = MessageBoxIcon.Asterisk, bool _progressbar = false)
        {
            text = _text;
            details = _details;
            icon = _icon;
            progressbar = _progressbar;

            infoThreadDelegate = new ThreadStart(Show);
            infoThread = new Thread(infoThreadDelegate);
            infoThread.Start();
            // The half-second pause gives the worker time to open the box before the caller's work
            // starts.
            System.Threading.Thread.Sleep(500);
            Application.DoEvents();
        }

		public void Show()
        {            
            STTMessageBox msg = STTMessageBox.ShowInfo(text, details, Application.ProductName, icon, FormStartPosition.CenterScreen, progressbar);
            Application.DoEvents();
            statActive = true;
            while (!statAbort)
            {
                msg.progressBar1.PerformStep();
                // The bar wraps back to zero at 100, so it keeps cycling, stepping every 200 ms.
                if (msg.progressBar1.Value >= 100)
                    msg.progressBar1.Value = 0;
                System.Threading.Thread.Sleep(200);
            }
            statActive = false;
        }

        public void Close()
        {
            statAbort = true;
            // Waits up to 40 × 10 ms = 400 ms for the worker to see the flag and clear statActive;
            // if it is still set after that, the thread is aborted.
            for (int i = 0; i < 40; i++)
            {
                System.Threading.Thread.Sleep(10);
                if (statActive == false) break;
            }

            if (statActive == true)
            {
                infoThread.Abort();
                statActive = false;
            }
        }
	}
}
