/*
 * Exercises the options page and its key-layout editors through the phone harness, then reads the
 * stored values back through fresh AppSettings objects. The tests show which bar buttons store or
 * discard edits, how slider and picker values become stored numbers, and how dragged keys,
 * defaults and the app bar behave in portrait and landscape.
 */
using PhoneDirect3DXamlAppInterop;
using Xunit;

namespace Tests
{
    public class SettingsTests : PhoneTest
    {
        private string OpenOptions()
        {
            Phone.Do("go /MainPage.xaml");
            return Phone.Do("go /Options.xaml");
        }

        [Fact]
        public void OptionsShowStoredValuesAndDoneStoresAllEight()
        {
            AppSettings settings = new AppSettings();
            settings.VolumeSetting = 100;
            settings.ImageSizeSetting = 2;
            settings.AutoSaveSetting = false;
            string screen = OpenOptions();
            Assert.Contains("Volume: 100", screen);
            // Pickers show one more than the stored value, so a stored 2 appears as picked 3.
            Assert.Contains("ImageSize: picked 3", screen);
            Assert.Contains("AutoSave: unchecked", screen);

            // Sliders are cut toward zero (37.8 stores 37, 12.9 stores 12), and each picker stores
            // one less than picked (ImageSize 2 stores 1, FrameSkip 3 stores 2).
            Phone.Do("set Volume 37.8");
            Phone.Do("set VCTransparency 12.9");
            Phone.Do("set ImageSize 2");
            Phone.Do("set FrameSkip 3");
            Phone.Do("set AudioFilter 2");
            Phone.Do("set SoundSettings false");
            Phone.Do("set SixButtons true");
            Phone.Do("set AutoSave true");
            Assert.Contains("[page /MainPage.xaml]", Phone.Do("bar 1"));

            settings = new AppSettings();
            Assert.Equal(new object[] { 37, 12, 1, 2, 1, false, true, true }, new object[] { settings.VolumeSetting, settings.VcTransparencySetting, settings.ImageSizeSetting, settings.FrameSkipSetting, settings.AudioFilterSetting, settings.SoundSetting, settings.SixButtonsSetting, settings.AutoSaveSetting });
            // after a restart of the phone
            Assert.Contains("Volume: 37", new PhoneHost.Phone().Do("go /Options.xaml"));
        }

        [Fact]
        public void OptionsCancelAndBackStoreNothing()
        {
            OpenOptions();
            Phone.Do("set Volume 10");
            Assert.Contains("[page /MainPage.xaml]", Phone.Do("bar 2"));

            Phone.Do("go /Options.xaml");
            Phone.Do("set Volume 10");
            // The first back only brings back the bar and stays on Options, and the second back
            // leaves.
            string first = Phone.Do("back");
            Assert.Contains("[page /Options.xaml]", first);
            Assert.Contains("bar default: done | cancel", first);
            Assert.Contains("[page /MainPage.xaml]", Phone.Do("back"));

            // Neither cancel nor back stored the 10, so the volume still reads 255.
            Assert.Equal(255, new AppSettings().VolumeSetting);
        }

        [Fact]
        public void PortraitLayoutStoresDraggedKeys()
        {
            new AppSettings().AKeyXSetting = 300;
            OpenOptions();
            Assert.Contains("AKey: at 300,700 dragged 0,0", Phone.Do("click PortraitButton"));
            Phone.Do("drag AKey 12.7 -3.6");
            Assert.Contains("AKey: at 300,700 dragged 12.7,-3.6", Phone.Do("drag PadKey 5 5"));

            // Done in a layout editor returns to Options, not to the main page.
            Assert.Contains("[page /Options.xaml]", Phone.Do("bar 1"));

            AppSettings settings = new AppSettings();
            // Drag offsets are cut toward zero before being added: 300 + 12 gives 312 and 700 - 3
            // gives 697. CKey and the landscape AKeyXL stay unchanged.
            Assert.Equal(new[] { 312, 697, 15, 565, 410, 645 }, new[] { settings.AKeyXSetting, settings.AKeyYSetting, settings.PadKeyXSetting, settings.PadKeyYSetting, settings.CKeyXSetting, settings.CKeyYSetting });
            Assert.Equal(560, settings.AKeyXLSetting);
        }

        [Fact]
        public void PortraitLayoutDefaultsAndCancel()
        {
            new AppSettings().AKeyXSetting = 300;
            OpenOptions();
            Phone.Do("click PortraitButton");
            // Dragging minimizes the bar, and back restores it instead of leaving.
            Assert.Contains("bar minimized", Phone.Do("drag AKey 20 20"));
            Assert.Contains("bar default", Phone.Do("back"));

            // Defaults moves AKey to 260,700 and stores it at once, without Done.
            string defaults = Phone.Do("bar 3");
            Assert.Contains("AKey: at 260,700 dragged 0,0", defaults);
            Assert.Equal(260, new AppSettings().AKeyXSetting);

            Phone.Do("drag AKey 20 20");
            // Cancel returns to Options and keeps the stored 260.
            Assert.Contains("[page /Options.xaml]", Phone.Do("bar 2"));
            Assert.Equal(260, new AppSettings().AKeyXSetting);
        }

        [Fact]
        public void LandscapeLayoutShowsBarOnBackAndStoresLandscapeKeys()
        {
            new AppSettings().BKeyYLSetting = 100;
            OpenOptions();
            string screen = Phone.Do("click LandscapeButton");
            Assert.Contains("bar hidden", screen);
            Assert.Contains("BKey: at 635,100 dragged 0,0", screen);

            Phone.Do("drag BKey -10.5 30");
            // The landscape editor starts with the bar hidden, and back shows all three buttons.
            Assert.Contains("bar default: done | cancel | defaults", Phone.Do("back"));
            Phone.Do("bar 1");
            AppSettings settings = new AppSettings();
            // Only the landscape B key moves: 635 - 10 gives 625 and 100 + 30 gives 130, while the
            // portrait values stay 335,675.
            Assert.Equal(new[] { 625, 130, 335, 675 }, new[] { settings.BKeyXLSetting, settings.BKeyYLSetting, settings.BKeyXSetting, settings.BKeyYSetting });

            Phone.Do("click LandscapeButton");
            Phone.Do("back");
            // Defaults stores landscape B at 635,350 at once and hides the bar again.
            screen = Phone.Do("bar 3");
            Assert.Contains("bar hidden", screen);
            Assert.Contains("BKey: at 635,350 dragged 0,0", screen);
            Assert.Equal(350, new AppSettings().BKeyYLSetting);
        }

        [Fact]
        public void HelpShowsItsText()
        {
            string screen = Phone.Do("go /Help.xaml");

            Assert.Contains("[page /Help.xaml]", screen);
            Assert.Contains("Back shows the menu and pauses the game", screen);
        }
    }
}
