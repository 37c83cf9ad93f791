using Xamarin.Forms;

namespace DorsaNo.Renderers
{
    public enum GradientColorStackMode
    {
        ToRight,
        ToBottom
    }

    /// <summary>
    /// A StackLayout whose background the platform renderer paints as a gradient of ColorsList,
    /// in the direction of Mode.
    /// </summary>
    public class GradientLayout : StackLayout
    {
        /// <summary>
        /// The colours as the XAML writes them, comma separated, such as "#E89248,#F25227".
        /// </summary>
        public string ColorsList { get; set; }

        public GradientColorStackMode Mode { get; set; }
    }
}
