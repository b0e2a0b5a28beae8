using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace belreren.Extensions
{
    public static class Extensions
    {
        /// <summary>A genre name trimmed, with its inner white space made single spaces.</summary>
        public static string Clean(this string name) => Regex.Replace(name ?? string.Empty, @"\s+", " ").Trim();

        /// <summary>Creates the folder and returns a new file path in it.</summary>
        public static string GetCaptureFilePath(this string folder, string prefix, string extension)
        {
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, prefix + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + extension);
        }

        public static bool IsShiftKeyPressed(this KeyEventArgs e) => (e.KeyboardDevice.Modifiers & ModifierKeys.Shift) != 0;
    }
}
