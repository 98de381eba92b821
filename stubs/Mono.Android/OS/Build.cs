// Stand-in for Android.OS.Build.VERSION, PersistableBundle and ParcelUuid: the phone runs Android 8.0 (O).
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at 26 in this stub; Android reports the device's real API level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
        }
    }

    public class PersistableBundle : Java.Lang.Object
    {
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public void PutInt(string key, int value) => ints[key] = value;

        public int GetInt(string key) => ints.TryGetValue(key, out int value) ? value : 0;
    }

    public sealed class ParcelUuid : Java.Lang.Object
    {
        internal Guid Uuid { get; }

        ParcelUuid(Guid uuid)
        {
            Uuid = uuid;
        }

        public static ParcelUuid FromString(string uuid) => new ParcelUuid(Guid.Parse(uuid));
    }
}
