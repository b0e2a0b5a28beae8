/*
 * Shared constants: the open-file dialog filter, the suffixes that play as a single-entry list,
 * and the repeat modes, whose order matches the int stored in Settings.RepeatMode.
 */
namespace belreren.Classes
{
    public static class Constants
    {
        public const string OfdFormats = "Media files|*.m3u;*.m3u8;*.mp4;*.mkv;*.avi;*.ts;*.mov;*.wmv;*.flv;*.webm;*.mpg;*.mp3;*.aac;*.flac;*.wav|All files|*.*";

        /// <summary>Suffixes that play as a one-entry list.</summary>
        public static readonly string[] DropFormats = { ".avi", ".ts", ".mov", ".wmv", ".flv", ".webm", ".mpg", ".mpeg", ".m4v", ".flac", ".wav", ".ogg" };
    }

    public enum RepeatEnum
    {
        Off,
        One,
        All
    }
}
