/*
 * Receives Bluetooth adapter state broadcasts and sets a public flag once a state-change intent
 * reports the adapter as off; nothing here ever clears the flag.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using Android.App;

namespace GarviVel.Droid
{
    [BroadcastReceiver(Enabled = true), IntentFilter(new[] { "BleState" })]

    public class BleStateChangeReceiver : BroadcastReceiver
    {
        public bool IsStateChanged { get; set; }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action.Equals(BluetoothAdapter.ActionStateChanged))
            {
                // A missing extra falls back to int.MinValue, which matches no State case, so only
                // an explicit Off value sets the flag.
                var state = (State)intent.GetIntExtra(BluetoothAdapter.ExtraState, int.MinValue);

                switch (state)
                {
                    case State.Off:
                        IsStateChanged = true;
                        break;
                }
            }
        }
    }
}
