/*
 * Shows the tuning view model and stops its SWR polling when the window closes, whether from the
 * Done button or any other close path.
 */
using System.ComponentModel;
using System.Windows;

namespace STool_WPF
{
    public partial class AntennaTuningWindow : Window
    {
        public AntennaTuningWindow(AntennaTuningViewModel viewModel)
        {
            InitializeComponent();

            this.DataContext = viewModel;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // OnClosing runs for every close path, so the polling worker is stopped even when the
            // window is closed from the title bar.
            AntennaTuningViewModel vm = this.DataContext as AntennaTuningViewModel;
            if (vm != null)
            {
                vm.Close();
            }
            base.OnClosing(e);
        }

        private void DoneButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
    }
}
