using System.Windows;
using System.Windows.Controls;

namespace belreren.Pages.Other
{
    /// <summary>A wait page laid over the others while work runs.</summary>
    public partial class PleaseWait : UserControl
    {
        public PleaseWait()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler CancelClick;

        private void CancelButton_Click(object sender, RoutedEventArgs e) => CancelClick?.Invoke(this, e);
    }
}
