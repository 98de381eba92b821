// Stand-in for the Android.Graphics colour and drawable types that the renderers set.
namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color White => new Color(255, 255, 255, 255);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        public Android.Graphics.Color Color { get; }

        public ColorDrawable(Android.Graphics.Color color)
        {
            Color = color;
        }
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public Android.Graphics.Color DefaultColor { get; }

        ColorStateList(Android.Graphics.Color color)
        {
            DefaultColor = color;
        }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}
