/*
 * Pairs a percentage value with a date and time; the constructor fills both, and both remain
 * writable afterward.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SQLite;

namespace GarviVel.View
{
    public class Item
    {
        /// <summary>
        /// With no parameterless constructor, creating an Item requires both values.
        /// </summary>
        public Item(double percent, DateTime date)
        {
            this.Percent = percent;
            this.currentDateTime = date;
        }

        public DateTime currentDateTime { get; set; }
        public double Percent { get; set; }
    }
}
