/*
 * Wraps the Plugin.BLE adapter to find, store, connect to and read from devices that report
 * cylinder and gas mass. A scan first loads stored devices from App.SqLiteBase into Devices, and
 * advertisements then merge live devices into the same collection on the main thread.
 * FromSqliteOldNew tracks each entry's state: 0 when loaded from the database, 1 once it is stored
 * and seen, and 2 when it is new and not yet inserted. Connecting discovers the characteristics,
 * enables notifications and reads mass, location and setup date, then starts a background task
 * that turns history bytes into DisplayHistoryData. Advertisement, state and disconnect events
 * reach this class only after EnableEventHandlerBluetoothService, and those handlers update the
 * shared App.SelectedBleDevice.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using GarviVel.Helper;
using GarviVel.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GarviVel.Services
{
    /// <summary>
    /// Service to manage all BLE enabling, BLE scanning, Creating RalnotiaDevices(BleDevice.cs from Model), BLE connecting and BLE disconnecting
    /// </summary>
    public class BluetoothService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Read live from the plugin; _bluetoothLE_StateChanged raises PropertyChanged for it,
        /// because the value itself has no setter that could notify.
        /// </summary>
        public bool IsStateOn
        {
            get { return _bluetoothLE.IsOn; }
        }

        /// <summary>
        /// Switches _adapter_DeviceAdvertised between filling Devices (false) and forwarding
        /// advertisements to RSSIEventOccured subscribers (true).
        /// </summary>
        public bool RSSI_Reading { get; set; }
        /// <summary>
        /// Holds both database rows and live scan results, matched by Id on Android and by the iOS
        /// identifier on iOS; items are added through the main thread.
        /// </summary>
        public ObservableCollection<BleDevice> Devices { get; set; }
        
        public bool IsScanning { get { return _adapter.IsScanning; } }

        public IBluetoothLE _bluetoothLE;
        public IAdapter _adapter;
        public Task GetCharacteristicsTask;

        /// <summary>
        /// Captured once from DeviceDisplay.ScreenMetrics at construction; AddOrUpdateDevice shows
        /// RSSI only when this width exceeds 720.
        /// </summary>
        double ScreenWidth;

        public event EventHandler<DeviceEventArgs> RSSIEventOccured;
        


        public BluetoothService()
        {
            Devices = new ObservableCollection<BleDevice>();

            _bluetoothLE = CrossBluetoothLE.Current;
            _adapter = CrossBluetoothLE.Current.Adapter;

            var mainDisplayInfo = DeviceDisplay.ScreenMetrics;
            ScreenWidth = mainDisplayInfo.Width;
        }

        /// <summary>
        /// A lost connection keeps the selection but marks it Disconnected and resets
        /// FromSqliteOldNew to 0. On iOS the device is matched through the identifier from the
        /// IdentifierIOS dependency service, elsewhere by Id.
        /// </summary>
        private void _adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            if (App.SelectedBleDevice != null)
            {
                if ("iOS" == Device.RuntimePlatform)
                {
                    string identifier = DependencyService.Get<IdentifierIOS>().ReadIdentifierIOS(e.Device.NativeDevice);

                    if (App.SelectedBleDevice.IdentifierIOS.Equals(identifier))
                    {
                        App.SelectedBleDevice.ConnectionState = App.GetAppResources("Disconnected");
                        App.SelectedBleDevice.FromSqliteOldNew = 0;
                    }
                }
                else
                {
                    if (App.SelectedBleDevice.Device.Id.Equals(e.Device.Id))
                    {
                        App.SelectedBleDevice.ConnectionState = App.GetAppResources("Disconnected");
                        App.SelectedBleDevice.FromSqliteOldNew = 0;
                    }
                }
            }
        }

        private void adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Unlike a lost connection, an orderly disconnect of the selected device clears
        /// App.SelectedBleDevice completely, using the same iOS identifier or Id match.
        /// </summary>
        private void _adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            if (App.SelectedBleDevice != null)
            {
                if ("iOS" == Device.RuntimePlatform)
                {
                    string identifier = DependencyService.Get<IdentifierIOS>().ReadIdentifierIOS(e.Device.NativeDevice);

                    if (App.SelectedBleDevice.IdentifierIOS.Equals(identifier))
                    {
                        App.SelectedBleDevice = null;
                    }
                }
                else
                {
                    if (App.SelectedBleDevice.Device.Id.Equals(e.Device.Id))
                    {
                        App.SelectedBleDevice = null;
                    }
                }
            }
        }

        /// <summary>
        /// When the radio turns off, no disconnect event is awaited; the selected device is marked
        /// Disconnected at once.
        /// </summary>
        private void _bluetoothLE_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            OnPropertyChanged("IsStateOn");

            if(e.NewState == Plugin.BLE.Abstractions.Contracts.BluetoothState.Off)
            {
                if(App.SelectedBleDevice != null)
                {
                   App.SelectedBleDevice.ConnectionState = App.GetAppResources("Disconnected");
                   App.SelectedBleDevice.FromSqliteOldNew = 0;
                }
            }
        }

        /// <summary>
        /// Removing a handler that was never added has no effect in C#, so this is harmless to call
        /// repeatedly.
        /// </summary>
        public void DisableEventHandlersBluetoothService()
        {
            _bluetoothLE.StateChanged -= _bluetoothLE_StateChanged;

            _adapter.DeviceDisconnected -= _adapter_DeviceDisconnected;
            _adapter.DeviceConnectionLost -= _adapter_DeviceConnectionLost;

            _adapter.DeviceAdvertised -= _adapter_DeviceAdvertised;
        }

        public void EnableEventHandlerBluetoothService()
        {
            // Unsubscribing first keeps repeated calls from attaching each handler twice, which
            // would double every event.
            DisableEventHandlersBluetoothService();

            _bluetoothLE.StateChanged += _bluetoothLE_StateChanged;

            _adapter.DeviceDisconnected += _adapter_DeviceDisconnected;
            _adapter.DeviceConnectionLost += _adapter_DeviceConnectionLost;

            _adapter.DeviceAdvertised += _adapter_DeviceAdvertised;
        }

        /// <summary>
        /// In RSSI mode, advertisements are dropped when nobody listens or the device is null. A
        /// reading above -50 stops the scan before the event is raised: -45 stops it, while -60
        /// keeps scanning.
        /// </summary>
        private async void _adapter_DeviceAdvertised(object sender, DeviceEventArgs e)
        {
            if (!RSSI_Reading)
            {
                AddOrUpdateDevice(e.Device);
            }

            else
            {
                if (RSSIEventOccured != null)
                {
                    if (e.Device == null)
                        return;
                    if (e.Device.Rssi > -50)
                    {
                        await DisableScanning();
                    }
                    RSSIEventOccured(this, e);
                }
            }
        }

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when nothing was loaded from the database and Devices is still empty
        /// after the scan. The scan filters on the two service UUIDs and times out after 4000 ms.
        /// Database rows are queued to the main thread, so the count check may run before they are
        /// added.
        /// </summary>
        public async Task<bool> ScanForDevice()
        {
            Devices.Clear();

            _adapter.ScanMode = ScanMode.LowLatency;
            _adapter.ScanTimeout = 4000;

            Guid[] RalnotiaGuids = { Guid.Parse("0000708100001000800000805f9b34fb"), Guid.Parse("0000152200001000800000805f9b34fb") };

            bool loadDevices = await LoadBleDevicesFromSqlBase();
            
            await _adapter.StartScanningForDevicesAsync(RalnotiaGuids);

            if (Devices.Count == 0 && loadDevices == false)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Scans for up to 60 s for the one device whose Id matches. The final argument allows
        /// duplicate advertisements, so RSSIEventOccured fires repeatedly for the same device.
        /// </summary>
        public async Task ScanForDeviceRSSI(IDevice bleDevice)
        {
            _adapter.ScanMode = ScanMode.LowLatency;
            _adapter.ScanTimeout = 60000;

            Guid[] RalnotiaGuids = { Guid.Parse("0000708100001000800000805f9b34fb"), Guid.Parse("0000152200001000800000805f9b34fb") };

          await _adapter.StartScanningForDevicesAsync(RalnotiaGuids, device => device.Id == bleDevice.Id,true);
        }
       

        
        /// <summary>
        /// Checking IsScanning first avoids asking the adapter to stop a scan that is not running.
        /// </summary>
        public async Task DisableScanning()
        {
            if (IsScanning)
            {
                await _adapter.StopScanningForDevicesAsync();
            }
        }

      

        /// <summary>
        /// Tries the connection twice when the adapter throws DeviceConnectionException. Any other
        /// failure marks the device Disconnected and disconnects it if it reports being connected.
        /// A failure inside GetAllCharacteristics, such as a null characteristic read, also lands
        /// in these handlers. Success means characteristics were read, history reading has started
        /// and the device row was saved.
        /// </summary>
        public async Task<bool> ConnectToDeviceAsync(BleDevice device)
        {
            bool connected = false;

            var tokenSource = new CancellationTokenSource();
            
            try
            {
                await _adapter.ConnectToDeviceAsync(device.Device,new ConnectParameters(forceBleTransport: false), tokenSource.Token);
                
                
                // Must follow the connect call, because services and characteristics can only be
                // discovered on a connected device.
                await GetAllCharacteristics(device);
               
                device.ConnectionState = App.GetAppResources("Connected");
                await SaveBleDeviceInSqlBase(device);
                connected = true;
            
            }
            catch (DeviceConnectionException)
            {
                // Second and final attempt with a fresh token source; a further
                // DeviceConnectionException ends with false and no disconnect call.
                try
                {
                    tokenSource = new CancellationTokenSource();
                    // try connect one time more 
                    await _adapter.ConnectToDeviceAsync(device.Device, new ConnectParameters(forceBleTransport: false), tokenSource.Token);

                    await GetAllCharacteristics(device);
                    device.ConnectionState = App.GetAppResources("Connected");
                  
                    await SaveBleDeviceInSqlBase(device);
                    connected = true;
                }
                catch (DeviceConnectionException)
                {
                    device.ConnectionState = App.GetAppResources("Disconnected");
                    connected = false;
                   
                }
                catch (Exception)
                {
                    device.ConnectionState = App.GetAppResources("Disconnected");
                    if (device.IsConnected)
                    {
                        await DisconnectFromDeviceAsync(device);
                    }

                    return false;
                }
            }

            catch (Exception)
            {
                device.ConnectionState = App.GetAppResources("Disconnected");
                if (device.IsConnected)
                {
                    await DisconnectFromDeviceAsync(device);
                }
                connected = false;
            }

            return connected;
        }

        

        /// <summary>
        /// CreateTableAsync runs before each access so the table exists. A device with
        /// FromSqliteOldNew 2 is inserted and then set to 1, so later saves update the same row
        /// instead of inserting a duplicate.
        /// </summary>
        public async Task SaveBleDeviceInSqlBase(BleDevice device)
        {
             await App.SqLiteBase.CreateTableAsync<BleDevice>();          // <- Must be inside the Async method
            device.LastSeen = DateTime.Now;

            if (device.FromSqliteOldNew == 2)
            {
                await App.SqLiteBase.InsertAsync(device);
                device.FromSqliteOldNew = 1;
            }
            else
            {
                await App.SqLiteBase.UpdateAsync(device);
            }
            
            // The shared connection is closed after every operation; the next method reopens it
            // through CreateTableAsync.
            await App.SqLiteBase.CloseAsync();

        }

        /// <summary>
        /// Every stored device starts at state 0 and shows its last-seen time, for example "05 Mar
        /// 2024, 14:30", until an advertisement marks it connectable. Returns true when at least
        /// one row exists.
        /// </summary>
        public async Task<bool> LoadBleDevicesFromSqlBase()
        {
            await App.SqLiteBase.CreateTableAsync<BleDevice>();
            List<BleDevice> sqlBleDevices = await App.SqLiteBase.Table<BleDevice>().ToListAsync();
            foreach (BleDevice sqlDevice in sqlBleDevices)
            {
                sqlDevice.FromSqliteOldNew = 0;
                sqlDevice.BaseOrBle = sqlDevice.LastSeen.ToString("dd MMM yyyy") + ", " + sqlDevice.LastSeen.ToString("HH:mm");

                // Devices is changed only on the main thread, so these adds may land after this
                // method has returned.
                Device.BeginInvokeOnMainThread(()=> { Devices.Add(sqlDevice); });
                
            }
            await App.SqLiteBase.CloseAsync();

            if (sqlBleDevices.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deletes every stored row but leaves the in-memory Devices collection untouched.
        /// </summary>
        public async Task ClearAllItems()
        {
            await App.SqLiteBase.CreateTableAsync<BleDevice>();          // <- Must be inside the Async method
            await App.SqLiteBase.DeleteAllAsync<BleDevice>();
            await App.SqLiteBase.CloseAsync();
        }

        /// <summary>
        /// Does nothing unless the device reports being connected, and swallows any error so
        /// callers always continue. The history reader is cancelled only while its task status is
        /// WaitingForActivation, which is the status a Task.Run over an async lambda reports while
        /// the lambda is still running. The checked task and token come from App.BLEService.
        /// </summary>
        public async Task DisconnectFromDeviceAsync(BleDevice device)
        {
            if (device.IsConnected)
            {
                try
                {
                    await DisableNotification(device, Guid.Parse("00007082-a20b-4d4d-a4de-7f071dbbc1d8"));
                    if (readHistoryDataTask != null)
                    {
                        if (App.BLEService.readHistoryDataTask.Status == TaskStatus.WaitingForActivation)
                        {
                            App.BLEService.cancellationTokenReadHistoryData.Cancel();
                        }
                    }
                    
                   await _adapter.DisconnectDeviceAsync(device.Device);
                    // Clearing the list makes the Count guards in EnableNotification and
                    // DisableNotification skip any later calls for this device.
                    device.AllCharacteristics.Clear();
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Reads the 00007081 service and, unless the device reports NO_IMPLEMENTED_LPG, the
        /// 04001522 service into AllCharacteristics. It then enables notifications and reads the
        /// initial values. A missing service or unreadable characteristic throws here and is
        /// handled by ConnectToDeviceAsync.
        /// </summary>
        private async Task GetAllCharacteristics(BleDevice device)
        {
            if (device.Device != null)
            {
                // Setup Characteristic
                device.AllCharacteristics.Clear();
                IService service00007081 = await device.Device.GetServiceAsync(Guid.Parse("00007081-a20b-4d4d-a4de-7f071dbbc1d8"));
                device.AllCharacteristics.AddRange(await service00007081.GetCharacteristicsAsync());

                if (device.ManufactureData.LpgState != LPGState.NO_IMPLEMENTED_LPG)
                {
                    IService service04001522 = await device.Device.GetServiceAsync(Guid.Parse("04001522-cdf8-460c-b093-24f786fbf753"));
                    device.AllCharacteristics.AddRange(await service04001522.GetCharacteristicsAsync());
                }


                await EnableNotification(device, Guid.Parse("00007082-a20b-4d4d-a4de-7f071dbbc1d8"));

                // Read Initial Characteristic from Device
                // Location, MassCylinder, MassGasRemaining
                byte[] worte = await GetCharacteristicValue(device, Guid.Parse("00007083-a20b-4d4d-a4de-7f071dbbc1d8"));

                // Bytes 0–1 hold the cylinder mass and bytes 2–3 the gas mass, each kept raw.
                // HistoryDataCalculation later converts MassGas with BitConverter.ToInt16.
                device.MassCylinder = new byte[] { worte[0], worte[1] };
                device.MassGas = new byte[] { worte[2], worte[3] };

                // A location byte of 0 is replaced by 1 before the cast, so the stored location is
                // never 0.
                if (worte[4] == 0)
                { worte[4] = 1; }
                device.Location = (GarviVel.Model.RalnotiaLocation)worte[4];

                // Read History Setup DateTime from Device
                byte[] wordSetupDate = await GetCharacteristicValue(device, Guid.Parse("00007087-a20b-4d4d-a4de-7f071dbbc1d8"));

                // An all-zero setup date means none is set; DateTime's default is used and "- - -"
                // is shown.
                if (wordSetupDate.All((byte el) => el == 0))
                {
                    device.SetupDateTime = new DateTime();
                    device.SetupDate = "- - -";
                }
                else
                {

                    // The year is a 16-bit value in bytes 0–1, followed by single bytes for month,
                    // day, hour, minute and second. An out-of-range byte makes the constructor
                    // throw.
                    device.SetupDateTime = new DateTime(BitConverter.ToInt16(wordSetupDate, 0), wordSetupDate[2], wordSetupDate[3], wordSetupDate[4], wordSetupDate[5], wordSetupDate[6]);
                    device.SetupDate = device.SetupDateTime.ToString("dd MMM yyyy") + ", " + device.SetupDateTime.ToString("HH:mm");
                }

                // The source and task are kept in fields so DisconnectFromDeviceAsync can cancel
                // the history read it cannot otherwise reach.
                cancellationTokenReadHistoryData = new CancellationTokenSource();
                var ct = cancellationTokenReadHistoryData.Token;
                readHistoryDataTask = Task.Run(async () => 
                {
                    await ReadHistoryData(device, ct);
                }, ct);
            }
        }

        public CancellationTokenSource cancellationTokenReadHistoryData;
        public Task readHistoryDataTask;

        /// <summary>
        /// Starts history transfer by enabling 00007085 notifications and writing two zero bytes to
        /// it. It then polls HistoryDataList once per second for up to 20 s and stops when the
        /// count is unchanged between two polls. For example, counts of 40, 80 and 80 end on the
        /// third poll and snapshot all 80 bytes into HistoryData. All errors are swallowed.
        /// </summary>
        public async Task ReadHistoryData(BleDevice device, CancellationToken token)
        {
            try
            {
                if(token.IsCancellationRequested)
                {
                    return;
                }
                device.HistoryDataList.Clear();
                device.DisplayHistoryData.Clear();
                await EnableNotification(device, Guid.Parse("00007085-a20b-4d4d-a4de-7f071dbbc1d8"));

                int oldIndex = 0;

                await App.BLEService.WriteToCharacteristic(device, Guid.Parse("00007085-a20b-4d4d-a4de-7f071dbbc1d8"), new byte[2]);

                for (int i = 0; i < 20; i++)
                {
                    await Task.Delay(1000);

                    int count;
                    // The count is read under a lock on the list itself, the same lock
                    // HistoryDataCalculation uses while indexing it.
                    lock (device.HistoryDataList)
                    {
                        count = device.HistoryDataList.Count;
                    }
                    if (token.IsCancellationRequested)
                    {
                        device.DisplayHistoryData.Clear();
                        await DisableNotification(device, Guid.Parse("00007085-a20b-4d4d-a4de-7f071dbbc1d8"));
                        return;
                    }
                    // No growth since the last poll marks the transfer as finished. If the count
                    // keeps changing for all 20 polls, HistoryData is left unset but notifications
                    // are still stopped and the device is saved.
                    if (count == oldIndex)
                    {
                        lock (device.HistoryDataList)
                        {
                            device.HistoryData = device.HistoryDataList.ToArray();
                        }
                        break;
                    }

                    oldIndex = count;
                    HistoryDataCalculation(device, count);
                }

                await DisableNotification(device, Guid.Parse("00007085-a20b-4d4d-a4de-7f071dbbc1d8"));

                await UpdateBleDeviceInSqlBase(device);
            }
            catch 
            {
            }
        }



        /// <summary>
        /// Each history record is 4 bytes: a 16-bit value, then a 16-bit offset in 15-minute steps
        /// from the previous record's time. Partial data, with a length that is zero or not a
        /// multiple of 4, is ignored until more bytes arrive. A zero gas mass makes the integer
        /// division in the non-percent branch throw DivideByZeroException.
        /// </summary>
        public void HistoryDataCalculation(BleDevice device, int length)
        {
            if (length == 0 || (length % 4 != 0))
            {
                return;
            }

            DateTime historylaufendeWert;
            
            Int32 cylindergasMasse16Bit = BitConverter.ToInt16(device.MassGas, 0);
            Int32 gasdruck16Bit;
            Double gasDruckInUnit;
            Byte[] Req = new byte[4];

            // The first display item is placed at SetupDateTime from bytes 0–1 alone. In the
            // non-percent branch, the stored value is the raw value / 100: for example, 500
            // becomes 5.0.
            if (device.DisplayHistoryData.Count == 0)
            {            
                historylaufendeWert = device.SetupDateTime;

                lock (device.HistoryDataList)
                {
                    Req[0] = device.HistoryDataList[0];
                    Req[1] = device.HistoryDataList[1];

                }
                    gasdruck16Bit = BitConverter.ToInt16(Req, 0);
                if (device.SelectedUnit == Unit.Percent)
                {
                    // Percent mode gives the value as a percentage of the gas mass. For example, a
                    // value of 500 with a gas mass of 1000 gives 50.0.
                    gasDruckInUnit = Math.Round((double)gasdruck16Bit * 100.0 / (double)cylindergasMasse16Bit, 1);
                    device.DisplayHistoryData.Add(new HistoryItem(gasDruckInUnit, historylaufendeWert));
                }               
                else
                {
                    // Integer percent truncates first. For a value of 333 with a gas mass of 1000,
                    // percent is 33, and this line then computes 1000 * 33 / 10000 = 3.3.
                    Int32 percent = gasdruck16Bit * 100 / cylindergasMasse16Bit;
                    gasDruckInUnit = Math.Round((double)(cylindergasMasse16Bit * percent) / (10000.0), 1);
                    device.DisplayHistoryData.Add(new HistoryItem(Math.Round((double)gasdruck16Bit / 100.0, 1), historylaufendeWert));
                }
            }

            // Times accumulate: each record's offset is added to the time of the last displayed
            // item, not to the setup time.
            historylaufendeWert = device.DisplayHistoryData.Last().CurrentDateTime;

            // Starts at four times one less than the number of displayed items. With one item it
            // starts at byte 0; with 3 items it starts at byte 8. Each pass reads one 4-byte
            // record.
            for (int i = 4 * (device.DisplayHistoryData.Count) - 4; i < length; i = i + 4)
            {
                lock (device.HistoryDataList)
                {
                    Req[0] = device.HistoryDataList[i];
                    Req[1] = device.HistoryDataList[i + 1];
                    Req[2] = device.HistoryDataList[i + 2];
                    Req[3] = device.HistoryDataList[i + 3];
                }
                gasdruck16Bit = BitConverter.ToInt16(Req, 0);

                if (device.SelectedUnit == Unit.Percent)
                {
                    gasDruckInUnit = Math.Round((double)gasdruck16Bit * 100.0 / (double)cylindergasMasse16Bit, 1);
                }
                else
                {
                    // Same truncating conversion as the first record. For example, a value of 750
                    // with a gas mass of 1000 gives percent 75 and then 7.5.
                    Int32 percent = gasdruck16Bit * 100 / cylindergasMasse16Bit;
                    gasDruckInUnit = Math.Round((double)(cylindergasMasse16Bit * percent) / (10000.0), 1);
                }

                Int16 timeOffset = BitConverter.ToInt16(Req, 2);
                // An offset of 4 advances the time by 60 minutes. A negative 16-bit offset moves
                // the time backwards.
                historylaufendeWert = historylaufendeWert.AddMinutes(timeOffset * 15);
                device.DisplayHistoryData.Add(new HistoryItem(gasDruckInUnit, historylaufendeWert));
            }
        }

        /// <summary>
        /// LastSeen is always refreshed in memory, but the row is written only when
        /// FromSqliteOldNew is not 0.
        /// </summary>
        public async Task UpdateBleDeviceInSqlBase(BleDevice device)
        {
            device.LastSeen = DateTime.Now;
            if(device.FromSqliteOldNew != 0)
            {
                await App.SqLiteBase.CreateTableAsync<BleDevice>();          // <- Must be inside the Async method
                await App.SqLiteBase.UpdateAsync(device);
                await App.SqLiteBase.CloseAsync();

            }
        }

        #region characteristics
        /// <summary>
        /// Does nothing while AllCharacteristics is empty. The handler is removed before it is
        /// added, so repeated calls leave exactly one subscription. An Id not in the list gives
        /// null from FirstOrDefault, and reading CanUpdate then throws.
        /// </summary>
        public async Task EnableNotification(BleDevice device, Guid guid)
        {
            if (device.AllCharacteristics.Count > 0)
            {
                ICharacteristic cha = device.AllCharacteristics.FirstOrDefault(c => c.Id == guid);
                if (cha.CanUpdate)
                {
                    cha.ValueUpdated -= device.NotificationEventHandler;
                    cha.ValueUpdated += device.NotificationEventHandler;
                    await cha.StartUpdatesAsync();
                }
            }
        }

        /// <summary>
        /// Stops updates before detaching the handler. As with EnableNotification, an Id absent
        /// from a non-empty list leads to a NullReferenceException.
        /// </summary>
        public async Task DisableNotification(BleDevice device, Guid guid)
        {
            if (device.AllCharacteristics.Count > 0)
            {
                ICharacteristic cha = device.AllCharacteristics.FirstOrDefault(c => c.Id == guid);

                if (cha.CanUpdate)
                {
                    await cha.StopUpdatesAsync();
                    cha.ValueUpdated -= device.NotificationEventHandler;
                }
            }
        }

        /// <summary>
        /// Stops every updatable characteristic, clears the list and disconnects. Errors are
        /// swallowed, so a failure part-way leaves the remaining characteristics untouched.
        /// </summary>
        private async Task StopUpdates(BleDevice device)
        {
            try
            {
                if (device.AllCharacteristics.Count > 0)
                {
                    foreach (var ch in device.AllCharacteristics)
                    {
                        if (ch != null)
                        {
                            if (ch.CanUpdate)
                            {
                                await ch.StopUpdatesAsync();
                                ch.ValueUpdated -= device.NotificationEventHandler;
                            }
                        }
                    }
                    device.AllCharacteristics.Clear();
                }
                await _adapter.DisconnectDeviceAsync(device.Device);
            }
            catch
            {}
            
        }

        /// <summary>
        /// Returns null when the characteristic is unknown, not readable, or the read throws.
        /// Callers that index the result must handle null.
        /// </summary>
        public async Task<byte[]> GetCharacteristicValue(BleDevice device, Guid characteristicID)
        {
            ICharacteristic cha = device.AllCharacteristics.FirstOrDefault(ch => ch.Id == characteristicID);

            Byte[] value = null;

            if (cha == null)
            {
                return value;
            }

            try
            {
                if (cha.CanRead)
                {
                    value = await cha.ReadAsync();
                }
            }
            catch
            {
                value = null;
            }

            return value;
        }

        /// <summary>
        /// Returns false when the characteristic is missing, not writable or the write throws;
        /// otherwise it returns the plugin's own write result.
        /// </summary>
        public async Task<bool> WriteToCharacteristic(BleDevice device, Guid characteristicID, byte[] data)
        {
            try
            {
                ICharacteristic cha = device.AllCharacteristics.FirstOrDefault(ch => ch.Id == characteristicID);

                if (cha == null)
                {
                    return false;
                }

                if (cha.CanWrite)
                {
                    return await cha.WriteAsync(data);
                }
            }
            catch
            {
                return false;
            }

            return false;
        }
        #endregion
        private void AddOrUpdateDevice(IDevice device)
        {
            // Only advertisements with exactly three records are treated as this device type; all
            // others are ignored.
            if (device.AdvertisementRecords.Count != 3)
            { return; }  // the device advertises manufacturer specific data in 3 blocks
            // one block with 14 Bytes, one with 7 Bytes and one with 2 Bytes.


            Device.BeginInvokeOnMainThread(() =>
                {

                    BleDevice foundDevice;

                    if ("iOS" == Device.RuntimePlatform)
                    {
                        string identifier = DependencyService.Get<IdentifierIOS>().ReadIdentifierIOS(device.NativeDevice);

                        foundDevice = Devices.FirstOrDefault(d => (d.IdentifierIOS == identifier));

                    }
                    else
                    {
                        foundDevice = Devices.FirstOrDefault(d => d.Id == device.Id);

                    }

                    // A device loaded from the database (state 0) moves to state 1 the first time
                    // it is heard and is shown as Connectable. RSSI is shown only when the screen
                    // is wider than 720.
                    if (foundDevice != null)
                    {
                        if (foundDevice.FromSqliteOldNew == 0)
                        {
                            foundDevice.FromSqliteOldNew = 1;
                            foundDevice.BaseOrBle = App.GetAppResources("Connectable");
                            if (ScreenWidth > 720)
                            {
                                foundDevice.IsRssiVisible = true;
                            }
                            else
                            {
                                foundDevice.IsRssiVisible = false;
                            }


                        }
                        // lets update the properties
                        foundDevice.Update(device);

                    }
                    else                                                    // Gerät wurde nicht gefunden.
                    {
                        // An unknown device gets state 2, so its first SaveBleDeviceInSqlBase
                        // inserts rather than updates.
                        BleDevice fDevice = new BleDevice();

                        fDevice.Name = "RALNOTIA";
                        fDevice.FromSqliteOldNew = 2;
                        fDevice.IsRssiVisible = false;
                        fDevice.BaseOrBle = App.GetAppResources("AuthenticationClick");
                        fDevice.Update(device);
                       
                        Devices.Add(fDevice);
                    }
                });
        }
    }
}
