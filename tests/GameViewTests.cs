/*
 * Drives the game page through the phone harness's text commands and checks the screen text each
 * command returns, including lines logged by the core. The tests cover how a ROM reaches the core,
 * the back-button menu with its pause and autosave, save-state slots with their screenshots, and
 * menu commands. DecodePng and Crc read a saved screenshot back so that it can be compared, pixel
 * for pixel, with the core's framebuffer, which is reached by reflection.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using PhoneDirect3DXamlAppInterop;
using Xunit;

namespace Tests
{
    public class GameViewTests : PhoneTest
    {
        /// <summary>
        /// Shares a 3000-byte ROM so that the game page opens with a running core.
        /// </summary>
        private string Play()
        {
            return Phone.Do("share " + Rom("shared/sonic.bin", 3000));
        }

        [Fact]
        public void SdCardRomGoesToTheCoreAsBytes()
        {
            Rom("sd/Roms/streets.md", 2000);
            Phone.Do("go /MainPage.xaml");
            // App storage holds no ROMs here, so the card's Roms folder is item 1: this click
            // enters it, and the next one opens the file.
            Phone.Do("click GameList 1");

            string screen = Phone.Do("click GameList 1");

            Assert.Contains("[page /GameView.xaml?sdfilename=Roms/streets.md]", screen);
            Assert.Contains("core: ROM Roms/streets.md loaded, 2000 bytes, running", screen);
        }

        [Fact]
        public void MissingSdFileOrCardGoesBack()
        {
            Phone.Do("go /MainPage.xaml");
            Assert.Contains("[page /MainPage.xaml]", Phone.Do("go /GameView.xaml?sdfilename=none.md"));

            // Clearing this variable removes the card, so the second navigation checks the no-card
            // case after the missing-file case.
            Environment.SetEnvironmentVariable("PHONE_SDCARD", null);
            string screen = Phone.Do("go /GameView.xaml?sdfilename=none.md");

            Assert.Contains("[page /MainPage.xaml]", screen);
            Assert.DoesNotContain("core: ROM", screen);
        }

        [Fact]
        public void UnknownFileTokenShowsErrorAndLoadsNothing()
        {
            string screen = Phone.Do("go /FileTypeAssociation?fileToken=nope");

            Assert.Contains("message Error opening file: The file token nope is not valid.", screen);
            Assert.DoesNotContain("core: ROM", screen);
        }

        [Fact]
        public void RefusedRomLeavesGameView()
        {
            Assert.Contains("[page /MainPage.xaml]", Phone.Do("share " + Rom("shared/empty.bin", 0)));
            // The page object is kept so that Assert.Same can prove the failed load never replaced
            // it.
            object mainPage = Phone.Page;

            string screen = Phone.Do("go /GameView.xaml?infilename=none.bin");

            Assert.Contains("core: cannot load none.bin", screen);
            Assert.Same(mainPage, Phone.Page);
        }

        [Fact]
        public void MenuPausesAndAutosavesUntilTapOrPlay()
        {
            Play();
            // Each wait unit advances 60 frames, so two units reach frame 120.
            Phone.Do("wait 2");

            // Back opens the menu, which pauses the core and, with autosave on, writes state 0 at
            // the paused frame.
            string menu = Phone.Do("back");
            Assert.Contains("core: paused at frame 120", menu);
            Assert.Contains("core: state 0 saved at frame 120", menu);
            Assert.Contains("bar default: save state | load state | settings | play", menu);
            Assert.Contains("tray shown", menu);

            // Waiting while paused does not advance the game: play resumes at frame 120 and
            // reloads state 0.
            Phone.Do("wait 1");
            string play = Phone.Do("bar 4");
            Assert.Contains("core: running from frame 120", play);
            Assert.Contains("core: state 0 loaded, frame 120", play);
            Assert.Contains("bar hidden", play);

            Phone.Do("back");
            Assert.Contains("core: running", Phone.Do("tap"));
            // A tap dismisses the menu as well, and back while the menu is open closes the app.
            Phone.Do("back");
            Assert.Contains("[app closed]", Phone.Do("back"));
        }

        [Fact]
        public void MenuWithoutAutosaveKeepsNoState()
        {
            // This is stored before the game opens, so the page reads autosave as off.
            new AppSettings().AutoSaveSetting = false;
            Play();

            string screen = Phone.Do("back") + Phone.Do("tap");

            Assert.Contains("core: running", screen);
            Assert.DoesNotContain("state 0", screen);
        }

        [Fact]
        public void SavedStateWritesScreenshotAndLoadsBack()
        {
            Play();
            // Selects slot 3 for the saves and loads that follow.
            Phone.Do("click StateList 3");
            Phone.Do("wait 1");
            Phone.Do("back");
            Assert.Contains("core: state 3 saved at frame 60", Phone.Do("bar 1"));
            Phone.Do("wait 1");
            Phone.Do("back");
            // The second save overwrites slot 3 at frame 120, the frame the paused core still
            // shows.
            Assert.Contains("core: state 3 saved at frame 120", Phone.Do("bar 1"));

            string png = Path.Combine(Storage, "sonic.bin3.png");
            // The core is the page's private m_d3dBackground field, and the two-element array
            // supplies GetFramebuffer's two arguments.
            object core = Phone.Page.GetType().GetField("m_d3dBackground", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Phone.Page);
            object[] size = new object[2];
            int[] frame = (int[])core.GetType().GetMethod("GetFramebuffer").Invoke(core, size);
            // Each int becomes bytes from bits 16-23, 8-15 and 0-7, plus alpha 255, to match the
            // PNG's RGBA order.
            Assert.Equal(frame.Select(p => new[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p, (byte)255 }).SelectMany(b => b), DecodePng(png, 320, 224));

            Phone.Do("wait 1");
            Phone.Do("back");
            Assert.Contains("core: state 3 loaded, frame 120", Phone.Do("bar 2"));

            // Cancelling out of settings returns to the game, whose state list now shows slot 3
            // with its screenshot path.
            Phone.Do("back");
            Phone.Do("bar 3");
            Assert.Contains("3) 3 [" + Storage + "/sonic.bin3.png]", Phone.Do("bar 2"));
        }

        /// <summary>
        /// Reads an 8-bit RGBA PNG of unfiltered rows, checking its chunks' CRCs.
        /// </summary>
        private static byte[] DecodePng(string path, int width, int height)
        {
            byte[] file = File.ReadAllBytes(path);
            // The file must start with the fixed PNG signature before any chunk is read.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, file.Take(8));
            MemoryStream data = new MemoryStream();
            // Each chunk is a 4-byte big-endian length, a 4-byte type, the data and a 4-byte CRC,
            // so the loop steps by length + 12.
            for (int at = 8; at < file.Length;)
            {
                int length = file[at] << 24 | file[at + 1] << 16 | file[at + 2] << 8 | file[at + 3];
                string type = System.Text.Encoding.ASCII.GetString(file, at + 4, 4);
                // The CRC covers the type and the data, which is length + 4 bytes starting after
                // the length field.
                Assert.Equal(Crc(file, at + 4, length + 4), (uint)(file[at + 8 + length] << 24 | file[at + 9 + length] << 16 | file[at + 10 + length] << 8 | file[at + 11 + length]));
                if (type == "IHDR")
                {
                    // All 13 header bytes must match exactly, so any other size or format fails.
                    Assert.Equal(new byte[] { 0, 0, 1, 64, 0, 0, 0, 224, 8, 6, 0, 0, 0 }, file.Skip(at + 8).Take(13));
                }
                else if (type == "IDAT")
                {
                    // IDAT data is joined in chunk order into one zlib stream.
                    data.Write(file, at + 8, length);
                }
                at += length + 12;
            }
            data.Position = 0;
            MemoryStream pixels = new MemoryStream();
            new ZLibStream(data, CompressionMode.Decompress).CopyTo(pixels);
            byte[] rows = pixels.ToArray();
            // Each row is one filter byte followed by four bytes per pixel: 320 by 224 gives 1281
            // bytes per row and 286944 bytes in all.
            Assert.Equal((width * 4 + 1) * height, rows.Length);
            // Skipping one byte per row drops the filter byte.
            return Enumerable.Range(0, height).SelectMany(y => rows.Skip(y * (width * 4 + 1) + 1).Take(width * 4)).ToArray();
        }

        /// <summary>
        /// Computes a bitwise CRC-32 as PNG uses it: an all-ones start, the reflected polynomial
        /// and a final inversion.
        /// </summary>
        private static uint Crc(byte[] bytes, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= bytes[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }

        [Fact]
        public void MenuCommandsReachTheCore()
        {
            Play();
            Phone.Do("back");
            Assert.Contains("core: reset", Phone.Do("menu 2"));
            Assert.Contains("core: orientation 18", Phone.Do("rotate LandscapeLeft"));

            Phone.Do("back");
            Phone.Do("bar 3");
            // Choosing 3 reaches the core as imageSize=2, and Done reopens the game by its file
            // token.
            Phone.Do("set ImageSize 3");
            string back = Phone.Do("bar 1");
            Assert.Contains("core: config imageSize=2", back);
            Assert.Contains("[page /GameView.xaml?fileToken=", back);

            Assert.Contains("core: exit", Phone.Do("menu 3"));
            Assert.True(Phone.Closed);
        }
    }
}
