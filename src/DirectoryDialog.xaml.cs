/*
 * Holds a directory path as a dependency property and lets the user pick it with a Windows Forms
 * folder browser. Focus that lands on the control is passed on to its button.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalsalix.Setup
{
    public partial class DirectoryDialog : UserControl
    {
        #region Properties
        public string DirectoryPath
        {
            // Returns an empty string instead of null when the property holds null.
            get { return (string)GetValue(DirectoryPathProperty) ?? string.Empty; }
            set { SetValue(DirectoryPathProperty, value); }
        }
        public static readonly DependencyProperty DirectoryPathProperty = DependencyProperty.Register("DirectoryPath", typeof(string), typeof(DirectoryDialog), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion
        // Constructor
        public DirectoryDialog()
        {
            this.InitializeComponent();
            this.Focusable = true;
            this.GotFocus += DirectoryDialog_GotFocus;
        }
        private void DirectoryDialog_GotFocus(object sender, RoutedEventArgs e)
        {
            this.button.Focus();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                // A non-empty path becomes the dialog's starting folder.
                if (!string.IsNullOrEmpty(DirectoryPath)) fbd.SelectedPath = DirectoryPath;
                fbd.ShowDialog();
                // The dialog result is ignored, so on Cancel the preset path, or an empty one, is
                // written back.
                DirectoryPath = fbd.SelectedPath;
            }
        }
    }
}
