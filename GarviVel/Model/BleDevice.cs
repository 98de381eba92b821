/*
 * A bindable model for one gas cylinder sensor, found over BLE and stored with SQLite. Update
 * copies fields parsed by ManufactureData from each advertisement. NotificationEventHandler takes
 * live readings from GATT characteristic notifications. Computed display properties turn
 * MassPercent, Location, Battery and MassGas into image names and formatted text. Setters raise
 * PropertyChanged for the properties derived from them, so bound views refresh. Properties marked
 * Ignore hold runtime state that SQLite does not store.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using SQLite;
using System.Text.RegularExpressions;
using Plugin.BLE.Abstractions.Contracts;
using System.Collections.Generic;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;

namespace GarviVel.Model
{
    /// <summary>
    /// Implements ICloneable through a shallow copy. Every change notification goes through
    /// OnPropertyChanged.
    /// </summary>
    public class BleDevice : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// SQLite assigns this key on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int IdNumber { get; set; }
        /// <summary>
        /// Raises a change on every set, even when the value is the same.
        /// </summary>
        public bool IsRssiVisible
        {
            get { return isRssiVisible; }
            set
            {
                isRssiVisible = value;
                OnPropertyChanged("IsRssiVisible");
            }
        }

        public string IdentifierIOS { get; set; }
        public DateTime LastSeen { get; set; }
        public byte Battery { get; set; }

        private bool isRssiVisible;
        private string name;
        private int massPercent;
        private string setupDate;
        private RalnotiaLocation location;
        private string connectionState;

        private string baseOrBle;
        /// <summary>
        /// Collection of history points to display, created empty with each instance.
        /// </summary>
        public ObservableCollection<HistoryItem> DisplayHistoryData = new ObservableCollection<HistoryItem>();

        /// <summary>
        /// Computed on each get, not stored. In percent mode it shows MassPercent, or "&lt;5" below
        /// 5, followed by a smaller "%". In kilogram mode MassGas must hold at least two bytes. Its
        /// 16-bit value is scaled by MassPercent / 10000 and rounded to one decimal, followed by
        /// "kg".
        /// </summary>
        [Ignore]
        public FormattedString MassAndPercentFormat
        {
            get
            {
                string line = MassPercent.ToString();

                if (SelectedUnit == Unit.Percent)
                {
                    if (MassPercent < 5)
                    {
                        line = "<5";
                    }

                    return new FormattedString
                    {
                        Spans = {
                            new Span {
                                Text = line,
                                FontSize = 32,
                                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                                TextColor = Color.Black
                            },
                            new Span
                                {
                                Text = "%",
                                FontSize = 20,
                                TextColor = Color.Black,
                                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                            }
                        }
                    };
                }
                else
                {
                    // BitConverter uses machine byte order and throws when MassGas is null or
                    // shorter than two bytes.
                    double value = BitConverter.ToInt16(MassGas, 0);

                    if (MassPercent < 5)
                    {
                        // Below 5 % the mass is computed as if at 5 % and prefixed with "<". For
                        // example 1200 gives 1200*5/10000 = 0.6, shown as "<0.6".
                        value = Math.Round(value * 5 / 10000, 1);
                        line = "<" + value;
                    }
                    else
                    {
                        // For example a 16-bit value of 1100 at 50 % gives 1100*50/10000 = 5.5,
                        // shown as "5.5 kg".
                        value = Math.Round((value * MassPercent / 10000), 1);
                        line = value.ToString();
                    }

                    return new FormattedString
                    {
                        Spans =
                        {
                            new Span {
                                Text = line,
                                FontSize = 32,
                                FontAttributes = FontAttributes.Bold | FontAttributes.Italic,
                                TextColor = Color.Black
                            },
                            new Span
                                {
                                Text = "kg",
                                FontSize = 20,
                                TextColor = Color.Black,
                                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
                            }
                        }
                    };
                }
            }
        }

        public Guid Id { get; set; }

        public string Name
        {
            get { return name; }
            set
            {
                if (value != name)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Raises changes for the three image and text properties derived from it as well, with no
        /// equality check.
        /// </summary>
        public int MassPercent
        {
            get { return massPercent; }
            set
            {
                massPercent = value;
                OnPropertyChanged("MassPercent");
                OnPropertyChanged("ImageMassPercent");
                OnPropertyChanged("ImageListMassPercent");
                OnPropertyChanged("MassAndPercentFormat");
            }


        }

        public string SetupDate
        {
            get { return setupDate; }
            set
            {
                if (setupDate != value)
                {
                    setupDate = value;
                    OnPropertyChanged("SetupDate");
                }
            }
        }

        public DateTime SetupDateTime { get; set; }
        public int PredictionCycles { get; set; }

        /// <summary>
        /// Also notifies both image properties, because their file names are built from Location.
        /// </summary>
        public RalnotiaLocation Location
        {
            get { return location; }
            set
            {
                if (location != value)
                {
                    location = value;
                    OnPropertyChanged("Location");
                    OnPropertyChanged("ImageLocation");
                    OnPropertyChanged("ImageLocationPicker");
                }
            }
        }
        /// <summary>
        /// Read fresh on every get from the application properties. The "Unit" key must be present.
        /// Only the exact text "Percent [%]" selects percent; any other value selects kilogram.
        /// </summary>
        [Ignore]
        public Unit SelectedUnit
        {
            get
            {
                if ((string)Application.Current.Properties["Unit"] == "Percent [%]")
                {
                    return Unit.Percent;
                }
                else
                {
                    return Unit.Kilogram;
                }
            }
        }
        public string ConnectionState
        {
            get { return connectionState; }
            set
            {
                if (connectionState != value)
                {
                    connectionState = value;
                    OnPropertyChanged("ConnectionState");
                }
            }
        }

        public string BaseOrBle
        {
            get { return baseOrBle; }
            set
            {
                baseOrBle = value;
                OnPropertyChanged("BaseOrBle");
            }
        }

        private byte[] massGas;
        public byte[] MassGas
        {
            get { return massGas; }
            set
            {
                massGas = value;
                OnPropertyChanged("MassGas");
            }
        }

        private byte[] massCylinder;
        public byte[] MassCylinder
        {
            get { return massCylinder; }
            set
            {
                massCylinder = value;
                OnPropertyChanged("MassCylinder");
            }
        }

        /// <summary>
        /// Enum name plus ".png", e.g. Camping gives "Camping.png"; the picker variant gives
        /// "Campingblack.png".
        /// </summary>
        public string ImageLocation
        {
            get
            {
                return Location.ToString() + ".png";
            }
        }
        public string ImageLocationPicker
        {
            get
            {
                return Location.ToString() + "black.png";
            }
        }


        public string ImageMassPercent
        {
            get
            {
                return NameOfImageMassPercent();
            }
        }

        public string ImageListMassPercent
        {
            get
            {
                return ListNameOfImageMassPercent();
            }
        }

        public string ImageBattery
        {
            get
            {
                return NameOfImageBattery();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is called only when at least one subscriber is attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Id.ToString() in standard form is 36 characters, and Substring(24) keeps its last 12 hex
        /// digits. The regex inserts a colon after each pair except the last, e.g. a Guid ending in
        /// "0123456789ab" gives "01:23:45:67:89:AB". For a Guid built in Update from manufacturer
        /// bytes 8–13, these are those six bytes in order.
        /// </summary>
        public string GuidString
        {
            get
            {
                return Regex.Replace(Id.ToString().Substring(24).ToUpper(), ".{2}(?!$)", "$0:");
            }
        }

        /// <summary>
        /// 255 maps to the empty image and values from 101 to 254 map to the error image. 1–100
        /// fall into five bands, e.g. 75 gives "jeklenka80_61.png", and 0 or below gives the empty
        /// image.
        /// </summary>
        private string NameOfImageMassPercent()
        {
            int percent = MassPercent;
            if (percent == 255)
            {
                return "jeklenka0.png";
            }
            else if (percent > 100)
            {
                return "jeklenka_error.png";
            }
            else if(percent > 80 && percent <= 100)
            {
                return "jeklenka100_81.png";
            }
            else if (percent > 60 && percent <= 80)
            {
                return "jeklenka80_61.png";
            }
            else if (percent > 40 && percent <= 60)
            {
                return "jeklenka60_41.png";
            }
            else if (percent > 10 && percent <= 40)
            {
                return "jeklenka40_11.png";
            }
            else if (percent > 0 && percent <= 10)
            {
                return "jeklenka10_0.png";
            }
            else
            {
                return "jeklenka0.png";
            }
        }

        /// <summary>
        /// Gives exactly the same mapping as NameOfImageMassPercent.
        /// </summary>
        private string ListNameOfImageMassPercent()
        {
            int percent = MassPercent;
            if (percent == 255)
            {
                return "jeklenka0.png";
            }
            else if (percent > 100)
            {
                return "jeklenka_error.png";
            }
            else if (percent > 80 && percent <= 100)
            {
                return "jeklenka100_81.png";
            }
            else if (percent > 60 && percent <= 80)
            {
                return "jeklenka80_61.png";
            }
            else if (percent > 40 && percent <= 60)
            {
                return "jeklenka60_41.png";
            }
            else if (percent > 10 && percent <= 40)
            {
                return "jeklenka40_11.png";
            }
            else if (percent > 0 && percent <= 10)
            {
                return "jeklenka10_0.png";
            }
            else
            {
                return "jeklenka0.png";
            }
        }

        /// <summary>
        /// Byte ranges: 81 and above, 51–80, 21–50, 1–20, and 0, e.g. 50 gives "battery_21_50.png".
        /// </summary>
        private string NameOfImageBattery()
        {
            byte battery = Battery;

            if (battery >= 81)
            {
                return "battery_81_100.png";
            }
            else if (battery >= 51 && battery < 81)
            {
                return "battery_51_80.png";
            }
            else if (battery >= 21 && battery < 51)
            {
                return "battery_21_50.png";
            }
            else if (battery > 0 && battery < 21)
            {
                return "battery_1_20.png";
            }
            else
            {
                return "battery_0.png";
            }
        }

        /// <summary>
        /// The live plugin device, not stored in SQLite. Update sets it only the first time.
        /// </summary>
        [Ignore]
        public IDevice Device { get; set; }

        /// <summary>
        /// Throws if Device is still null, so it needs Update or an explicit assignment first.
        /// </summary>
        [Ignore]
        public bool IsConnected
        {
            get { return Device.State == DeviceState.Connected; }
        }

        public int Rssi { get; set; }
        public DateTime SendedNotification { get; set; }

        private byte[] historyData;
        public byte[] HistoryData
        {
            get
            {
                return historyData;
            }

            set
            {
                historyData = value;
            }
        }

        /// <summary>
        /// Filled by NotificationEventHandler while it holds a lock on this list. Other code
        /// touching it should lock the same list.
        /// </summary>
        public List<byte> HistoryDataList = new List<byte>();
        [Ignore]
        public List<ICharacteristic> AllCharacteristics { get; set; } = new List<ICharacteristic>();

        [Ignore]
        public ManufactureData ManufactureData { get; set; }

        private int fromSqliteOldNew;
        /// <summary>
        /// A value of 0 hides the RSSI and sets a grey background; any other value sets a light
        /// background. A nonzero value leaves IsRssiVisible as it was.
        /// </summary>
        public int FromSqliteOldNew
        {
            get
            {
                return fromSqliteOldNew;
            }
            set
            {
                if (value == 0)
                {
                    IsRssiVisible = false;
                    ColorBaseOrBle = Color.FromHex("#b5b4b4");
                }
                else
                {
                    ColorBaseOrBle = Color.FromHex("#f4f4f4");
                }

                fromSqliteOldNew = value;
                OnPropertyChanged("FromSqliteOldNew");

            }
        }

        private Color colorBaseOrBle;
        [Ignore]
        public Color ColorBaseOrBle
        {
            get
            {
                return colorBaseOrBle;
            }
            set
            {
                colorBaseOrBle = value;
                OnPropertyChanged("ColorBaseOrBle");
            }
        }

        /// <summary>
        /// Keeps the first device it is given. It parses only when the device has exactly three
        /// advertisement records, and then reads the manufacturer data in the third. The Location
        /// and MassPercent setters notify on their own. Rssi and Battery have plain setters, so the
        /// last two lines raise their changes by hand.
        /// </summary>
        public void Update(IDevice device)
        {
            if (Device == null)
            {
                Device = device;
            }

            if (device.AdvertisementRecords.Count == 3)
            {
                var allManufData = device.AdvertisementRecords[2].Data;
                if (allManufData.Length >= 6)
                {
                    ManufactureData = new ManufactureData(allManufData);
                    Location = ManufactureData.Location;
                    PredictionCycles = ManufactureData.PredictionCycles;
                    MassPercent = ManufactureData.MassPercent;
                    SendedNotification = DateTime.Now.AddMinutes(-10);

                    // On iOS an 8-byte payload takes the plugin's Id and a 14-byte payload builds
                    // the Id from bytes 8–13. Other lengths leave Id unchanged. On every other
                    // platform Id comes straight from the plugin.
                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                    {
                        IdentifierIOS = DependencyService.Get<Helper.IdentifierIOS>().ReadIdentifierIOS(device.NativeDevice);

                        if (allManufData.Length == 8)
                        {
                            Id = device.Id;
                        }

                        if (allManufData.Length == 14)
                        {
                            // Those six bytes go into the last six byte slots of the Guid, so they
                            // appear in order as its final group, which GuidString then reads.
                            Id = new Guid(0, 0, 0, 0, 0, allManufData[8], allManufData[9], allManufData[10], allManufData[11], allManufData[12], allManufData[13]);
                        }
                    }
                    else
                    {
                        Id = device.Id;
                    }

                    Rssi = device.Rssi;

                    Battery = ManufactureData.Battery;


                    OnPropertyChanged("Rssi");
                    OnPropertyChanged("ImageBattery");
                }
            }
        }

        public void NotificationEventHandler(object sender, CharacteristicUpdatedEventArgs e)
        {
            // A notification from this characteristic replaces MassPercent with the first byte of
            // its value.
            if (e.Characteristic.Id == Guid.Parse("00007082-a20b-4d4d-a4de-7f071dbbc1d8"))
            {
                MassPercent = e.Characteristic.Value[0];
            }

            // A notification from this characteristic appends every byte of its value to
            // HistoryDataList, so data arriving in chunks builds up in the order it was received.
            if (e.Characteristic.Id == Guid.Parse("00007085-a20b-4d4d-a4de-7f071dbbc1d8"))
            {
                lock (HistoryDataList)
                {
                    for (int i = 0; i < e.Characteristic.Value.Length; i++)
                    {
                        HistoryDataList.Add(e.Characteristic.Value[i]);
                    }
                }
            }
        }

        /// <summary>
        /// A shallow copy. The clone shares the arrays, lists, Device and the current
        /// PropertyChanged subscribers with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// One history point: a percentage and the time it applies to.
    /// </summary>
    public class HistoryItem
    {
        public DateTime CurrentDateTime { get; set; }
        public double Percent { get; set; }

        public HistoryItem(double percent, DateTime date)
        {
            Percent = percent;
            CurrentDateTime = date;
        }
    }

}
