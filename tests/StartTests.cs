/*
 * Covers what the app shows when it starts or receives a file: the main page's game list built
 * from app storage and the card, when that list is rebuilt, how a shared ROM is copied and handed
 * to the core with the stored settings, and reopening that ROM from the list.
 */
using System.IO;
using System.Linq;
using PhoneDirect3DXamlAppInterop;
using Xunit;

namespace Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartShowsMainPageListingAppStorageAndCard()
        {
            Rom("store/sonic.bin", 3000);
            Rom("store/notes.txt", 10);
            Rom("sd/Roms/streets.md", 2000);

            string screen = Phone.Do("go /MainPage.xaml");

            Assert.Contains("[page /MainPage.xaml]", screen);
            // Each entry shows a screenshot named after the ROM plus 0.png and a size in KB, so
            // 3000 bytes shows as 3 KB. The text file is left out, and the card follows as a Roms
            // folder.
            Assert.Contains("1) [sonic.bin0.png] sonic.bin 3 KB", screen);
            Assert.Contains("2) [/assets/folder.png] Roms", screen);
            Assert.DoesNotContain("notes.txt", screen);
            Assert.Contains("1) [streets.md0.png] streets.md 2 KB", Phone.Do("click GameList 2"));
        }

        [Fact]
        public void MainPageKeepsItsListUntilReload()
        {
            Phone.Do("go /MainPage.xaml");
            Rom("store/sonic.bin", 3000);

            // The list is built once, so a plain revisit shows the old list, while reload=true
            // rescans storage.
            Assert.DoesNotContain("sonic.bin", Phone.Do("go /MainPage.xaml"));
            Assert.Contains("1) [sonic.bin0.png] sonic.bin", Phone.Do("go /MainPage.xaml?reload=true"));
        }

        [Fact]
        public void SharedRomIsCopiedAndLoadedWithStoredSettings()
        {
            AppSettings settings = new AppSettings();
            settings.ImageSizeSetting = 2;
            settings.VolumeSetting = 51;
            settings.SixButtonsSetting = true;
            settings.AKeyXSetting = 300;
            string rom = Rom("shared/sonic.bin", 3000);

            string screen = Phone.Do("share " + rom);

            Assert.Contains("[page /GameView.xaml?fileToken=", screen);
            Assert.Equal(File.ReadAllBytes(rom), File.ReadAllBytes(Path.Combine(Storage, "sonic.bin")));
            Assert.Contains("core: ROM sonic.bin loaded, 3000 bytes, running", screen);
            Assert.Contains("core: config imageSize=2 frameSkip=0 mode=3 sound=True audioFilter=0 sixButtons=True vcTransparency=50", screen);
            // A stored volume of 51 out of 255 reaches the core as 0.200.
            Assert.Contains("core: volume 0.200", screen);
            Assert.Contains("core: key 1 portrait 300,700 landscape 560,380", screen);
            // The core receives exactly nine key lines, including key 1 with both of its stored
            // positions.
            Assert.Equal(9, screen.Split('\n').Count(l => l.StartsWith("core: key ")));
        }

        [Fact]
        public void LoadRomListsTheSharedGameAndOpensItByName()
        {
            Phone.Do("share " + Rom("shared/sonic.bin", 3000));
            // Back opens the menu, and menu item 1 lists the games, now including the copied ROM.
            Phone.Do("back");

            Assert.Contains("1) [sonic.bin0.png] sonic.bin", Phone.Do("menu 1"));
            string screen = Phone.Do("click GameList 1");

            Assert.Contains("[page /GameView.xaml?infilename=sonic.bin]", screen);
            Assert.Contains("core: ROM sonic.bin loaded, 3000 bytes", screen);
        }
    }
}
