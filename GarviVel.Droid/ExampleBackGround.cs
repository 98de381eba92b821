/*
 * A scheduled background job that checks once for nearby saved sensors over Bluetooth LE. Each
 * start reads a threshold from the job extras, loads the saved devices from a local SQLite table,
 * and starts a low-power scan filtered on a service UUID. A MyScanCallback receives each result
 * and raises notifications. The scan runs for about a minute and then stops and reports the job as
 * finished. OnStopJob cancels the shared token, which the scan loop polls so it can stop the
 * scanner and release the manager.
 */
using System;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.Widget;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using System.IO;
using SQLite;
using GarviVel.Model;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Xamarin.Forms;
using Android.OS;
using Android.Runtime;
using Android.Content;
using Android.Support.V4.App;

namespace GarviVel.Droid
{
    /// <summary>
    /// The BIND_JOB_SERVICE permission is what lets the job scheduler bind to this service.
    /// </summary>
    [Service(Name = "com.companyname.GarviVel", Permission = "android.permission.BIND_JOB_SERVICE")]
    public class ExampleBackGround : JobService
    {
        /// <summary>
        /// Fetched again on each job start, then disposed and set to null when the scan ends or is
        /// cancelled.
        /// </summary>
        BluetoothManager _manager;
        string dbName = "ble_devices.sqlite";
        SQLiteAsyncConnection SqLBase;
        /// <summary>
        /// The database file sits in the app's personal folder and is combined with dbName in
        /// ScanForDevice.
        /// </summary>
        string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        MyScanCallback ScanBleCallback;
        bool IsScanning;
        BleStateChangeReceiver bleStateChangeReceiver = new BleStateChangeReceiver();
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Taken from the "Threshold" job extra. If the extra is missing it is 0, and no mass value
        /// is below 0, so no threshold alert fires. A value of 255 turns threshold alerts off.
        /// </summary>
        int Threshold;
        List<ScanResult> AllDevices;
        List<BleDevice> SavedBleDevices;
        Task bleTask;

        /// <summary>
        /// Returning true tells the scheduler the work goes on in the background. Returning false
        /// when the adapter is off ends the job at once, without scanning.
        /// </summary>
        public override bool OnStartJob(JobParameters @params)
        {
            Threshold = @params.Extras.GetInt("Threshold");
            tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            _manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(global::Android.Content.Context.BluetoothService);
            AllDevices = new List<ScanResult>();
            SavedBleDevices = new List<BleDevice>();
            if (_manager.Adapter.IsEnabled)
            {
                // The token is also passed to Task.Run, so a cancel that comes before the delegate
                // starts keeps it from running.
                bleTask = Task.Run(async () => { await ScanForDevice(@params, token); }, token);
                return true;
            }
            else return false;

        }

        /// <summary>
        /// Cancels only while the scan task reports WaitingForActivation, the status of the proxy
        /// task Task.Run returns for an async delegate that is still running. Returning false asks
        /// the scheduler not to reschedule.
        /// </summary>
        public override bool OnStopJob(JobParameters @params)
        {
            if (bleTask != null && bleTask.Status == TaskStatus.WaitingForActivation)
                tokenSource.Cancel();

            return false;
        }



