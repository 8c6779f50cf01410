// Stand-in for the native emulator core and its Direct3D renderer (PhoneDirect3DXamlAppComponent).
// It loads the ROM's bytes, keeps what the app sets, counts frames while running (60 a second of
// the phone's clock), keeps states per slot in app storage and draws a frame from the ROM and the
// frame count. It prints what it does.
using System;
using System.IO;
using System.Windows;
using Windows.Storage;

namespace Windows.Foundation
{
    public struct Size
    {
        /// <summary>
        /// A negative width or height is kept in this stub, while the .NET projection of
        /// Windows.Foundation.Size throws ArgumentOutOfRangeException for one, both here and in the
        /// Width and Height setters.
        /// </summary>
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace PhoneDirect3DXamlAppComponent
{
    public sealed class Direct3DBackground
    {
        private byte[] rom;
        private bool running;
        private long frames;
        private TimeSpan since;

        public Windows.Foundation.Size WindowBounds { get; set; }
        public Windows.Foundation.Size NativeResolution { get; set; }
        public Windows.Foundation.Size RenderResolution { get; set; }
        public string Filename { get; set; }

        private static TimeSpan Now
        {
            get { return Deployment.Current.Dispatcher.Now; }
        }

        private long Frame
        {
            get { return frames + (running ? (long)((Now - since).TotalSeconds * 60) : 0); }
        }

        private static void Print(string text)
        {
            Console.WriteLine("core: " + text);
        }

        public object CreateContentProvider()
        {
            return this;
        }

        /// <summary>
        /// Loads a ROM by its name in app storage, or by its full path. Gives 1 when it cannot.
        /// </summary>
        public int LoadRom(string filename)
        {
            string path = Path.Combine(ApplicationData.Current.LocalFolder.Path, filename);
            if (!File.Exists(path))
            {
                Print("cannot load " + filename);
                return 1;
            }
            byte[] bytes = File.ReadAllBytes(path);
            return LoadRomStream(bytes, bytes.Length);
        }

        public int LoadRomStream(byte[] romBuffer, int length)
        {
            if (length <= 0)
            {
                Print("cannot load " + Filename + ": empty");
                return 1;
            }
            rom = new byte[length];
            Array.Copy(romBuffer, rom, length);
            frames = 0;
            since = Now;
            running = true;
            Print("ROM " + Filename + " loaded, " + length + " bytes, running");
            return 0;
        }

        public void setConfig(int imageSize, int frameSkip, int renderMode, bool sound, int audioFilter, bool sixButtons, int vcTransparency)
        {
            Print("config imageSize=" + imageSize + " frameSkip=" + frameSkip + " mode=" + renderMode + " sound=" + sound + " audioFilter=" + audioFilter + " sixButtons=" + sixButtons + " vcTransparency=" + vcTransparency);
        }

        public void setVolume(float volume)
        {
            Print("volume " + volume.ToString("0.000"));
        }

        public void setKey(int key, int x, int y, int xl, int yl)
        {
            Print("key " + key + " portrait " + x + "," + y + " landscape " + xl + "," + yl);
        }

        public void Pause()
        {
            if (running)
            {
                frames = Frame;
                running = false;
                Print("paused at frame " + frames);
            }
        }

        public void Resume()
        {
            if (!running && rom != null)
            {
                since = Now;
                running = true;
                Print("running from frame " + frames);
            }
        }

        public void Reset()
        {
            frames = 0;
            since = Now;
            Print("reset");
        }

        private string StatePath(int slot)
        {
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, Path.GetFileName(Filename) + ".state" + slot);
        }

        public void SaveState(int slot)
        {
            File.WriteAllText(StatePath(slot), Frame.ToString());
            Print("state " + slot + " saved at frame " + Frame);
        }

        public void LoadState(int slot)
        {
            if (!File.Exists(StatePath(slot)))
            {
                Print("no state " + slot);
                return;
            }
            frames = long.Parse(File.ReadAllText(StatePath(slot)));
            since = Now;
            Print("state " + slot + " loaded, frame " + frames);
        }

        public void EnableSound()
        {
            Print("sound on");
        }

        public void DisableSound()
        {
            Print("sound off");
        }

        public void SetOrientation(int orientation)
        {
            Print("orientation " + orientation);
        }

        public void Exit()
        {
            Print("exit");
            Application.Current.Terminate();
        }

        /// <summary>
        /// The frame as opaque ARGB pixels, 320 to a row: each drawn from the ROM's bytes and the
        /// frame count.
        /// </summary>
        public int[] GetFramebuffer(out int width, out int height)
        {
            width = 320;
            height = 224;
            int[] pixels = new int[width * height];
            long frame = Frame;
            for (int i = 0; i < pixels.Length; i++)
            {
                int colour = rom == null ? 0 : rom[(int)((i + frame) % rom.Length)] << 16 | (i / width & 0xFF) << 8 | (int)(frame & 0xFF);
                pixels[i] = unchecked((int)0xFF000000) | colour;
            }
            return pixels;
        }
    }
}
