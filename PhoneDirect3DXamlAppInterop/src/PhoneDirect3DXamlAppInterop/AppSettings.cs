/*
 * Every property goes through the same two helpers, and [CallerMemberName] supplies the property's
 * own name as the storage key. Renaming a property therefore orphans the value saved under the old
 * name, and the property falls back to its default. Defaults are never written to storage: a
 * getter returns its literal only while the key is absent, so changing a literal in code changes
 * what users see until they set that option. Each virtual key has four positions that are read and
 * written one property at a time, so nothing here keeps a key's X and Y consistent with each
 * other.
 */
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;

namespace PhoneDirect3DXamlAppInterop
{
    /// <summary>
    /// The options and the virtual keys' positions (portrait X/Y, landscape XL/YL), each kept in
    /// IsolatedStorageSettings under its property name and saved as soon as it is set. The key
    /// defaults are the layouts that the Defaults buttons of the two setup pages write.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// ApplicationSettings is the one store for the whole app, so every AppSettings instance
        /// reads and writes the same dictionary, and a value set through one instance is seen by
        /// all the others.
        /// </summary>
        private IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>
        /// When this is called from the ImageSizeSetting getter, key is "ImageSizeSetting". The (T)
        /// cast is an unboxing cast, so a value stored under that key with another type, such as a
        /// long read as int, throws instead of falling back to defaultValue.
        /// </summary>
        private T GetValueOrDefault<T>(T defaultValue, [CallerMemberName] string key = null)
        {
            return settings.Contains(key) ? (T)settings[key] : defaultValue;
        }

        /// <summary>
        /// Save writes the whole dictionary on every call, so setting N properties in a row saves N
        /// times.
        /// </summary>
        private void AddOrUpdateValue(object value, [CallerMemberName] string key = null)
        {
            // The indexer adds a missing key or replaces an existing one, so no Contains check is
            // needed before it.
            settings[key] = value;
            settings.Save();
        }

        /// <summary>
        /// An int option that was never set reads as 0.
        /// </summary>
        public int ImageSizeSetting { get { return GetValueOrDefault(0); } set { AddOrUpdateValue(value); } }
        public int FrameSkipSetting { get { return GetValueOrDefault(0); } set { AddOrUpdateValue(value); } }
        public int AudioFilterSetting { get { return GetValueOrDefault(0); } set { AddOrUpdateValue(value); } }
        /// <summary>
        /// An unset transparency reads as 50, unlike the other int options, which read as 0.
        /// </summary>
        public int VcTransparencySetting { get { return GetValueOrDefault(50); } set { AddOrUpdateValue(value); } }
        // 0 to 255
        public int VolumeSetting { get { return GetValueOrDefault(255); } set { AddOrUpdateValue(value); } }
        public bool SoundSetting { get { return GetValueOrDefault(true); } set { AddOrUpdateValue(value); } }
        public bool SixButtonsSetting { get { return GetValueOrDefault(false); } set { AddOrUpdateValue(value); } }
        public bool AutoSaveSetting { get { return GetValueOrDefault(true); } set { AddOrUpdateValue(value); } }