        /// <summary>
        /// Loads the saved devices, starts the filtered scan, polls for cancellation every half
        /// second, then stops the scan and finishes the job. The token is checked between steps so
        /// a stopped job never starts a scan or calls JobFinished.
        /// </summary>
        public async Task ScanForDevice(JobParameters jobParams, CancellationToken token)
        {
            try
            {
                var dbPath = Path.Combine(folderPath, dbName);
                SqLBase = new SQLiteAsyncConnection(dbPath);
                await SqLBase.CreateTableAsync<BleDevice>();
                SavedBleDevices = await SqLBase.Table<BleDevice>().ToListAsync();
                // The connection is closed right after reading. The callback works on this
                // snapshot of the list, so rows changed later are not seen until the next job run.
                await SqLBase.CloseAsync();
                if (token.IsCancellationRequested)
                    return;
                List<ScanFilter> scanFilters = new List<ScanFilter>();
                // The service is passed as the Context, so the callback can post notifications
                // while the job runs.
                ScanBleCallback = new MyScanCallback(SavedBleDevices, this, Threshold);
                var serviceUuid = global::Android.OS.ParcelUuid.FromString("00007081-0000-1000-8000-00805f9b34fb");
                // Only the UUID bits set in the mask have to match serviceUuid for an
                // advertisement to pass the filter.
                var serviceUuidMask = global::Android.OS.ParcelUuid.FromString("11110000-1111-1111-1111-111111111111");
                var serviceFilter = new ScanFilter.Builder().SetServiceUuid(serviceUuid, serviceUuidMask).Build();
                ScanSettings settings = new ScanSettings.Builder().SetScanMode(Android.Bluetooth.LE.ScanMode.LowPower).Build();
                scanFilters.Add(serviceFilter);
                if (token.IsCancellationRequested)
                    return;
                _manager.Adapter.BluetoothLeScanner.StartScan(scanFilters, settings, ScanBleCallback);
                IsScanning = true;
                // 120 passes of 500 ms give about 60 seconds of scanning, and a cancel is noticed
                // within half a second.
                for (int i = 0; i < 120; i++)
                {
                    if (token.IsCancellationRequested)
                    {
                        // No JobFinished on this path, since the scheduler has already stopped the
                        // job.
                        _manager.Adapter.BluetoothLeScanner.StopScan(ScanBleCallback);
                        IsScanning = false;
                        _manager.Dispose();
                        _manager = null;
                        return;
                    }
                    await Task.Delay(500);
                }
                _manager.Adapter.BluetoothLeScanner.StopScan(ScanBleCallback);
                _manager.Dispose();
                _manager = null;
                IsScanning = false;
                if (token.IsCancellationRequested)
                    return;
                // false means the run is not rescheduled as a failure.
                base.JobFinished(jobParams, false);

            }
            catch
            {
                // Any exception stops a scan that was already started and still finishes the job.
                // An exception thrown after the manager was set to null would make this StopScan
                // call throw too.
                if (IsScanning)
                    _manager.Adapter.BluetoothLeScanner.StopScan(ScanBleCallback);
                base.JobFinished(jobParams, false);
            }
        }


        /*Notification Problems*/
        public void MassBatteryNotification(byte MassPercent, byte Battery, string name, int id)
        {
            // Checks run in priority order and the first match sends the only alert: battery below
            // 5, then mass codes 253, 252, 251, then the threshold. For example, MassPercent 40
            // with Threshold 50 gives the threshold alert, and with Threshold 255 it gives none.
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
        /// Parses two hex digits per byte, so "A1B2" becomes {0xA1, 0xB2}. An odd-length string
        /// throws on its last Substring call.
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
        /// Posts a notification that opens MainActivity when tapped. The caller's Id is the
        /// notification id, so a later alert with the same Id replaces the earlier one.
        /// </summary>
        public void SendNotification(string Title, string Content, int Id)
        {
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

            Intent myIntent = new Intent(this, typeof(MainActivity));
            // CancelCurrent replaces any earlier pending intent with request code 0, so only the
            // newest one stays valid.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, myIntent, PendingIntentFlags.CancelCurrent);


            string channelId = "Notification";

            NotificationCompat.Builder notificationBuilder;
            // Channels exist only from Android O on. Creating a channel that already exists with
            // the same values does nothing, so this is safe to repeat on each call.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Java.Lang.ICharSequence charSequence = new Java.Lang.StringBuffer("Ralnotia");
                NotificationChannel notificationChannel = new NotificationChannel(channelId, charSequence, NotificationImportance.Max)
                {
                    Description = "NoDescription"
                };
                notificationManager.CreateNotificationChannel(notificationChannel);

                notificationBuilder = new NotificationCompat.Builder(this, channelId)
                       .SetContentIntent(pendingIntent)
                       .SetContentTitle(Title)
                       .SetStyle(new NotificationCompat.BigTextStyle().BigText(Content))
                       .SetSmallIcon(Resource.Drawable.icon)
                       .SetAutoCancel(true);
            }
            else
            {
                // Versions before O ignore the channel id.
                notificationBuilder = new NotificationCompat.Builder(this, channelId)
                        .SetContentIntent(pendingIntent)
                        .SetContentTitle(Title)
                        .SetStyle(new NotificationCompat.BigTextStyle().BigText(Content))
                        .SetSmallIcon(Resource.Drawable.icon)
                        .SetAutoCancel(true);
            }

            Notification notification = notificationBuilder.Build();
            notificationManager.Notify(Id, notification);
        }
    }
}
