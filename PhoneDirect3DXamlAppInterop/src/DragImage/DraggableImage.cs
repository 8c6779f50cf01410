using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DragImage
{
    /// <summary>
    /// A virtual key that the finger drags. The drag is kept in translate, its render transform,
    /// apart from its place on the canvas.
    /// </summary>
    public class DraggableImage : UserControl
    {
        public TranslateTransform translate = new TranslateTransform();

        public DraggableImage()
        {
            RenderTransform = translate;
            ManipulationDelta += DraggableImage_ManipulationDelta;
        }

        private void DraggableImage_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            translate.X += e.DeltaManipulation.Translation.X;
            translate.Y += e.DeltaManipulation.Translation.Y;
        }
    }
}
