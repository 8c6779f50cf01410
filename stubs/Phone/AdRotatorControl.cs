// Stand-in for the ad mediation control (AdRotator): an element that shows no ad.
using System.Windows;

namespace AdRotator
{
    public class AdRotatorControl : FrameworkElement
    {
        public void Invalidate(bool isFirst)
        {
        }

        public void Dispose()
        {
        }
    }
}
