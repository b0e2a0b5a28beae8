/*
 * Wraps the platform open-file dialog. Settings are held as properties, and ShowDialog copies them
 * into a fresh OpenFileDialog on each call.
 */
using System.Windows;
using Microsoft.Win32;

namespace libmpv.VistaDialog
{
    /// <summary>Hands on to the system open-file dialog.</summary>
    public class VistaOpenFileDialog
    {
        public bool Multiselect { get; set; }

        public string Title { get; set; }

        public bool RestoreDirectory { get; set; }

        public string Filter { get; set; }

        public string FileName { get; private set; }

        public bool? ShowDialog(Window owner)
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = Multiselect,
                Title = Title,
                RestoreDirectory = RestoreDirectory,
                Filter = Filter
            };

            var result = dialog.ShowDialog(owner);
            // FileName is copied back whatever the result; with Multiselect, only the first chosen
            // file comes through here.
            FileName = dialog.FileName;
            return result;
        }
    }
}
