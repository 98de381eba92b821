// Stand-in for the renderer base classes of the Android build that the head's renderers derive from. A renderer is
// made by Platform for an element shown; its hooks run as on Android, over the widget stand-ins it keeps.
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The new element is only stored and passed to OnElementChanged: no PropertyChanged handler is
    /// attached, unlike Xamarin.Forms, whose renderer follows later property changes of its
    /// element.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : System.EventArgs where TElement : Element
    {
        public TElement OldElement { get; }
        public TElement NewElement { get; }

        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : ViewGroup, IVisualElementRenderer where TView : View where TNativeView : AView
    {
        public TView Element { get; private set; }
        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Only the widget is made: the Entry's text, placeholder and colours are never copied
            // to it or followed, unlike Xamarin.Forms, whose EntryRenderer keeps them in step.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new EditText());
        }
    }

    public class ScrollViewRenderer : ScrollView, IVisualElementRenderer
    {
        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, ViewGroup parent, Context context)
        {
            var view = GetCellCore(item, convertView, parent, context);
            item.PropertyChanged -= OnCellPropertyChanged;
            item.PropertyChanged += OnCellPropertyChanged;
            return view;
        }

        protected virtual AView GetCellCore(Cell item, AView convertView, ViewGroup parent, Context context) => convertView ?? new ViewGroup();

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class ViewCellRenderer : CellRenderer
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
        }
    }
}
