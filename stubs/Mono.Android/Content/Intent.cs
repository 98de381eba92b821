// Stand-in for Android.Content.Intent: which activity to start, or a broadcast's action and extras.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        /// <summary>
        /// Only int extras are kept in this stub; Android's Intent holds many types.
        /// </summary>
        readonly Dictionary<string, int> extras = new Dictionary<string, int>();

        public Type ComponentType { get; }
        public string Action { get; set; }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out int value) ? value : defaultValue;
        }
    }
}
