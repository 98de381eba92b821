/*
 * A ScrollView subtype with only an empty constructor and no added behaviour.
 */
using Xamarin.Forms;

namespace GarviVel.CustomRenders
{
    public class NoBounceScrollView : ScrollView
    {
        public NoBounceScrollView()
        {
        }
    }
}
