/*
 * A ViewCell subtype that adds a bindable SelectedBackgroundColor property, so each cell carries
 * its own colour for the selected state.
 */
using Xamarin.Forms;

namespace GarviVel.CustomRenders
{
    public class ExtendedViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to Color.Default and binds one-way, so a bound source sets the colour but the
        /// cell never writes it back.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExtendedViewCell),
                Color.Default, BindingMode.OneWay);

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }

        public  ExtendedViewCell()
        {
           
        }
    }
}
