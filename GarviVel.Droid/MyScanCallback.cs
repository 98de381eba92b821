/*
 * LE scan callback used by the background job. For each result it turns the device MAC address
 * into a Guid and looks it up in the saved device list. It limits each device to one alert per
 * three minutes. It reads the advertisement's manufacturer data for id 0x59 and picks a battery or
 * mass notification from two of its bytes. The notification helpers here match the service's own,
 * but they post through the stored context and use a Default-importance channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using GarviVel.Model;
using Android.Content;
using Xamarin.Forms;
using Android.App;
using Android.Runtime;
using Android.OS;
using Android.Support.V4.App;

namespace GarviVel.Droid
{
    public class MyScanCallback : ScanCallback
    {
        /// <summary>
        /// The same list object the service loaded. SendedNotification is updated on these objects
        /// in memory only and is not written back to the database.
        /// </summary>
        List<BleDevice> saveList;
        private Context ServiceContext;
        private int Threshold;
        /// <summary>
        /// Key used to pull the manufacturer-specific block out of the scan record.
        /// </summary>
        private int ManufactureId = 0x59;

        public MyScanCallback(List<BleDevice> list, Context context, int threshold)
        {
            saveList = list;
            ServiceContext = context;
            Threshold = threshold;
        }

        /// <summary>
        /// Every exception is swallowed, so a malformed or unexpected advertisement just skips that
        /// result.
        /// </summary>
        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            try
            {
                if (result == null)
                    return;
                if (result.Device == null)
                    return;

                Guid guidActualBleDevice = Guid.Empty;
                // "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF": 12 hex digits that parse to 6 bytes.
                string StrBleMacAddress = result.Device.Address?.Replace(":", "");


                if (!string.IsNullOrEmpty(StrBleMacAddress))
                {
                    byte[] addr = ToByteArray(StrBleMacAddress);
                    if (addr.Length == 6)
                    {
                        // The leading Guid fields are zero and the six address bytes fill the last
                        // six bytes. Saved Ids must use this same layout to match. If the address
                        // is missing or not 6 bytes, Guid.Empty stays and matches only a saved Id
                        // that is empty.
                        guidActualBleDevice = new Guid(0, 0, 0, 0, 0,
                        addr[0], addr[1], addr[2], addr[3], addr[4], addr[5]);
                    }
                }

                var savedDevice = saveList?.FirstOrDefault((BleDevice ble) =>
                {
                    if (ble.Id == guidActualBleDevice)
                        return true;
                    return false;
                });
                if (savedDevice == null)
                    return;

                // Throttle: if this device was alerted 2 minutes ago, the result is ignored; after
                // 3 or more minutes it is processed again.
                if ((DateTime.Now - savedDevice.SendedNotification).TotalMinutes < 3)
                    return;

                // If the record has no block for this id the call returns null. The Length check
                // below then throws into the empty catch, and the result is dropped.
                byte[] ManufactureData = result.ScanRecord.GetManufacturerSpecificData(ManufactureId);

                // Only 6- or 12-byte payloads are read. Byte 1 is used as the mass percent and
                // byte 4 as the battery level.
                if (ManufactureData.Length == 12 || ManufactureData.Length == 6)
                {
                    // The timestamp is set before checking conditions, so the 3-minute wait
                    // applies even when no alert fires.
                    savedDevice.SendedNotification = DateTime.Now;
                    MassBatteryNotification(ManufactureData[1], ManufactureData[4], savedDevice.Name, savedDevice.IdNumber);
                }
            }
            catch { }
        }


        /*Notification*/
        public void MassBatteryNotification(byte MassPercent, byte Battery, string name, int id)
        {
            // The first matching check wins: low battery, then codes 253, 252, 251, then
            // Threshold, where 255 turns that last check off.
            if (Battery < 5)
            {
                SendNotification(App.GetAppResources("BatteryWarning"), string.Format(App.GetAppResources("BatteryError"), name), id);
                return;
            }
            if (MassPercent == 253)
            {
                SendNotification(App.GetAppResources("GasLevelWarning"), string.Format(App.GetAppResources("Error253Service"), name), id);
                return;
            }
            if (MassPercent == 252)
            {
                SendNotification(App.GetAppResources("GasLevelWarning"), string.Format(App.GetAppResources("Error252Service"), name), id);
                return;
            }
            if (MassPercent == 251)
            {
                SendNotification(App.GetAppResources("GasLevelWarning"), string.Format(App.GetAppResources("Error251Service"), name), id);
                return;
            }
            if (MassPercent < Threshold && Threshold != 255)
            {
                SendNotification(App.GetAppResources("GasLevelWarning"), string.Format(App.GetAppResources("ErrorThreshold"), name), id);
            }
        }

        /// <summary>
        /// Splits the hex string into two-character pairs, so the 12-digit MAC gives 6 bytes.
        /// </summary>
        public byte[] ToByteArray(string HexString)
        {
            int NumberChars = HexString.Length;
            byte[] bytes = new byte[NumberChars / 2];
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
            return bytes;
        }


        /// <summary>
        /// Uses the service context passed in, since a scan callback is not a Context itself. The
        /// channel here is created with Default importance.
        /// </summary>
        public void SendNotification(string Title, string Content, int Id)
        {
            NotificationManager notificationManager = (NotificationManager)ServiceContext.GetSystemService(Context.NotificationService);

            Intent myIntent = new Intent(ServiceContext, typeof(MainActivity));
            PendingIntent pendingIntent = PendingIntent.GetActivity(ServiceContext, 0, myIntent, PendingIntentFlags.CancelCurrent);

            string channelId = "Notification";

            NotificationCompat.Builder notificationBuilder;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Java.Lang.ICharSequence charSequence = new Java.Lang.StringBuffer("Ralnotia");
                NotificationChannel notificationChannel = new NotificationChannel(channelId, charSequence, NotificationImportance.Default)
                {
                    Description = "NoDescription"
                };
                // This creates the same "Notification" channel id that the service also creates.
                notificationManager.CreateNotificationChannel(notificationChannel);

                notificationBuilder = new NotificationCompat.Builder(ServiceContext, channelId)
                       .SetContentIntent(pendingIntent)
                       .SetContentTitle(Title)
                       .SetStyle(new NotificationCompat.BigTextStyle().BigText(Content))
                       .SetSmallIcon(Resource.Drawable.icon)
                       .SetAutoCancel(true);
            }
            else
            {
                notificationBuilder = new NotificationCompat.Builder(ServiceContext, channelId)
                        .SetContentIntent(pendingIntent)
                        .SetContentTitle(Title)
                        .SetStyle(new NotificationCompat.BigTextStyle().BigText(Content))
                        .SetSmallIcon(Resource.Drawable.icon)
                        .SetAutoCancel(true);
            }

            Notification notification = notificationBuilder.Build();
            // Notify with the device's IdNumber replaces that device's earlier alert rather than
            // stacking a new one.
            notificationManager.Notify(Id, notification);
        }
    }
}
