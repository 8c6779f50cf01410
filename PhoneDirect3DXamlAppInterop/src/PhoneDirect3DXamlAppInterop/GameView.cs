/*
 * Runs an emulator page that loads a game image, hands it to a Direct3D background component, and
 * drives that component from a hidden menu bar. DrawingSurfaceBackground_Loaded is the entry
 * point: it sets up rendering, hooks page events, picks one of three ROM sources from the query
 * string, then applies settings and key layout and rebuilds the six save-slot thumbnails. Show_ui
 * and hide_ui pause and resume emulation as the menu opens and closes. With auto-save on and
 * trialMode false, slot 0 holds a snapshot taken when the menu opens and restored when the menu is
 * closed by a tap or Play, while slots 1 to 6 are the user's save states chosen through the slot
 * list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using PhoneDirect3DXamlAppInterop.Resources;
using System.Windows.Input;
using PhoneDirect3DXamlAppComponent;
using Microsoft.Phone.Shell;
using AdRotator;
using System.Threading.Tasks;
using Windows.Foundation;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Storage;
using Windows.Storage;

namespace PhoneDirect3DXamlAppInterop
{
    public partial class GameView
    {
        /// <summary>
        /// Created once from m_d3dBackground and reused each time the page loads again.
        /// </summary>
        private object m_d3dContentProvider;
        /// <summary>
        /// Created on the first Loaded event and kept for the page's lifetime; every handler below
        /// assumes it is set.
        /// </summary>
        private Direct3DBackground m_d3dBackground = null;
        private AppSettings settings = new AppSettings();
        /// <summary>
        /// Starts false, so the first Toogle_Sound call enables sound.
        /// </summary>
        private bool soundEnable;
        /// <summary>
        /// Holds the ROM name used for loading and as the prefix of the slot thumbnail files, e.g.
        /// name plus "3.png" for slot 3.
        /// </summary>
        private string filename;
        private string fileID;
        /// <summary>
        /// Holds the whole game image read from the SD card, romLength bytes long.
        /// </summary>
        private byte[] romBuffer;
        private int romLength = 0;
        private bool trialMode = false;
        private bool loadFinished;
        private bool autoSave;
        private Microsoft.Phone.Marketplace.LicenseInformation licence = null;
        /// <summary>
        /// Backing list for StateList, with one entry for each save slot 1 to 6.
        /// </summary>
        private List<StateDef> StateListSource = new List<StateDef>();
        /// <summary>
        /// Selected save slot, 1 to 6; slot 0 is used only for the auto-save snapshot.
        /// </summary>
        private int currentState = 1;

        /// <summary>
        /// Values 0 to 13 are the indexes passed to setKey; KeyConfig sets only DPad through Mode.
        /// </summary>
        enum Buttons
        {
            DPad = 0, A, B, C, X, Y, Z, Start, Mode, Up, Down, Left, Right, Menu
        }

        /// <summary>
        /// Builds the menu bar hidden and half transparent; Show_ui and hide_ui toggle its
        /// visibility, which the other handlers read as the "menu open" flag.
        /// </summary>
        public GameView()
        {
            this.InitializeComponent();
            //Initilizes ApplicationBar buttons
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.IsVisible = false;
            ApplicationBar.Opacity = 0.5;
            ApplicationBar.Mode = ApplicationBarMode.Default;

            ApplicationBarIconButton button1 = new ApplicationBarIconButton(new Uri("/Assets/save.png", UriKind.Relative));
            button1.Text = AppResources.SaveStateButtonText;
            button1.Click += new EventHandler(State_Save);
            ApplicationBarIconButton button2 = new ApplicationBarIconButton(new Uri("/Assets/sync.png", UriKind.Relative));
            button2.Text = AppResources.LoadStateButtonText;
            button2.Click += new EventHandler(State_Load);
            ApplicationBarIconButton button3 = new ApplicationBarIconButton(new Uri("/Assets/feature.settings.png", UriKind.Relative));
            button3.Text = AppResources.SettingsButtonText;
            button3.Click += new EventHandler(Open_Settings);
            ApplicationBarIconButton button4 = new ApplicationBarIconButton(new Uri("/Assets/transport.play.png", UriKind.Relative));
            button4.Text = AppResources.PlayButtonText;
            button4.Click += new EventHandler(Play_Game);
            ApplicationBar.Buttons.Add(button1);
            ApplicationBar.Buttons.Add(button2);
            ApplicationBar.Buttons.Add(button3);
            ApplicationBar.Buttons.Add(button4);

            ApplicationBarMenuItem menuItem1 = new ApplicationBarMenuItem();
            menuItem1.Text = AppResources.LoadRomText;
            menuItem1.Click += new EventHandler(Load_Rom);
            ApplicationBarMenuItem menuItem2 = new ApplicationBarMenuItem();
            menuItem2.Text = AppResources.ResetText;
            menuItem2.Click += new EventHandler(Game_Reset);
            ApplicationBarMenuItem menuItem3 = new ApplicationBarMenuItem();
            menuItem3.Text = AppResources.CloseText;
            menuItem3.Click += new EventHandler(Exit);
            ApplicationBar.MenuItems.Add(menuItem1);
            ApplicationBar.MenuItems.Add(menuItem2);
            ApplicationBar.MenuItems.Add(menuItem3);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The ad control is disposed every time the page is left, including on the way to the
            // settings page.
            AdRotatorControl.Dispose();
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // In trial mode, coming back to an already loaded page reopens the menu, which also
            // pauses emulation.
            if (trialMode && loadFinished == true && this.ApplicationBar.IsVisible == false)
            {
                Show_ui();
            }
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Async void and started without await from Loaded, so the rest of Loaded, including
        /// UpdateStatesList and loadFinished, runs before the ROM has been read.
        /// </summary>
        private async void GetSDRom()
        {
            try
            {
                var sdcards = await ExternalStorage.GetExternalStorageDevicesAsync();
                // FirstOrDefault gives null when no card is present; that is thrown as an
                // ArgumentNullException, which the handler below turns into leaving the page.
                ExternalStorageDevice sdCard = sdcards.FirstOrDefault() ?? throw new ArgumentNullException("sdcards");
                ExternalStorageFile sdfile = await sdCard.GetFileAsync(filename);
                Stream gameImage = await sdfile.OpenForReadAsync();
                // Convert.ToInt32 throws OverflowException for a stream longer than int.MaxValue
                // bytes, which the last catch turns into leaving the page.
                romLength = Convert.ToInt32(gameImage.Length);
                romBuffer = new byte[romLength];
                // Read may return fewer bytes than asked for, so the loop keeps reading until
                // romLength bytes are in the buffer.
                int index = 0;
                while (index < romLength)
                {
                    index += gameImage.Read(romBuffer, index, romLength - index);
                }
                gameImage.Dispose();
            
                // A result of 1 from LoadRomStream sends the user back, or to MainPage when there
                // is no back entry.
                if (m_d3dBackground.LoadRomStream(romBuffer, romLength) == 1)
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                    else
                    {
                        NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                    }
                }
                // Settings, volume and key layout are applied after the ROM is loaded, in the same
                // order used by all three load paths.
                m_d3dBackground.setConfig(settings.ImageSizeSetting, settings.FrameSkipSetting, 3, settings.SoundSetting, settings.AudioFilterSetting, settings.SixButtonsSetting, settings.VcTransparencySetting);
                // The cast makes the division floating point, so a setting of 128 gives about 0.50
                // and 255 gives 1.0.
                m_d3dBackground.setVolume((float)settings.VolumeSetting / 255);
                KeyConfig();
                if (autoSave == true && trialMode == false)
                {
                    // With auto-save on, the slot 0 snapshot is restored as soon as the game
                    // starts.
                    m_d3dBackground.LoadState(0);
                }
            }
            catch (ArgumentNullException)
            {
                //No SD card or SD file inserted/opened
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                }
            }
            catch (OverflowException)
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                }
            }
        }

        /// <summary>
        /// Also async void and not awaited by Loaded, so the page finishes loading before the copy
        /// completes.
        /// </summary>
        private async void GetSharedRom()
        {
            try
            {
                // Copies the shared file into the local folder under its shared name, replacing
                // any earlier copy, so LoadRom can open it by that name.
                await Windows.Phone.Storage.SharedAccess.SharedStorageAccessManager.CopySharedFileAsync(Windows.Storage.ApplicationData.Current.LocalFolder, filename, NameCollisionOption.ReplaceExisting, fileID);

                // Same exit rule as the SD path: a result of 1 leaves the page.
                if (m_d3dBackground.LoadRom(filename) == 1)
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                    else
                    {
                        NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                    }
                }
                m_d3dBackground.setConfig(settings.ImageSizeSetting, settings.FrameSkipSetting, 3, settings.SoundSetting, settings.AudioFilterSetting, settings.SixButtonsSetting, settings.VcTransparencySetting);
                m_d3dBackground.setVolume((float)settings.VolumeSetting / 255);
                KeyConfig();
                if (autoSave == true && trialMode == false)
                {
                    m_d3dBackground.LoadState(0);
                }
            }
            catch (Exception ex)
            {
                // Any failure while copying or loading a shared file is logged and shown; the page
                // stays open without a game.
                System.Diagnostics.Debug.WriteLine(ex.Message);
                System.Windows.MessageBox.Show(ex.Message, "Error opening file", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Runs on every Loaded event, so the component, provider and handlers are created or added
        /// only when needed.
        /// </summary>
        private void DrawingSurfaceBackground_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_d3dBackground == null)
            {
                m_d3dBackground = new Direct3DBackground();
            }
            // Window bounds are in logical pixels, while the native resolution below is in
            // physical pixels.
            m_d3dBackground.WindowBounds = new Windows.Foundation.Size((float)Application.Current.Host.Content.ActualWidth, (float)Application.Current.Host.Content.ActualHeight);
            // ScaleFactor is a percentage, and adding 0.5 before Floor rounds to the nearest
            // pixel: a width of 480 at a factor of 150 gives 480 * 1.5 = 720.
            m_d3dBackground.NativeResolution = new Windows.Foundation.Size((float)Math.Floor(Application.Current.Host.Content.ActualWidth * Application.Current.Host.Content.ScaleFactor / 100.0f + 0.5f), (float)Math.Floor(Application.Current.Host.Content.ActualHeight * Application.Current.Host.Content.ScaleFactor / 100.0f + 0.5f));
            // Renders at the physical screen size, with no downscaling.
            m_d3dBackground.RenderResolution = m_d3dBackground.NativeResolution;

            if (m_d3dContentProvider == null)
            {
                m_d3dContentProvider = m_d3dBackground.CreateContentProvider();
            }

            DrawingSurfaceBackground.SetBackgroundContentProvider(m_d3dContentProvider);
            // The component gets touch input directly through the manipulation handler.
            DrawingSurfaceBackground.SetBackgroundManipulationHandler(m_d3dBackground);

            // Loaded fires again when the page is shown again, so the handlers are removed before
            // they are added, to run once for each event.
            OrientationChanged -= new EventHandler<OrientationChangedEventArgs>(Page_OrientationChanged);
            BackKeyPress -= new EventHandler<System.ComponentModel.CancelEventArgs>(GameView_BackKeyPress);
            MouseLeftButtonDown -= new MouseButtonEventHandler(GameView_MouseLeftButtonDown);
            OrientationChanged += new EventHandler<OrientationChangedEventArgs>(Page_OrientationChanged);
            BackKeyPress += new EventHandler<System.ComponentModel.CancelEventArgs>(GameView_BackKeyPress);
            MouseLeftButtonDown += new MouseButtonEventHandler(GameView_MouseLeftButtonDown);

            // Read before any load path runs, because each path checks it to restore slot 0.
            autoSave = settings.AutoSaveSetting;
            // The three query keys are tried in this order, and only the first one found is used.
            if (NavigationContext.QueryString.TryGetValue("sdfilename", out filename))
            {
                // Keeps only the text after the last "//", or the whole string when it has none.
                filename = filename.Contains("//") ? filename.Substring(filename.LastIndexOf("//") + 2) : filename;
                // The component is given the trimmed name, which is also used as the thumbnail
                // prefix.
                m_d3dBackground.Filename = filename;
                GetSDRom();
            }
            else if (NavigationContext.QueryString.TryGetValue("fileToken",out fileID))
            {
                try
                {
                    // Resolves the shared token to a file name; on failure the error is shown and
                    // the rest of Loaded is skipped.
                    filename = Windows.Phone.Storage.SharedAccess.SharedStorageAccessManager.GetSharedFileName(fileID);
                }
                catch(System.IO.IOException ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Error opening file", MessageBoxButton.OK);
                    return;
                }
                m_d3dBackground.Filename = filename;
                GetSharedRom();
            }
            else if (NavigationContext.QueryString.TryGetValue("infilename", out filename))
            {                
                m_d3dBackground.Filename = filename;
                // Je "charge" la ROM directement en lui passant le chemin complet -> Il se chargera de gerer
                if (m_d3dBackground.LoadRom(filename) == 1)
                {
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                    else
                    {
                        NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                    }
                }
                m_d3dBackground.setConfig(settings.ImageSizeSetting, settings.FrameSkipSetting, 3, settings.SoundSetting, settings.AudioFilterSetting, settings.SixButtonsSetting, settings.VcTransparencySetting);
                m_d3dBackground.setVolume((float)settings.VolumeSetting / 255);
                KeyConfig();
                // Same restore rule as the other paths: only with auto-save on and outside trial
                // mode.
                if (autoSave == true && trialMode == false)
                {
                    m_d3dBackground.LoadState(0);
                }
            }

            if (ApplicationBar.IsVisible == true)
            {
                //no pointer events to the game while menu is visible
                m_d3dBackground.Pause();
            }
            // In trial mode the ad is refreshed on each load.
            if (trialMode == true)
            {
                AdRotatorControl.Invalidate(false);
            }
            // Uses whichever name the chosen path set, so the thumbnails match that ROM.
            UpdateStatesList(filename);
            // Read by OnNavigatedTo to decide whether to reopen the menu when the page is shown
            // again.
            loadFinished = true;
        }

        /// <summary>
        /// Sends each on-screen control's four layout values from settings to the component, in the
        /// order X, Y, XL, YL, together with its Buttons index.
        /// </summary>
        private void KeyConfig()
        {
            // Runs i from 0 to 8 (DPad to Mode), so Up, Down, Left, Right and Menu get no layout,
            // and the default branch is not reached in this range.
            for (int i = (int)Buttons.DPad; i < (int)Buttons.Up; i++)
            {
                switch ((Buttons)i)
                {
                    case Buttons.DPad:
                        m_d3dBackground.setKey(i, settings.PadKeyXSetting, settings.PadKeyYSetting, settings.PadKeyXLSetting, settings.PadKeyYLSetting);
                        break;
                    case Buttons.A:
                        m_d3dBackground.setKey(i, settings.AKeyXSetting, settings.AKeyYSetting, settings.AKeyXLSetting, settings.AKeyYLSetting);
                        break;
                    case Buttons.B:
                        m_d3dBackground.setKey(i, settings.BKeyXSetting, settings.BKeyYSetting, settings.BKeyXLSetting, settings.BKeyYLSetting);
                        break;
                    case Buttons.C:
                        m_d3dBackground.setKey(i, settings.CKeyXSetting, settings.CKeyYSetting, settings.CKeyXLSetting, settings.CKeyYLSetting);
                        break;
                    case Buttons.X:
                        m_d3dBackground.setKey(i, settings.XKeyXSetting, settings.XKeyYSetting, settings.XKeyXLSetting, settings.XKeyYLSetting);
                        break;
                    case Buttons.Y:
                        m_d3dBackground.setKey(i, settings.YKeyXSetting, settings.YKeyYSetting, settings.YKeyXLSetting, settings.YKeyYLSetting);
                        break;
                    case Buttons.Z:
                        m_d3dBackground.setKey(i, settings.ZKeyXSetting, settings.ZKeyYSetting, settings.ZKeyXLSetting, settings.ZKeyYLSetting);
                        break;
                    case Buttons.Start:
                        m_d3dBackground.setKey(i, settings.StKeyXSetting, settings.StKeyYSetting, settings.StKeyXLSetting, settings.StKeyYLSetting);
                        break;
                    case Buttons.Mode:
                        m_d3dBackground.setKey(i, settings.SlKeyXSetting, settings.SlKeyYSetting, settings.SlKeyXLSetting, settings.SlKeyYLSetting);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds one entry for each slot 1 to 6: the saved screenshot if one exists, otherwise a
        /// shared placeholder image.
        /// </summary>
        private void UpdateStatesList(string file_name)
        {
            StateListSource.Clear();
            IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication();
            for (int i = 1; i < 7; i++ )
            {
                StateDef image;
                // The name checked here is the one Save_State_Image writes, e.g. file_name plus
                // "2.png" for slot 2.
                if (file.FileExists(file_name + Convert.ToString(i) + ".png"))
                {
                    // The existence check uses the isolated store, but the entry is given the
                    // local-folder path so an image source can load it.
                    image = new StateDef(Windows.Storage.ApplicationData.Current.LocalFolder.Path + "/" + file_name + Convert.ToString(i) + ".png", i);                    
                }
                else
                {
                    image = new StateDef("assets/stateimage.png", i);
                }
                StateListSource.Add(image);
            }
            file.Dispose();
            // Clearing ItemsSource first makes the list bind again to the same List object, whose
            // contents have changed.
            StateList.ItemsSource = null;
            StateList.ItemsSource = StateListSource;
        }

        /// <summary>
        /// A tap while the menu is open closes it and, with auto-save on, restores the snapshot
        /// taken when it opened; taps with the menu closed do nothing here.
        /// </summary>
        private void GameView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (trialMode == false)
            {
                if (this.ApplicationBar.IsVisible == true)
                {
                    if (autoSave == true && trialMode == false)
                    {
                        m_d3dBackground.LoadState(0);
                    }
                    hide_ui();
                }                
            }
        }

        /// <summary>
        /// The first Back press opens the menu and is cancelled; a press while the menu is open is
        /// not cancelled, so the page navigates back.
        /// </summary>
        private void GameView_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.ApplicationBar.IsVisible == false)
            {
                // Show game menu
                Show_ui();
                e.Cancel = true;
            }
            else
            {
                AdRotatorControl.Visibility = System.Windows.Visibility.Collapsed;
                SystemTray.IsVisible = false;
                this.ApplicationBar.IsVisible = true;
            }
        }

        /// <summary>
        /// Copies the current frame into a bitmap and writes it as the PNG thumbnail for
        /// currentState.
        /// </summary>
        private async Task Save_State_Image()
        {
            int x, y, width, height;
            // Width and height come back from the component through the out parameters.
            var Pixels = this.m_d3dBackground.GetFramebuffer(out width, out height);
            WriteableBitmap bmp = new WriteableBitmap(width, height);
            var bPixels = bmp.Pixels;
            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    // Destination rows are width entries apart, while source rows are read with a
                    // fixed step of 320 entries.
                    bPixels[x + width * y] = Pixels[x + 320 * y];
                }
            }
            try
            {
                // Uses the same file name that UpdateStatesList looks for, but the list is rebuilt
                // only in Loaded, so a new thumbnail appears after the page loads again.
                string state_filename = filename + Convert.ToString(currentState) + ".png";

                // ReplaceExisting overwrites the picture of an earlier save in the same slot.
                Windows.Storage.StorageFile outputfile = await Windows.Storage.ApplicationData.Current.LocalFolder.CreateFileAsync(state_filename, Windows.Storage.CreationCollisionOption.ReplaceExisting);
                using (Stream output = await outputfile.OpenStreamForWriteAsync())
                {
                    bmp.WritePNG(output);
                }
            }
            catch (UnauthorizedAccessException)
            {
                //Save denied
            }
        }

        /// <summary>
        /// Saves the emulator state to the selected slot before taking its picture, then closes the
        /// menu in both branches.
        /// </summary>
        private async void State_Save(object sender, EventArgs e)
        {
            if (trialMode == false)
            {
                m_d3dBackground.SaveState(currentState);
                await Save_State_Image();
            }
            else
            {
                // In trial mode, saving is replaced by an offer to open the store page.
                var result = MessageBox.Show(AppResources.FullVersionText, AppResources.BuyQuestionText, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    Microsoft.Phone.Tasks.MarketplaceDetailTask marketplaceDetailTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
                    marketplaceDetailTask.Show();
                }
            }
            hide_ui();
        }

        /// <summary>
        /// Goes back to MainPage with reload=true so another ROM can be picked.
        /// </summary>
        private void Load_Rom(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/MainPage.xaml?reload=true", UriKind.Relative));
        }

        /// <summary>
        /// Loads the selected slot and closes the menu; hide_ui itself does not restore slot 0, so
        /// the loaded slot is kept.
        /// </summary>
        private void State_Load(object sender, EventArgs e)
        {
            if (trialMode == false)
            {
                m_d3dBackground.LoadState(currentState);
            }
            else
            {
                var result = MessageBox.Show(AppResources.FullVersionText, AppResources.BuyQuestionText, MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.OK)
                {
                    Microsoft.Phone.Tasks.MarketplaceDetailTask marketplaceDetailTask = new Microsoft.Phone.Tasks.MarketplaceDetailTask();
                    marketplaceDetailTask.Show();
                }
            }
            hide_ui();
        }

        /// <summary>
        /// Resets the running game and closes the menu.
        /// </summary>
        private void Game_Reset(object sender, EventArgs e)
        {
            m_d3dBackground.Reset();
            hide_ui();
        }

        private void Exit(object sender, EventArgs e)
        {
            m_d3dBackground.Exit();
        }

        /// <summary>
        /// Flips soundEnable and the component's sound together, then closes the menu and restores
        /// slot 0 as leaving the menu does elsewhere.
        /// </summary>
        private void Toogle_Sound(object sender, EventArgs e)
        {
            if (soundEnable == true)
            {
                m_d3dBackground.DisableSound();
                soundEnable = false;
            }
            else
            {
                m_d3dBackground.EnableSound();
                soundEnable = true;
            }
            hide_ui();
            if (autoSave == true && trialMode == false)
            {
                m_d3dBackground.LoadState(0);
            }
        }

        private void Page_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Passes the page orientation to the component as its integer enum value.
            m_d3dBackground.SetOrientation((int)e.Orientation);
        }

        /// <summary>
        /// Does nothing when the menu is already hidden, so it can be called more than once without
        /// resuming twice.
        /// </summary>
        private void hide_ui()
        {
            if (this.ApplicationBar.IsVisible == true)
            {
                m_d3dBackground.Resume();

                SystemTray.IsVisible = false;
                AdRotatorControl.Visibility = System.Windows.Visibility.Collapsed;
                this.ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Pauses emulation before saving slot 0, so the snapshot matches the frame shown behind
        /// the menu.
        /// </summary>
        private void Show_ui()
        {
            SystemTray.IsVisible = true;
            this.ApplicationBar.IsVisible = true;
            m_d3dBackground.Pause();
            if (trialMode == true)
            {
                AdRotatorControl.Visibility = System.Windows.Visibility.Visible;
                AdRotatorControl.Invalidate(false);
            }
            if (autoSave == true && trialMode == false)
            {
                m_d3dBackground.SaveState(0);
            }
        }

        private void Open_Settings(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Options.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Same effect as tapping the game with the menu open: close it, then restore slot 0 with
        /// auto-save on.
        /// </summary>
        private void Play_Game(object sender, EventArgs e)
        {
            if (this.ApplicationBar.IsVisible == true)
            {
                hide_ui();
                if (autoSave == true && trialMode == false)
                {
                    m_d3dBackground.LoadState(0);
                }
            }
        }

        private void Choose_Slot(object sender, EventArgs e)
        { 
        }

        private void StateButton_Click(object sender, RoutedEventArgs e)
        {
            // Each slot button's DataContext is the StateDef it was built from, so tapping the
            // third entry sets currentState to 3 and the next save writes slot 3.
            StateDef state = (StateDef)((Button)sender).DataContext;
            currentState = Convert.ToInt32(state.id);
        }
    }
}
