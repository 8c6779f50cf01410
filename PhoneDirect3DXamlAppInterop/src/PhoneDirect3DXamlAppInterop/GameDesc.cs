/*
 * Describes one list entry, a game file or a folder, whose properties XmlSerializer writes as XML
 * attributes. It also supplies a binding converter that picks each entry's icon. The converter
 * ignores the stored Image path: folders get the folder asset and files get an image named after
 * the entry.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Microsoft.Phone.Controls;
using PhoneDirect3DXamlAppInterop.Resources;
using Windows.Foundation;
using Windows.Storage;

namespace PhoneDirect3DXamlAppInterop
{
    public class GameDesc
    {
        [XmlAttribute]
        public String FilePath
        {
            get;
            set;
        }

        [XmlAttribute]
        public Boolean isFolder
        {
            get;
            set;
        }

        [XmlAttribute]
        public Boolean originSD
        {
            get;
            set;
        }

        [XmlAttribute]
        public String Size
        {
            get;
            set;
        }

        [XmlAttribute]
        public String Image
        {
            get;
            set;
        }

        [XmlAttribute]
        public String Name
        {
            get;
            set;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances before it fills
        /// the properties from the attributes.
        /// </summary>
        public GameDesc()
        {

        }

        public GameDesc(String path, String size, String name, bool sd, bool folder)
        {
            FilePath = path;
            Size = size;
            isFolder = folder;
            // Image follows the folder flag only here, so changing isFolder later leaves Image as
            // it was.
            if (isFolder)
                Image = "/assets/folder.png";
            else
                Image = "/assets/genesisicon.png";
            Name = name;
            originSD = sd;
        }
    }
    
    public class IconConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targettype, object parameter, System.Globalization.CultureInfo culture)
        {
            Boolean isFolder = ((GameDesc)value).isFolder;
            // The icon is the entry name plus "0.png", so an entry named "Level" yields the
            // relative URI "Level0.png"; a value that is not a GameDesc fails the cast.
            String iconUri = ((GameDesc)value).Name + "0.png";

            if (isFolder)
                return new Uri("/assets/folder.png", UriKind.Relative);
            else
                return new Uri(iconUri, UriKind.Relative);
        }

        /// <summary>
        /// Only the forward direction works, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targettype, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    
}
