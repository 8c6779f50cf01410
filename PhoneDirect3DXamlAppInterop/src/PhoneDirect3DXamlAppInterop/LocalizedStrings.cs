using System.Windows;
using System.Windows.Controls;

namespace PhoneDirect3DXamlAppInterop
{
    public class LocalizedStrings
    {

        /// <summary>
        /// A static ViewModel used by the views to bind against.
        /// </summary>
        private static Resources.AppResources _localizedResources = new Resources.AppResources();

        public PhoneDirect3DXamlAppInterop.Resources.AppResources LocalizedResources
        {
            // Every instance returns the same static resources object, so all bindings share one
            // set.
            get { return _localizedResources; }
        }
    }
}
