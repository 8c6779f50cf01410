/*
 * OnNavigatedTo chooses where the list comes from and hands the resulting GameDesc list to
 * GameList. ScanLocal and ScanCard build that list the same way: subfolders first, then only the
 * files that IsRom accepts, each sized through SizeText. Choosing an entry in
 * GameList_SelectionChanged either navigates back into this page with a new folder query or opens
 * GameView. Only the two-storage top list is ever serialized, so folder listings are scanned fresh
 * on every visit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Serialization;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Storage;
using Windows.Storage;

namespace PhoneDirect3DXamlAppInterop
{
    /// <summary>
    /// The game list: the ROM files and the folders of app storage and of the SD card. The top list
    /// is kept in games.xml and read back on the next visit; "reload=true" scans again. "folder"
    /// lists one folder, of the card when "sd" is True.
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        private const string ListFileName = "games.xml";
        /// <summary>
        /// IsRom lowercases the extension before comparing, so entries here must be lowercase;
        /// "GAME.BIN" matches ".bin".
        /// </summary>
        private static readonly string[] RomExtensions = { ".bin", ".gen", ".md", ".smd" };
        private XmlSerializer serializer = new XmlSerializer(typeof(List<GameDesc>));

        public MainPage()
        {
            InitializeComponent();
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            string folder, reload;
            List<GameDesc> games;
            if (NavigationContext.QueryString.TryGetValue("folder", out folder))
            {
                // The "sd" indexer throws if "folder" comes without "sd".
                // GameList_SelectionChanged always sends both, and it sends originSD as "True" or
                // "False", the same text as bool.TrueString.
                games = NavigationContext.QueryString["sd"] == bool.TrueString ? await ScanCard(folder) : await ScanLocal(folder);
            }
            else if ((NavigationContext.QueryString.TryGetValue("reload", out reload) && reload == "true") || !store.FileExists(ListFileName))
            {
                // In a rebuilt list, app-storage entries always come before card entries. When
                // there is no card, ScanCard adds nothing and the rebuild still succeeds.
                games = await ScanLocal("");
                games.AddRange(await ScanCard(""));
                // CreateFile replaces any earlier games.xml, so a reload overwrites the cached
                // list completely.
                using (IsolatedStorageFileStream stream = store.CreateFile(ListFileName))
                {
                    serializer.Serialize(stream, games);
                }
            }
            else
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(ListFileName, FileMode.Open, store))
                {
                    games = (List<GameDesc>)serializer.Deserialize(stream);
                }
            }
            // The index is cleared before the new list is set, so an old index never points into
            // the new items and tapping the same entry again raises SelectionChanged. The change
            // to -1 reaches the handler with a null SelectedItem, which it ignores.
            GameList.SelectedIndex = -1;
            GameList.ItemsSource = games;
        }

        private static bool IsRom(string name)
        {
            // A name without an extension gives "", which matches no entry, so such files are
            // skipped.
            return RomExtensions.Contains(Path.GetExtension(name).ToLowerInvariant());
        }

        private static string SizeText(long bytes)
        {
            // Sizes round up to whole kilobytes: 0 bytes gives "0 KB", 1 gives "1 KB", 1024 gives
            // "1 KB" and 1025 gives "2 KB".
            return (bytes + 1023) / 1024 + " KB";
        }

        private async Task<List<GameDesc>> ScanLocal(string path)
        {
            StorageFolder folder = ApplicationData.Current.LocalFolder;
            if (path.Length > 0)
            {
                // The path is relative to LocalFolder, and GetFolderAsync throws if that folder no
                // longer exists.
                folder = await folder.GetFolderAsync(path);
            }
            // Local entries keep a path relative to LocalFolder, built with Path.Combine.
            // Path.Combine("", "Sonic") is "Sonic", so root entries carry their bare name.
            List<GameDesc> games = (await folder.GetFoldersAsync()).Select(f => new GameDesc(Path.Combine(path, f.Name), "", f.Name, false, true)).ToList();
            foreach (StorageFile file in (await folder.GetFilesAsync()).Where(f => IsRom(f.Name)))
            {
                // Each ROM is opened only to read its length, so the scan opens every matching
                // file once.
                using (Stream stream = await file.OpenStreamForReadAsync())
                {
                    games.Add(new GameDesc(Path.Combine(path, file.Name), SizeText(stream.Length), file.Name, false, false));
                }
            }
            return games;
        }

        private async Task<List<GameDesc>> ScanCard(string path)
        {
            // Only the first external device is used; with none, the card contributes an empty
            // list.
            ExternalStorageDevice sdCard = (await ExternalStorage.GetExternalStorageDevicesAsync()).FirstOrDefault();
            if (sdCard == null)
            {
                return new List<GameDesc>();
            }
            ExternalStorageFolder folder = path.Length > 0 ? await sdCard.RootFolder.GetFolderAsync(path) : sdCard.RootFolder;
            // Card entries carry f.Path, the device's own path, rather than a path built here,
            // unlike ScanLocal.
            List<GameDesc> games = (await folder.GetFoldersAsync()).Select(f => new GameDesc(f.Path, "", f.Name, true, true)).ToList();
            foreach (ExternalStorageFile file in (await folder.GetFilesAsync()).Where(f => IsRom(f.Name)))
            {
                using (Stream stream = await file.OpenForReadAsync())
                {
                    games.Add(new GameDesc(file.Path, SizeText(stream.Length), file.Name, true, false));
                }
            }
            return games;
        }

        /// <summary>
        /// A folder opens its own list; a game opens GameView, by its name in app storage
        /// (infilename) or its path on the card (sdfilename).
        /// </summary>
        private void GameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the index is -1, including the reset made in
            // OnNavigatedTo, and the handler then returns without navigating.
            GameDesc game = GameList.SelectedItem as GameDesc;
            if (game == null)
            {
                return;
            }
            // Escaping keeps '&', '=' and spaces inside a path from breaking the query string that
            // OnNavigatedTo or GameView parses.
            string path = Uri.EscapeDataString(game.FilePath);
            if (game.isFolder)
            {
                NavigationService.Navigate(new Uri("/MainPage.xaml?folder=" + path + "&sd=" + game.originSD, UriKind.Relative));
            }
            else
            {
                NavigationService.Navigate(new Uri("/GameView.xaml?" + (game.originSD ? "sdfilename=" : "infilename=") + path, UriKind.Relative));
            }
        }
    }
}