        /// <summary>
        /// In the portrait defaults, X, Y and Z sit directly above A, B and C and share their X
        /// values (260, 335, 410). For example, A is at (260, 700) and X is at (260, 640), 60
        /// higher. Each pair is the same in landscape: A is at (560, 380) and X is at (560, 320).
        /// </summary>
        public int PadKeyXSetting { get { return GetValueOrDefault(10); } set { AddOrUpdateValue(value); } }
        public int PadKeyYSetting { get { return GetValueOrDefault(560); } set { AddOrUpdateValue(value); } }
        public int PadKeyXLSetting { get { return GetValueOrDefault(10); } set { AddOrUpdateValue(value); } }
        public int PadKeyYLSetting { get { return GetValueOrDefault(250); } set { AddOrUpdateValue(value); } }
        public int AKeyXSetting { get { return GetValueOrDefault(260); } set { AddOrUpdateValue(value); } }
        public int AKeyYSetting { get { return GetValueOrDefault(700); } set { AddOrUpdateValue(value); } }
        public int AKeyXLSetting { get { return GetValueOrDefault(560); } set { AddOrUpdateValue(value); } }
        public int AKeyYLSetting { get { return GetValueOrDefault(380); } set { AddOrUpdateValue(value); } }
        public int BKeyXSetting { get { return GetValueOrDefault(335); } set { AddOrUpdateValue(value); } }
        public int BKeyYSetting { get { return GetValueOrDefault(675); } set { AddOrUpdateValue(value); } }
        public int BKeyXLSetting { get { return GetValueOrDefault(635); } set { AddOrUpdateValue(value); } }
        public int BKeyYLSetting { get { return GetValueOrDefault(350); } set { AddOrUpdateValue(value); } }
        public int CKeyXSetting { get { return GetValueOrDefault(410); } set { AddOrUpdateValue(value); } }
        public int CKeyYSetting { get { return GetValueOrDefault(645); } set { AddOrUpdateValue(value); } }
        public int CKeyXLSetting { get { return GetValueOrDefault(710); } set { AddOrUpdateValue(value); } }
        public int CKeyYLSetting { get { return GetValueOrDefault(325); } set { AddOrUpdateValue(value); } }
        public int XKeyXSetting { get { return GetValueOrDefault(260); } set { AddOrUpdateValue(value); } }
        public int XKeyYSetting { get { return GetValueOrDefault(640); } set { AddOrUpdateValue(value); } }
        public int XKeyXLSetting { get { return GetValueOrDefault(560); } set { AddOrUpdateValue(value); } }
        public int XKeyYLSetting { get { return GetValueOrDefault(320); } set { AddOrUpdateValue(value); } }
        public int YKeyXSetting { get { return GetValueOrDefault(335); } set { AddOrUpdateValue(value); } }
        public int YKeyYSetting { get { return GetValueOrDefault(615); } set { AddOrUpdateValue(value); } }
        public int YKeyXLSetting { get { return GetValueOrDefault(635); } set { AddOrUpdateValue(value); } }
        public int YKeyYLSetting { get { return GetValueOrDefault(290); } set { AddOrUpdateValue(value); } }
        public int ZKeyXSetting { get { return GetValueOrDefault(410); } set { AddOrUpdateValue(value); } }
        public int ZKeyYSetting { get { return GetValueOrDefault(585); } set { AddOrUpdateValue(value); } }
        public int ZKeyXLSetting { get { return GetValueOrDefault(710); } set { AddOrUpdateValue(value); } }
        public int ZKeyYLSetting { get { return GetValueOrDefault(265); } set { AddOrUpdateValue(value); } }
        /// <summary>
        /// Start and Select share one row in both layouts: Y 420 in portrait and Y 20 in landscape,
        /// with Select to the left (X 175 and 330 against 265 and 406).
        /// </summary>
        public int StKeyXSetting { get { return GetValueOrDefault(265); } set { AddOrUpdateValue(value); } }
        public int StKeyYSetting { get { return GetValueOrDefault(420); } set { AddOrUpdateValue(value); } }
        public int StKeyXLSetting { get { return GetValueOrDefault(406); } set { AddOrUpdateValue(value); } }
        public int StKeyYLSetting { get { return GetValueOrDefault(20); } set { AddOrUpdateValue(value); } }
        public int SlKeyXSetting { get { return GetValueOrDefault(175); } set { AddOrUpdateValue(value); } }
        public int SlKeyYSetting { get { return GetValueOrDefault(420); } set { AddOrUpdateValue(value); } }
        public int SlKeyXLSetting { get { return GetValueOrDefault(330); } set { AddOrUpdateValue(value); } }
        public int SlKeyYLSetting { get { return GetValueOrDefault(20); } set { AddOrUpdateValue(value); } }
    }
}
