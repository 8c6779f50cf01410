/*
 * Options page that loads each setting from AppSettings into its control, lets the user edit them,
 * and writes every value back only when Done is pressed before navigating back. Cancel and the
 * back key leave without writing. In trial mode the auto save option is forced off and a purchase
 * is offered instead. Two buttons open the portrait and landscape virtual control layout pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PhoneDirect3DXamlAppInterop.Resources;


namespace PhoneDirect3DXamlAppInterop
{
    public partial class Options : PhoneApplicationPage
    {
        /// <summary>
        /// Read when the page is built and written by Done; each page instance creates its own.
        /// </summary>
        private AppSettings settings = new AppSettings();
        private bool trialMode;
        private LicenseInformation licence;
        public Options()
        {
            InitializeComponent();

            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsMenuEnabled = true;
            this.ApplicationBar.IsVisible = true;
            this.ApplicationBar.Opacity = 0.5;
            // Starting minimized is what lets the back-key handler expand the bar on the first
            // press.
            this.ApplicationBar.Mode = ApplicationBarMode.Minimized;

            ApplicationBarIconButton done =
                new ApplicationBarIconButton(new Uri("/Assets/check.png", UriKind.Relative));
            done.Text = AppResources.DoneButtonText;
            done.Click += new EventHandler(doneButton_Click);

            ApplicationBarIconButton cancel =
                new ApplicationBarIconButton(new Uri("/Assets/cancel.png", UriKind.Relative));
            cancel.Text = AppResources.CancelText;
            cancel.Click += new EventHandler(cancelButton_Click);

            this.ApplicationBar.Buttons.Add(done);
            this.ApplicationBar.Buttons.Add(cancel);


            BackKeyPress += Options_BackKeyPress;

            // The controls start from the stored settings, so Done keeps what is not changed.
            ImageSize.SelectedIndex = settings.ImageSizeSetting;
            SoundSettings.IsChecked = settings.SoundSetting;
            FrameSkip.SelectedIndex = settings.FrameSkipSetting;
            VCTransparency.Value = settings.VcTransparencySetting;
            Volume.Value = settings.VolumeSetting;
            AudioFilter.SelectedIndex = settings.AudioFilterSetting;
            SixButtons.IsChecked = settings.SixButtonsSetting;
            AutoSave.IsChecked = settings.AutoSaveSetting;

            // In trial mode the auto save box starts cleared, whatever was stored.
            if (trialMode)
                this.AutoSave.IsChecked = false;

        }

        /// <summary>
        /// The first back press while the bar is minimized only expands it. A later press, with the
        /// bar in Default mode, navigates back without saving, as Cancel does.
        /// </summary>
        void Options_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // check if the application bar is minimized
            if (this.ApplicationBar.Mode == ApplicationBarMode.Minimized)
            {
                // expand the application bar
                this.ApplicationBar.Mode = ApplicationBarMode.Default;

                // cancel back navigation
                e.Cancel = true;
            }
        }

        private void doneButton_Click(object sender, EventArgs e)
        {
            if (trialMode)
            {
                // A trial user who ticked auto save is offered the full version, and OK opens the
                // store detail page. Either way the box is cleared before saving, so auto save is
                // stored as off.
                if (this.AutoSave.IsChecked.Value)
                {
                    if (MessageBox.Show(AppResources.FullVersionText, AppResources.BuyQuestionText, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        var market = new MarketplaceDetailTask();
                        market.Show();
                    }
                    this.AutoSave.IsChecked = false;
                }
            }
            // Every control is copied back, including unchanged ones, which were loaded from the
            // same settings in the constructor.
            settings.ImageSizeSetting = ImageSize.SelectedIndex;
            settings.SoundSetting = SoundSettings.IsChecked.Value;
            settings.FrameSkipSetting = FrameSkip.SelectedIndex;
            // Slider values are doubles and the cast truncates, so 49.8 is stored as 49.
            settings.VcTransparencySetting = (int) VCTransparency.Value;
            settings.VolumeSetting = (int) Volume.Value;
            settings.AudioFilterSetting = AudioFilter.SelectedIndex;
            settings.SixButtonsSetting = SixButtons.IsChecked.Value;
            settings.AutoSaveSetting = AutoSave.IsChecked.Value;

            NavigationService.GoBack();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Returns without touching settings, so edits made on this page are discarded.
            NavigationService.GoBack();
        }

        private void Button_Portrait_Click(object sender, RoutedEventArgs e)
        {
            // Opens the portrait layout editor; the landscape button below does the same for its
            // own page.
            NavigationService.Navigate(new Uri("/VirtualControlSetup.xaml", UriKind.Relative));
        }

        private void Button_Landscape_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/VirtualControlLandscapeSetup.xaml", UriKind.Relative));
        }

    }

}
