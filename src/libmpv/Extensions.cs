using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace libmpv.Extensions
{
    public static class Extensions
    {
        /// <summary>The extension of the path part of a file name or URL; a query is ignored.</summary>
        public static string SafeExtension(this string path)
        {
            try
            {
                return Path.GetExtension(path.Split('?', '#')[0]);
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string SafeFileName(this string path)
        {
            var name = Path.GetFileName(path.Split('?', '#')[0]);
            return name.Length == 0 ? path : name;
        }

        public static string FastToUpper(this string text) => text.ToUpperInvariant();

        public static int FastIndexOfIgnoreCase(this string text, string value) => text.IndexOf(value, StringComparison.OrdinalIgnoreCase);

        /// <summary>The first index of any of the values, or -1.</summary>
        public static int IndexOfAnyArray(this string text, string[] values) =>
            values.Select(value => text.IndexOf(value, StringComparison.Ordinal)).Where(index => index != -1).DefaultIfEmpty(-1).Min();

        public static bool AnyEnumerable<T>(this IEnumerable<T> items, Func<T, bool> predicate) => items.Any(predicate);

        public static int IndexOfEnumerable<T>(this IEnumerable items, Func<T, bool> predicate)
        {
            var index = 0;
            foreach (var item in items)
            {
                if (item is T value && predicate(value))
                    return index;

                index++;
            }

            return -1;
        }

        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);

        public static int ParseInt(this string text) => int.TryParse(text, out var value) ? value : 0;

        /// <summary>One down, wrapping below min (or from beyond max) to max.</summary>
        public static int Dec(this int value, int min, int max) => value <= min || value > max ? max : value - 1;

        /// <summary>One up, wrapping above max (or from below min) to min.</summary>
        public static int Inc(this int value, int min, int max) => value >= max || value < min ? min : value + 1;

        public static int BytesToMB(this long bytes) => (int)(bytes / (1024 * 1024));

        /// <summary>Collects garbage and, on Windows, trims the working set of this process (IntPtr.Zero) or of the handle.</summary>
        public static void FlushMemory(this IntPtr handle)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (OperatingSystem.IsWindows())
                SetProcessWorkingSetSize(handle == IntPtr.Zero ? Process.GetCurrentProcess().Handle : handle, -1, -1);
        }

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimum, IntPtr maximum);
    }
}
