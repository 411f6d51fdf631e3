/*
 * Code-behind of the main window. When ReadyPanel becomes visible, the Exit button receives
 * logical and keyboard focus, deferred to ApplicationIdle so that pending layout and rendering
 * finish first.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Jalsalix.Setup
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void ReadyPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                    new System.Action(() =>
                    {
                        ExitButton.Focus();
                        Keyboard.Focus(ExitButton);
                    })
                );
            }
        }
    }
}
