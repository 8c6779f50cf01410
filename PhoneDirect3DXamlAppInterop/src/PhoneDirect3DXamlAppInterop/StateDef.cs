/*
 * Holds one image entry: the given path, a Uri built from it, and its index turned into a string
 * id.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PhoneDirect3DXamlAppInterop
{
    public class StateDef
    {
        public Uri imUri { get; set; }
        public string imagePath { get; set; }
        public string id { get; set; }

        public StateDef(string imagepath, int index)
        {
            // RelativeOrAbsolute accepts both a relative file path and a full URI string.
            imUri = new Uri(imagepath, UriKind.RelativeOrAbsolute);
            imagePath = imagepath;
            id = Convert.ToString(index);
        }
    }
}
