/*
 * Lets the user drag the nine landscape virtual-controller elements on a canvas and save where
 * they end up. On Loaded, each element is placed at Canvas.Left/Top values read from the landscape
 * (…XL/…YL) properties of an AppSettings instance. A drag moves only the element's translate
 * offset and leaves those stored values alone. Done adds each offset into the stored coordinates,
 * Defaults writes fixed coordinates and clears every offset, and Cancel leaves the settings
 * untouched. The application bar starts hidden, and the first back press reveals it instead of
 * leaving the page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using DragImage;
using PhoneDirect3DXamlAppInterop.Resources;


namespace PhoneDirect3DXamlAppInterop
{
    public partial class VirtualControlLandscapeSetup : PhoneApplicationPage
    {
        /// <summary>
        /// Single instance shared by all handlers: Loaded reads positions from it, while Done and
        /// Defaults write them back.
        /// </summary>
        AppSettings settings = new AppSettings();

        /// <summary>
        /// Read only by doneButton_Click; a bool field starts false, and while it is false Done
        /// saves the drag offsets instead of offering the purchase.
        /// </summary>
        private bool trialMode;
        private LicenseInformation licence;

        public VirtualControlLandscapeSetup()
        {
            InitializeComponent();

            // The bar is built in code, so its three buttons and handlers are attached here; it
            // starts hidden and with no menu, and only the back-key handler makes it visible.
            ApplicationBar = new ApplicationBar();

            ApplicationBar.IsMenuEnabled = false;
            ApplicationBar.IsVisible = false;
            ApplicationBar.Opacity = 0.5;
            ApplicationBar.Mode = ApplicationBarMode.Default;

            // Buttons are added below in the order Done, Cancel, Defaults, which is the order they
            // appear on the bar.
            ApplicationBarIconButton okButton = new ApplicationBarIconButton(new Uri("/Assets/check.png", UriKind.Relative));
            okButton.Text = AppResources.DoneButtonText;
            okButton.Click += doneButton_Click;

            ApplicationBarIconButton cancelButton = new ApplicationBarIconButton(new Uri("/Assets/cancel.png", UriKind.Relative));
            cancelButton.Text = AppResources.CancelText;
            cancelButton.Click += cancelButton_Click;

            ApplicationBarIconButton restoreButton = new ApplicationBarIconButton(new Uri("/Assets/sync.png", UriKind.Relative));
            restoreButton.Text = AppResources.DefaultsButtonText;
            restoreButton.Click += defaultButton_Click;

            ApplicationBar.Buttons.Add(okButton);
            ApplicationBar.Buttons.Add(cancelButton);
            ApplicationBar.Buttons.Add(restoreButton);

            // Wired after the bar exists because the back handler reads ApplicationBar.IsVisible.
            BackKeyPress += new EventHandler<CancelEventArgs>(VirtualControlSetup_BackKeyPress);
            Loaded += VirtualControlSetup_Loaded;
        }

        /// <summary>
        /// Sets the base position of each element from the landscape settings; Done later adds drag
        /// offsets to these same values. Example: AKeyXLSetting 560 and AKeyYLSetting 380 put the A
        /// element's top-left corner at (560, 380).
        /// </summary>
        void VirtualControlSetup_Loaded(object sender, RoutedEventArgs e)
        {
            Canvas.SetLeft(PadKey, settings.PadKeyXLSetting);
            Canvas.SetLeft(AKey, settings.AKeyXLSetting);
            Canvas.SetLeft(BKey, settings.BKeyXLSetting);
            Canvas.SetLeft(CKey, settings.CKeyXLSetting);
            Canvas.SetLeft(XKey, settings.XKeyXLSetting);
            Canvas.SetLeft(YKey, settings.YKeyXLSetting);
            Canvas.SetLeft(ZKey, settings.ZKeyXLSetting);
            Canvas.SetLeft(StKey, settings.StKeyXLSetting);
            Canvas.SetLeft(SlKey, settings.SlKeyXLSetting);

            Canvas.SetTop(PadKey, settings.PadKeyYLSetting);
            Canvas.SetTop(AKey, settings.AKeyYLSetting);
            Canvas.SetTop(BKey, settings.BKeyYLSetting);
            Canvas.SetTop(CKey, settings.CKeyYLSetting);
            Canvas.SetTop(XKey, settings.XKeyYLSetting);
            Canvas.SetTop(YKey, settings.YKeyYLSetting);
            Canvas.SetTop(ZKey, settings.ZKeyYLSetting);
            Canvas.SetTop(StKey, settings.StKeyYLSetting);
            Canvas.SetTop(SlKey, settings.SlKeyYLSetting);
        }

        /// <summary>
        /// While the bar is hidden, back only shows it and cancels the navigation; once it is
        /// visible, back leaves the page without saving, just like Cancel.
        /// </summary>
        private void VirtualControlSetup_BackKeyPress(object sender, CancelEventArgs e)
        {
            if (!ApplicationBar.IsVisible)
            {
                ApplicationBar.IsVisible = true;
                e.Cancel = true;
            }

        }

        /// <summary>
        /// In trial mode nothing from the drag is saved: OK opens the store details page, and any
        /// other answer resets the layout through defaultButton_Click. Every branch then reaches
        /// GoBack.
        /// </summary>
        private void doneButton_Click(object sender, EventArgs e)
        {
            if (this.trialMode)
            {
                MessageBoxResult result;
                result = MessageBox.Show(AppResources.FullVersionText, AppResources.BuyQuestionText, MessageBoxButton.OKCancel);

                // If the buy button was selected...
                if (result == MessageBoxResult.OK)
                {
                    MarketplaceDetailTask marketplace = new MarketplaceDetailTask();
                    marketplace.Show();
                }
                else
                {
                    // go back to default
                    defaultButton_Click(sender, e);
                }
            }
            else
            {
                // Each stored coordinate grows by the element's horizontal drag offset, and the
                // int cast drops the fraction toward zero. Example: AKeyXLSetting 560 with
                // translate.X 37.6 becomes 597, and translate.X -3.9 gives 557.
                settings.PadKeyXLSetting += (int)PadKey.translate.X;
                settings.AKeyXLSetting += (int)AKey.translate.X;
                settings.BKeyXLSetting += (int)BKey.translate.X;
                settings.CKeyXLSetting += (int)CKey.translate.X;
                settings.XKeyXLSetting += (int)XKey.translate.X;
                settings.YKeyXLSetting += (int)YKey.translate.X;
                settings.ZKeyXLSetting += (int)ZKey.translate.X;
                settings.StKeyXLSetting += (int)StKey.translate.X;
                settings.SlKeyXLSetting += (int)SlKey.translate.X;

                // Vertical offsets are added the same way; the offsets are not cleared here
                // because the page is left right afterwards.
                settings.PadKeyYLSetting += (int)PadKey.translate.Y;
                settings.AKeyYLSetting += (int)AKey.translate.Y;
                settings.BKeyYLSetting += (int)BKey.translate.Y;
                settings.CKeyYLSetting += (int)CKey.translate.Y;
                settings.XKeyYLSetting += (int)XKey.translate.Y;
                settings.YKeyYLSetting += (int)YKey.translate.Y;
                settings.ZKeyYLSetting += (int)ZKey.translate.Y;
                settings.StKeyYLSetting += (int)StKey.translate.Y;
                settings.SlKeyYLSetting += (int)SlKey.translate.Y;

             }

            // Runs on every path, including after the store page has been opened or the defaults
            // restored.
            NavigationService.GoBack();

        }

        /// <summary>
        /// Writes the fixed landscape layout, clears every offset, then repositions the elements.
        /// Clearing must come first so each element shows exactly at its default, and so a
        /// following Done does not add a stale offset on top of the defaults.
        /// </summary>
        private void defaultButton_Click(object sender, EventArgs e)
        {

            // Landscape
            settings.PadKeyXLSetting = 10;
            // A/B/C and X/Y/Z share the columns 560, 635 and 710, spaced 75 apart.
            settings.AKeyXLSetting = 560;
            settings.BKeyXLSetting = 635;
            settings.CKeyXLSetting = 710;
            settings.XKeyXLSetting = 560;
            settings.YKeyXLSetting = 635;
            settings.ZKeyXLSetting = 710;
            settings.StKeyXLSetting = 406;
            settings.SlKeyXLSetting = 330;

            // In each column X/Y/Z sit 60 above A/B/C (380 vs 320, 350 vs 290, 325 vs 265), and
            // both rows step upward from left to right.
            settings.PadKeyYLSetting = 250;
            settings.AKeyYLSetting = 380;
            settings.BKeyYLSetting = 350;
            settings.CKeyYLSetting = 325;
            settings.XKeyYLSetting = 320;
            settings.YKeyYLSetting = 290;
            settings.ZKeyYLSetting = 265;
            settings.StKeyYLSetting = 20;
            settings.SlKeyYLSetting = 20;
            
            // Reset State.
            PadKey.translate.X = 0; 
            // Zeroes the drag offset on both axes of every element, so after this the Canvas
            // position alone decides where each element is drawn.
            PadKey.translate.Y = 0; 
            AKey.translate.X = 0; 
            AKey.translate.Y = 0; 
            BKey.translate.X = 0; 
            BKey.translate.Y = 0; 
            CKey.translate.X = 0; 
            CKey.translate.Y = 0; 
            XKey.translate.X = 0; 
            XKey.translate.Y = 0; 
            YKey.translate.X = 0; 
            YKey.translate.Y = 0; 
            ZKey.translate.X = 0; 
            ZKey.translate.Y = 0; 
            StKey.translate.X = 0; 
            StKey.translate.Y = 0; 
            SlKey.translate.X = 0; 
            SlKey.translate.Y = 0; 

            // Applies the new defaults at once, so the user sees the reset without reloading the
            // page.
            Canvas.SetLeft(PadKey, settings.PadKeyXLSetting);
            Canvas.SetLeft(AKey, settings.AKeyXLSetting);
            Canvas.SetLeft(BKey, settings.BKeyXLSetting);
            Canvas.SetLeft(CKey, settings.CKeyXLSetting);
            Canvas.SetLeft(XKey, settings.XKeyXLSetting);
            Canvas.SetLeft(YKey, settings.YKeyXLSetting);
            Canvas.SetLeft(ZKey, settings.ZKeyXLSetting);
            Canvas.SetLeft(StKey, settings.StKeyXLSetting);
            Canvas.SetLeft(SlKey, settings.SlKeyXLSetting);

            Canvas.SetTop(PadKey, settings.PadKeyYLSetting);
            Canvas.SetTop(AKey, settings.AKeyYLSetting);
            Canvas.SetTop(BKey, settings.BKeyYLSetting);
            Canvas.SetTop(CKey, settings.CKeyYLSetting);
            Canvas.SetTop(XKey, settings.XKeyYLSetting);
            Canvas.SetTop(YKey, settings.YKeyYLSetting);
            Canvas.SetTop(ZKey, settings.ZKeyYLSetting);
            Canvas.SetTop(StKey, settings.StKeyYLSetting);
            Canvas.SetTop(SlKey, settings.SlKeyYLSetting);

            // Hides the bar again, so the next back press only reveals it; in trial mode this runs
            // just before doneButton_Click calls GoBack.
            ApplicationBar.IsVisible = false;

        }

        /// <summary>
        /// Leaves without writing any drag offset into settings.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {

            NavigationService.GoBack();
        }
    }
}
