/*
 * Runs as an Android job that scans for Bluetooth LE devices advertising either of two service
 * UUIDs and matches them against devices saved in the local SQLite database. For each matched
 * device whose advertised data shows low battery, an error code or a level under the threshold, it
 * posts a notification. OnCreate prepares the adapter, the found-device list and the database
 * connection. OnStartJob then runs ScanForDevice on a worker task, which fills AllFindingBLE
 * through _adapter_DeviceAdvertised and hands over to CanSendNotification, MassBatteryNotification
 * and SendNotification in turn.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.App.Job;
using Android.Runtime;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE;

using SQLite;

using GarviVel;

using GarviVel.Model;
using Android.Support.V4.App;

namespace GarviVel.Droid
{
    public class BackGroundService : JobService
    {
        IAdapter _adapter;
        IBluetoothLE _bluetooth;
        public SQLiteAsyncConnection SqLBase;

        /// <summary>
        /// Devices seen in the current scan, one entry per device Id.
        /// </summary>
        List<IDevice> AllFindingBLE;
        /// <summary>
        /// Level limit taken from the job extras; 255 turns the threshold check in
        /// MassBatteryNotification off.
        /// </summary>
        int Threshold;
        public override void OnCreate()
        {
            base.OnCreate();
            _bluetooth = CrossBluetoothLE.Current;
            _adapter = CrossBluetoothLE.Current.Adapter;
            try
            {
                // The list and the connection are created only when Bluetooth is on at this point,
                // so otherwise both fields stay null, and any exception during setup is swallowed.
                if (_bluetooth.IsOn)
                {
                    AllFindingBLE = new List<IDevice>();

                    string dbName = "ble_devices.sqlite";
                    string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    string fullPath = System.IO.Path.Combine(folderPath, dbName);
                    // Same file name and Personal folder that MainActivity uses, so both work on
                    // one database.
                    SqLBase = new SQLiteAsyncConnection(fullPath
                    );
                }
            }
            catch
            { }

        }

        public override bool OnStartJob(JobParameters jobParams)
        {
            // The key matches the bundle InfrastructureJobService builds; a missing key reads as
            // 0.
            Threshold = jobParams.Extras.GetInt("Threshold");
            if (_bluetooth.IsOn)
            {
                try
                {
                    // Work runs off the main thread. Returning true tells the scheduler the job is
                    // still running until JobFinished is called at the end of ScanForDevice, or
                    // here when the scan fails.
                    Task.Run(async () =>
                   {
                       try
                       {
                           await ScanForDevice(jobParams);
                       }
                       catch
                       {
                           JobFinished(jobParams, false);
                       }
                   });

                    return true;
                }
                catch
                {
                    return false;

                }
            }
            else
            {
                return false;
            }
           
           
        }

        /// <summary>
        /// Called when the scheduler stops the job early: an active scan is stopped and the adapter
        /// dropped, and returning false asks for no retry of this run.
        /// </summary>
        public override bool OnStopJob(JobParameters jobParams)
        {
            if(_adapter.IsScanning)
            {
                _adapter.StopScanningForDevicesAsync();
                _adapter = null;
            }
            return false;
          
            
        }


        public async Task ScanForDevice(JobParameters jobParams)
        {
            _adapter.ScanMode = ScanMode.LowLatency;
            
            // The scan stops after 8000 ms, and CanSendNotification runs only once the awaited
            // scan call returns.
            _adapter.ScanTimeout = 8000;
            var ServiceGuid = new Guid[2];
            ServiceGuid[0] = new Guid("0000708100001000800000805f9b34fb");
            ServiceGuid[1] = new Guid("0000152200001000800000805f9b34fb");


            // Removing the handler before adding it keeps a single subscription, so each
            // advertisement is handled once.
            _adapter.DeviceAdvertised -= _adapter_DeviceAdvertised;
            _adapter.DeviceAdvertised += _adapter_DeviceAdvertised;
            await _adapter.StartScanningForDevicesAsync(ServiceGuid);
            await CanSendNotification(jobParams);

            // false requests no retry of this run; the periodic schedule still applies.
            JobFinished(jobParams, false);
        }

        /// <summary>
        /// Repeat advertisements from a device whose Id is already in AllFindingBLE are ignored.
        /// </summary>
        private void _adapter_DeviceAdvertised(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
                var FirstFoundDevice = AllFindingBLE.FirstOrDefault(bleDevice =>
                {
                    if (bleDevice.Id == e.Device.Id)
                        return true;
                    else
                        return false;
                });
                if (FirstFoundDevice == null)
                    AllFindingBLE.Add(e.Device);

        }
        public async Task CanSendNotification(JobParameters jobParams)
        {
            // The one-second wait gives events raised at the end of the scan time to arrive before
            // the handler is detached.
            await Task.Delay(1000);
            _adapter.DeviceAdvertised -= _adapter_DeviceAdvertised;
            _adapter = null;


            if (AllFindingBLE.Count == 0)
                return;


            // CreateTableAsync makes the table if it is missing, so a first run reads an empty
            // list and returns below; the connection is closed right after the read.
            await SqLBase.CreateTableAsync<BleDevice>();
            var AllSavedBLEDevices = await SqLBase.Table<BleDevice>().ToListAsync();
            await SqLBase.CloseAsync();
            if (AllSavedBLEDevices.Count == 0)
                return;

            foreach (IDevice device in AllFindingBLE)
            {
                var SameSavedBLE = AllSavedBLEDevices.FirstOrDefault(bleDevice =>
                {
                    if (bleDevice.Id==device.Id)
                        return true;
                    else
                        return false;
                });
                if (SameSavedBLE != null)
                {
                    // Only devices with exactly three advertisement records are parsed, from the
                    // third record's bytes; the name and IdNumber come from the saved row, not the
                    // advertisement.
                    if((device.AdvertisementRecords != null)&& device.AdvertisementRecords.Count == 3)
                    {
                        ManufactureData data = new ManufactureData(device.AdvertisementRecords[2].Data);
                        MassBatteryNotification(data, SameSavedBLE.Name, SameSavedBLE.IdNumber);
                    }
                   
                }
                
            }                                                                                 
        }
        /// <summary>
        /// Sends at most one notification, checked in this order: battery below 5, MassPercent 253,
        /// 252, 251, then MassPercent below Threshold. Example: Battery 3 with MassPercent 10 gives
        /// only the battery warning; Battery 50, MassPercent 20 and Threshold 30 give the threshold
        /// warning, and Threshold 255 would give none.
        /// </summary>
        public void MassBatteryNotification(ManufactureData data, string name, int id)
        {   
            if (data.Battery<5)
            {
                SendNotification(App.GetAppResources("BatteryWarning"), string.Format(App.GetAppResources("BatteryError"), name), id);
                return;
            }
            else if (data.MassPercent == 253)
            {
                SendNotification(App.GetAppResources("GasLevelWarning"), string.Format(App.GetAppResources("Error253Service"), name), id);
                return;
            }
            else if (data.MassPercent == 252)
            {
                SendNotification(App.GetAppResources("GasLevelWarning"), string.Format(App.GetAppResources("Error252Service"), name), id);
                return;
            }
            else if (data.MassPercent == 251)
            {
                SendNotification(App.GetAppResources("GasLevelWarning"), string.Format(App.GetAppResources("Error251Service"), name), id);
                return;
            }
            else if (data.MassPercent < Threshold && Threshold != 255)
            {
                SendNotification(App.GetAppResources("GasLevelWarning"), string.Format(App.GetAppResources("ErrorThreshold"), name), id);
            }

        }

        /// <summary>
        /// Notify with Id replaces any earlier notification with that Id, so each saved device
        /// shows at most one; tapping it opens MainActivity and dismisses it.
        /// </summary>
        public void SendNotification(string Title,string Content,int Id)
        {
            // Build the notification:
            NotificationManager manager = (NotificationManager)GetSystemService(Context.NotificationService);


            Intent notificationIntent = new Intent(this, typeof(MainActivity));
            // CancelCurrent cancels an existing pending intent with request code 0, so only the
            // newest one stays valid.
            PendingIntent pi = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.CancelCurrent);

            string channelId = "Notification";

            NotificationCompat.Builder builder;
            Notification ntf;
            // Android 8.0 and later need a channel; creating it again with the same id keeps one
            // channel, and older versions ignore the id.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                Java.Lang.ICharSequence name = new Java.Lang.StringBuffer("Ralnotia");
                NotificationChannel notificationChannel = new NotificationChannel(channelId, name, NotificationImportance.Default) { Description = "NoDescription" };
                manager.CreateNotificationChannel(notificationChannel);
                builder = new NotificationCompat.Builder(this, channelId)
              .SetContentIntent(pi)
              .SetContentTitle(Title)
              .SetStyle(new NotificationCompat.BigTextStyle()
              .BigText(Content))
              .SetSmallIcon(Resource.Drawable.icon)
              .SetAutoCancel(true); // dismiss the notification from the notification area when the user clicks on it
                ntf = builder.Build();

            }
            else
            {
                builder = new NotificationCompat.Builder(this, channelId)
                .SetContentIntent(pi)
                .SetContentTitle(Title)
                .SetStyle(new NotificationCompat.BigTextStyle()
                .BigText(Content))
                .SetSmallIcon(Resource.Drawable.icon)
                .SetAutoCancel(true);
                ntf = builder.Build();
            }


            // Display the notification:

            manager.Notify(Id, ntf);
        }

    }
}
