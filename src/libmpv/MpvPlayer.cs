/*
 * Wraps one libmpv core and its software render context. The constructor starts the core with the
 * libmpv video output and registers a callback that raises FrameReady; a drawing thread then calls
 * Render to fill its own buffer. Properties and commands pass strings through the private Get, Set
 * and Command helpers, which turn failure into null, 0 or a negative result. Dispose zeroes the
 * handles, so later calls get those defaults, and TakeSnapshot throws.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace libmpv
{
    /// <summary>
    /// The video player over libmpv. Frames are rendered in software into a buffer the caller
    /// hands in; FrameReady tells when a new one may be there. Only TakeSnapshot throws on an mpv
    /// error.
    /// </summary>
    public sealed unsafe class MpvPlayer : IDisposable
    {
        private const string Lib = "mpv";
        /// <summary>
        /// Allocated once for the process and shared as the pixel format name by the Render calls
        /// of every player.
        /// </summary>
        private static readonly IntPtr Bgr0 = Marshal.StringToCoTaskMemUTF8("bgr0");
        private readonly UpdateCallback _updateCallback;
        private IntPtr _handle;
        private IntPtr _context;
        /// <summary>
        /// Kept here because the getter returns what was last set, not what mpv reports.
        /// </summary>
        private string _cropVideo = string.Empty;

        static MpvPlayer()
        {
            // The library is libmpv-2.dll on Windows and libmpv.so.2 (Debian libmpv2) elsewhere.
            NativeLibrary.SetDllImportResolver(typeof(MpvPlayer).Assembly, (name, assembly, path) =>
                name == Lib ? NativeLibrary.Load(OperatingSystem.IsWindows() ? "libmpv-2.dll" : "libmpv.so.2", assembly, path) : IntPtr.Zero);
        }

        public MpvPlayer()
        {
            _handle = mpv_create();
            // The video output is given as an option, so it has to be set before mpv_initialize.
            mpv_set_option_string(_handle, "vo", "libmpv");
            mpv_initialize(_handle);
            var api = Marshal.StringToCoTaskMemUTF8("sw");
            // The list asks for the software renderer and ends with a zeroed entry, which mpv
            // reads as its end.
            mpv_render_context_create(out _context, _handle, new[] { new RenderParam { Type = 1, Data = api }, default });
            Marshal.FreeCoTaskMem(api);
            // The delegate is kept in a field so the collector does not take it from mpv.
            _updateCallback = _ => FrameReady?.Invoke();
            mpv_render_context_set_update_callback(_context, _updateCallback, IntPtr.Zero);
        }

        /// <summary>Raised on an mpv thread; call Render from the thread that draws.</summary>
        public event Action FrameReady;

        /// <summary>
        /// Get returns null when the property is unavailable or the player is disposed, so an idle
        /// or disposed player reads as not loaded.
        /// </summary>
        public bool IsMediaLoaded => string.IsNullOrEmpty(Get("path")) == false;

        public bool IsPlaying => IsMediaLoaded && Get("pause") == "no";

        public bool IsRecording => string.IsNullOrEmpty(Get("stream-record")) == false;

        public string CurrentUrl => Get("path") ?? string.Empty;

        public string MediaTitle => Get("media-title");

        /// <summary>
        /// Number gives 0 while mpv does not yet know the value, so Duration and VideoSize are zero
        /// until the stream is open.
        /// </summary>
        public TimeSpan Duration => TimeSpan.FromSeconds(Number("duration"));

        public (int Width, int Height) VideoSize => ((int)Number("dwidth"), (int)Number("dheight"));

        public long PositionSeconds
        {
            // Truncates to whole seconds: 3.9 reads as 3.
            get => (long)Number("time-pos");
            set => Set("time-pos", value);
        }

        /// <summary>"W:H" crops the picture to that ratio, "" removes the crop.</summary>
        public string CropVideo
        {
            get => _cropVideo;
            set
            {
                _cropVideo = value ?? string.Empty;
                // For "16:9" on a 1920x1440 source, the filter gives w = min(1920, 1440*16/9 =
                // 2560) = 1920 and h = min(1440, 1920*9/16 = 1080) = 1080. Any value that does not
                // split into exactly two parts clears the video filters instead.
                var ratio = _cropVideo.Split(':');
                if (ratio.Length == 2)
                    Command("vf", "set", $"lavfi-crop=w=\"min(iw,ih*{ratio[0]}/{ratio[1]})\":h=\"min(ih,iw*{ratio[1]}/{ratio[0]})\"");
                else
                    Command("vf", "clr", "");
            }
        }

        /// <summary>A ratio such as "16:9"; anything mpv does not take as one clears the override.</summary>
        public string AspectRatio
        {
            get => Get("video-aspect-override");
            set
            {
                // A negative result means mpv refused the value, and the property is then set to
                // -1.
                if (Set("video-aspect-override", value) < 0)
                    Set("video-aspect-override", "-1");
            }
        }

        public long Contrast
        {
            get => (long)Number("contrast");
            set => Set("contrast", value);
        }

        public long Brightness
        {
            get => (long)Number("brightness");
            set => Set("brightness", value);
        }

        public long Saturation
        {
            get => (long)Number("saturation");
            set => Set("saturation", value);
        }

        public long Hue
        {
            get => (long)Number("hue");
            set => Set("hue", value);
        }

        /// <summary>Loads the URL and waits up to 2 s for mpv to take it.</summary>
        public void Play(string url)
        {
            Command("loadfile", url);
            // WaitLoaded polls at most 40 times at 50 ms and returns without a signal on timeout,
            // so callers still check IsMediaLoaded.
            WaitLoaded(true);
        }

        public void Stop()
        {
            Command("stop");
            WaitLoaded(false);
        }

        public void AddSubtitle(string path) => Command("sub-add", path);

        public void RemoveSubtitle() => Command("sub-remove");

        public void ShowText(string text, int durationMs) => Command("show-text", text, durationMs.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// The ${...} parts are mpv property expansions, filled in by mpv when the text is shown
        /// for 2 s.
        /// </summary>
        public void ShowInfo() => ShowText("${media-title}\n${video-format} ${width}x${height} ${container-fps} fps\n${audio-codec-name} ${audio-params/samplerate} Hz\n${video-bitrate} ${audio-bitrate}", 2000);

        public void TakeSnapshot(string path)
        {
            // The only call here whose mpv failure becomes an exception; the other commands ignore
            // their result.
            if (Command("screenshot-to-file", path, "video") < 0)
                throw new InvalidOperationException("mpv could not write the snapshot " + path);
        }

        /// <summary>
        /// Setting a path starts writing the stream there; IsRecording reads it back, and
        /// StopRecording sets it empty again.
        /// </summary>
        public void StartRecording(string path) => Set("stream-record", path);

        public void StopRecording() => Set("stream-record", string.Empty);

        /// <summary>Draws the newest frame as bgr0 into the buffer; false when there is none.</summary>
        public bool Render(int width, int height, int stride, IntPtr buffer)
        {
            // Only the low bit of the update flags is checked; when it is clear, or after Dispose,
            // the buffer is left untouched.
            if (_context == IntPtr.Zero || (mpv_render_context_update(_context) & 1) == 0)
                return false;

            // Size and stride sit on the stack for the synchronous render call; the buffer must
            // hold at least height times stride bytes.
            var size = stackalloc int[2] { width, height };
            var strideValue = (nuint)stride;
            mpv_render_context_render(_context, new[]
            {
                new RenderParam { Type = 17, Data = (IntPtr)size },
                new RenderParam { Type = 18, Data = Bgr0 },
                new RenderParam { Type = 19, Data = (IntPtr)(&strideValue) },
                new RenderParam { Type = 20, Data = buffer },
                default
            });
            return true;
        }

        public void Dispose()
        {
            if (_handle == IntPtr.Zero)
                return;

            // Each field is zeroed before its native object is freed, so a second Dispose returns
            // at once; the render context goes before the core it was created on.
            var context = _context;
            _context = IntPtr.Zero;
            mpv_render_context_free(context);
            var handle = _handle;
            _handle = IntPtr.Zero;
            mpv_terminate_destroy(handle);
        }

        private void WaitLoaded(bool loaded)
        {
            for (var i = 0; i < 40 && IsMediaLoaded != loaded; i++)
                Thread.Sleep(50);
        }

        private string Get(string name)
        {
            var value = _handle == IntPtr.Zero ? IntPtr.Zero : mpv_get_property_string(_handle, name);
            if (value == IntPtr.Zero)
                return null;

            // The text is copied into managed memory before mpv_free releases mpv's string.
            var text = Marshal.PtrToStringUTF8(value);
            mpv_free(value);
            return text;
        }

        /// <summary>
        /// Parsed with the invariant culture because mpv writes a dot as the decimal separator;
        /// null or unparsable text becomes 0.
        /// </summary>
        private double Number(string name) =>
            double.TryParse(Get(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

        private int Set(string name, long value) => Set(name, value.ToString(CultureInfo.InvariantCulture));

        private int Set(string name, string value) => _handle == IntPtr.Zero ? -1 : mpv_set_property_string(_handle, name, value);

        private int Command(params string[] args)
        {
            if (_handle == IntPtr.Zero)
                return -1;

            // One slot more than there are arguments; it stays IntPtr.Zero and ends the list for
            // mpv, and freeing it later is harmless.
            var argv = new IntPtr[args.Length + 1];
            for (var i = 0; i < args.Length; i++)
                argv[i] = Marshal.StringToCoTaskMemUTF8(args[i]);

            var result = mpv_command(_handle, argv);
            foreach (var arg in argv)
                Marshal.FreeCoTaskMem(arg);

            return result;
        }

        /// <summary>
        /// Sequential layout in this field order matches the native parameter pair: a type number,
        /// then a data pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RenderParam
        {
            public int Type;
            public IntPtr Data;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void UpdateCallback(IntPtr data);

        [DllImport(Lib)]
        private static extern IntPtr mpv_create();

        [DllImport(Lib)]
        private static extern int mpv_initialize(IntPtr handle);

        [DllImport(Lib)]
        private static extern int mpv_set_option_string(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

        [DllImport(Lib)]
        private static extern int mpv_set_property_string(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

        [DllImport(Lib)]
        private static extern IntPtr mpv_get_property_string(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

        [DllImport(Lib)]
        private static extern int mpv_command(IntPtr handle, IntPtr[] args);

        [DllImport(Lib)]
        private static extern void mpv_free(IntPtr data);

        [DllImport(Lib)]
        private static extern void mpv_terminate_destroy(IntPtr handle);

        [DllImport(Lib)]
        private static extern int mpv_render_context_create(out IntPtr context, IntPtr handle, RenderParam[] parameters);

        [DllImport(Lib)]
        private static extern void mpv_render_context_set_update_callback(IntPtr context, UpdateCallback callback, IntPtr data);

        [DllImport(Lib)]
        private static extern ulong mpv_render_context_update(IntPtr context);

        [DllImport(Lib)]
        private static extern int mpv_render_context_render(IntPtr context, RenderParam[] parameters);

        [DllImport(Lib)]
        private static extern void mpv_render_context_free(IntPtr context);
    }
}
