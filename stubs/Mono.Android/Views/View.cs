// Stand-in for the Android views and widgets that the head's renderers and keyboard helper touch. They keep what they
// are given (background, padding, hint colour, input type); nothing is drawn.
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public Drawable Background { get; private set; } = new ColorDrawable(Color.Transparent);
        public int[] Padding { get; private set; } = { 8, 8, 8, 8 };
        /// <summary>
        /// Each view gets its own token, never null, whereas on Android a view's token is null
        /// until the view is attached, and all views in one window share that window's token.
        /// </summary>
        public Android.OS.IBinder WindowToken { get; } = new Android.OS.Binder();

        public void SetBackground(Drawable background) => Background = background;

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

        public void SetPadding(int left, int top, int right, int bottom) => Padding = new[] { left, top, right, bottom };
    }

    public class ViewGroup : View
    {
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new ViewGroup();
        public Android.Transitions.Transition ExitTransition { get; set; } = new Android.Transitions.Transition();
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public ColorStateList HintTextColors { get; private set; }
        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;

        public void SetHintTextColor(ColorStateList colors) => HintTextColors = colors;
    }

    public class EditText : TextView
    {
    }

    public class ScrollView : Android.Views.ViewGroup
    {
    }
}

namespace Android.Text
{
    [System.Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagDecimal = 0x2000
    }
}

namespace Android.Transitions
{
    public class Transition : Java.Lang.Object
    {
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
