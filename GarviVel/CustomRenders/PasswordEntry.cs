/*
 * An Entry subtype with only an empty constructor and no added behaviour.
 */
using Xamarin.Forms;

namespace GarviVel.CustomRenders
{
   public class PasswordEntry : Entry
    {
        public PasswordEntry()
        {
        }
    }
}
