/*
 * A plain pair of a percentage and its date, set in the constructor.
 */
using System;

namespace GarviVel.Model
{
    public class Item
    {
        public DateTime currentDateTime { get; set; }
       public double Percent { get; set; }

        public Item(double percent, DateTime date)
        {
            Percent = percent;
            currentDateTime = date;
        }
    }
}
