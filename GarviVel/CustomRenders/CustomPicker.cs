/*
 * A Picker subtype that adds a bindable DoneButtonText string property. The property defaults to
 * an empty string and binds two-way unless a binding says otherwise.
 */
using Xamarin.Forms;

namespace GarviVel.CustomRenders
{
    public class CustomPicker : Picker
    {
        public CustomPicker()
        {

        }


        public string DoneButtonText
        {
            get { return (string)GetValue(DoneButtonTextProperty); }
            set { SetValue(DoneButtonTextProperty, value); }
        }

        public static readonly BindableProperty DoneButtonTextProperty = BindableProperty.Create(
            propertyName: "DoneButtonTextProperty",
            returnType: typeof(string),
            declaringType: typeof(CustomPicker),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: DoneButtonTextPropertyChanged);

        /// <summary>
        /// Writes the new value back through the CLR setter as text. That text equals the stored
        /// value, so SetValue raises no second change and the callback does not recurse. A null new
        /// value makes ToString throw.
        /// </summary>
        private static void DoneButtonTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CustomPicker).DoneButtonText = newValue.ToString();
        }

    }
}
