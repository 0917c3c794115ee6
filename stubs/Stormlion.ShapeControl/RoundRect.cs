// Stand-in for the Stormlion.ShapeControl package (not served here): the shapes the scan overlay
// names. Nothing draws them here.
using Xamarin.Forms;

namespace Stormlion.ShapeControl
{
    public class RoundRect : View
    {
        public float RadiusX { get; set; }

        public float RadiusY { get; set; }

        public SSPaint Paint { get; set; }
    }

    public class SSPaint
    {
        public Color FillColor { get; set; }

        public float BorderWidth { get; set; }

        public Color BorderColor { get; set; }
    }
}
