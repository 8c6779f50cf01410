/*
 * Lets the user drag the nine portrait virtual-controller elements on a canvas and save where they
 * end up. On Loaded, each element is placed at Canvas.Left/Top values read from the portrait
 * (…XSetting/…YSetting) properties of an AppSettings instance. A drag moves only the element's
 * translate offset. Done adds each offset into the stored coordinates, Defaults writes fixed
 * coordinates and clears every offset, and Cancel leaves the settings untouched. The application
 * bar is always shown, starts minimized, and the first back press expands it instead of leaving
 * the page.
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
    public partial class VirtualControlSetup : PhoneApplicationPage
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

        public VirtualControlSetup()
        {
            InitializeComponent();

            // The bar is built in code, visible but minimized, so its buttons show only after it
            // is expanded by a tap or by the back-key handler.
            ApplicationBar = new ApplicationBar();

            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.IsVisible = true;
            ApplicationBar.Opacity = 0.5;
            ApplicationBar.Mode =  ApplicationBarMode.Minimized;

            // Buttons are added below in the order Done, Cancel, Defaults, which is the order they
            // appear on the bar.
            ApplicationBarIconButton okButton = new ApplicationBarIconButton(new Uri("/Assets/check.png", UriKind.Relative));
            okButton.Text = AppResources.DoneButtonText;
            okButton.Click += doneButton_Click;

            ApplicationBarIconButton cancelButton = new ApplicationBarIconButton(new Uri("/Assets/cancel.png", UriKind.Relative));
            cancelButton.Text = AppResources.CancelText;
            cancelButton.Click += cancelButton_Click;
            
            ApplicationBarIconButton restoreButton = new ApplicationBarIconButton(new Uri("/Assets/sync.png", UriKind.Relative));
            restoreButton.Text = AppResources.DefaultsButtonText ;
            restoreButton.Click += defaultButton_Click;

            ApplicationBar.Buttons.Add(okButton);
            ApplicationBar.Buttons.Add(cancelButton);
            ApplicationBar.Buttons.Add(restoreButton);

            // Wired after the bar exists because the back handler reads ApplicationBar.Mode.
            BackKeyPress += new EventHandler<CancelEventArgs>(VirtualControlSetup_BackKeyPress);
            Loaded += VirtualControlSetup_Loaded;
        }

        /// <summary>
        /// Sets the base position of each element from the portrait settings; Done later adds drag
        /// offsets to these same values. Example: AKeyXSetting 260 and AKeyYSetting 700 put the A
        /// element's top-left corner at (260, 700).
        /// </summary>
        void VirtualControlSetup_Loaded(object sender, RoutedEventArgs e)
        {
            Canvas.SetLeft(PadKey, settings.PadKeyXSetting);
            Canvas.SetLeft(AKey, settings.AKeyXSetting);
            Canvas.SetLeft(BKey, settings.BKeyXSetting);
            Canvas.SetLeft(CKey, settings.CKeyXSetting);
            Canvas.SetLeft(XKey, settings.XKeyXSetting);
            Canvas.SetLeft(YKey, settings.YKeyXSetting);
            Canvas.SetLeft(ZKey, settings.ZKeyXSetting);
            Canvas.SetLeft(StKey, settings.StKeyXSetting);
            Canvas.SetLeft(SlKey, settings.SlKeyXSetting);

            Canvas.SetTop(PadKey, settings.PadKeyYSetting);
            Canvas.SetTop(AKey, settings.AKeyYSetting);
            Canvas.SetTop(BKey, settings.BKeyYSetting);
            Canvas.SetTop(CKey, settings.CKeyYSetting);
            Canvas.SetTop(XKey, settings.XKeyYSetting);
            Canvas.SetTop(YKey, settings.YKeyYSetting);
            Canvas.SetTop(ZKey, settings.ZKeyYSetting);
            Canvas.SetTop(StKey, settings.StKeyYSetting);            
            Canvas.SetTop(SlKey, settings.SlKeyYSetting);
        }

        /// <summary>
        /// While the bar is minimized, back only expands it and cancels the navigation; in Default
        /// mode, back leaves the page without saving, just like Cancel.
        /// </summary>
        private void VirtualControlSetup_BackKeyPress(object sender, CancelEventArgs e)
        {
            if (ApplicationBar.Mode == ApplicationBarMode.Minimized)
            {
                ApplicationBar.Mode = ApplicationBarMode.Default;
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
                // int cast drops the fraction toward zero. Example: AKeyXSetting 260 with
                // translate.X 20.9 becomes 280, and translate.X -5.5 gives 255.
                settings.PadKeyXSetting += (int)PadKey.translate.X;
                settings.AKeyXSetting += (int)AKey.translate.X;
                settings.BKeyXSetting += (int)BKey.translate.X;
                settings.CKeyXSetting += (int)CKey.translate.X;
                settings.XKeyXSetting += (int)XKey.translate.X;
                settings.YKeyXSetting += (int)YKey.translate.X;
                settings.ZKeyXSetting += (int)ZKey.translate.X;
                settings.StKeyXSetting += (int)StKey.translate.X;
                settings.SlKeyXSetting += (int)SlKey.translate.X;

                // Vertical offsets are added the same way; the offsets are not cleared here
                // because the page is left right afterwards.
                settings.PadKeyYSetting += (int)PadKey.translate.Y;
                settings.AKeyYSetting += (int)AKey.translate.Y;
                settings.BKeyYSetting += (int)BKey.translate.Y;
                settings.CKeyYSetting += (int)CKey.translate.Y;
                settings.XKeyYSetting += (int)XKey.translate.Y;
                settings.YKeyYSetting += (int)YKey.translate.Y;
                settings.ZKeyYSetting += (int)ZKey.translate.Y;
                settings.StKeyYSetting += (int)StKey.translate.Y;
                settings.SlKeyYSetting += (int)SlKey.translate.Y;

            }

            // Runs on every path, including after the store page has been opened or the defaults
            // restored.
            NavigationService.GoBack();

        }

        /// <summary>
        /// Writes the fixed portrait layout, clears every offset, then repositions the elements.
        /// Clearing must come first so each element shows exactly at its default, and so a
        /// following Done does not add a stale offset on top of the defaults. Unlike the landscape
        /// page, the bar's mode is left as it is.
        /// </summary>
        private void defaultButton_Click(object sender, EventArgs e)
        {

            // Portrait
            settings.PadKeyXSetting = 10;
            // A/B/C and X/Y/Z share the columns 260, 335 and 410, spaced 75 apart.
            settings.AKeyXSetting = 260;
            settings.BKeyXSetting = 335;
            settings.CKeyXSetting = 410;
            settings.XKeyXSetting = 260;
            settings.YKeyXSetting = 335;
            settings.ZKeyXSetting = 410;
            settings.StKeyXSetting = 265;
            settings.SlKeyXSetting = 175;

            // In each column X/Y/Z sit 60 above A/B/C (700 vs 640, 675 vs 615, 645 vs 585), and
            // both rows step upward from left to right; St and Sl share the row at 420.
            settings.PadKeyYSetting = 560;
            settings.AKeyYSetting = 700;
            settings.BKeyYSetting = 675;
            settings.CKeyYSetting = 645;
            settings.XKeyYSetting = 640;
            settings.YKeyYSetting = 615;
            settings.ZKeyYSetting = 585;
            settings.StKeyYSetting = 420;
            settings.SlKeyYSetting = 420;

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
            Canvas.SetLeft(PadKey, settings.PadKeyXSetting);
            Canvas.SetLeft(AKey, settings.AKeyXSetting);
            Canvas.SetLeft(BKey, settings.BKeyXSetting);
            Canvas.SetLeft(CKey, settings.CKeyXSetting);
            Canvas.SetLeft(XKey, settings.XKeyXSetting);
            Canvas.SetLeft(YKey, settings.YKeyXSetting);
            Canvas.SetLeft(ZKey, settings.ZKeyXSetting);
            Canvas.SetLeft(StKey, settings.StKeyXSetting);
            Canvas.SetLeft(SlKey, settings.SlKeyXSetting);

            Canvas.SetTop(PadKey, settings.PadKeyYSetting);
            Canvas.SetTop(AKey, settings.AKeyYSetting);
            Canvas.SetTop(BKey, settings.BKeyYSetting);
            Canvas.SetTop(CKey, settings.CKeyYSetting);
            Canvas.SetTop(XKey, settings.XKeyYSetting);
            Canvas.SetTop(YKey, settings.YKeyYSetting);
            Canvas.SetTop(ZKey, settings.ZKeyYSetting);
            Canvas.SetTop(StKey, settings.StKeyYSetting);
            Canvas.SetTop(SlKey, settings.SlKeyYSetting);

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
