/*
 * Parses the manufacturer bytes of a sensor advertisement into battery, fill percent, prediction
 * cycles, gas state and location. The buffer needs at least seven bytes. Byte 2 carries two hex
 * digits: the high one selects the LPG state and the low one the location. BleDevice.Update
 * creates an instance and copies the results.
 */
using System;

namespace GarviVel.Model
{
    /// <summary>
    /// Parsing yields only values 1–6, so Default and Industry never come from advertisement data.
    /// </summary>
    public enum RalnotiaLocation
    {
        Marine = 6,
        Camping = 2,
        Caravaning = 3,
        BBQ = 1,
        Default = 0,
        Heating = 4,
        Household = 5,
        Industry = 7
    }

    public enum LPGState
    {
        OFF = 0,
        ON_OK = 1,
        ON_LEAK = 2,
        WARM_UP = 3,
        BATTERY = 4,
        CALIBRATION_IN_PROGRESS = 5,
        CALIBRATION_IS_NEEDED = 6,
        NO_IMPLEMENTED_LPG = 7,
    }

    /// <summary>
    /// Selected through BleDevice.SelectedUnit from the stored "Unit" setting.
    /// </summary>
    public enum Unit
    {
        Percent = 0,
        Kilogram = 1
    }

    public class ManufactureData
    {
        public byte[] ManuData { get; set; }
        public byte Battery { get; set; }
        public byte MassPercent { get; set; }
        public int PredictionCycles { get; set; }
        public RalnotiaLocation Location { get; set; }
        public LPGState LpgState { get; set; }

        public ManufactureData(byte[] data)
        {
            ManufactureDataUpdate(data);
        }

        /// <summary>
        /// Bytes 4 and 5 form a little-endian count; for example 0x2C and 0x01 give 0x100*1 + 44 =
        /// 300 cycles. Byte 2 is formatted as two hex digits and each digit is parsed as a decimal
        /// number. For example 0x13 gives state 1 (ON_OK) and location 3 (Caravaning).
        /// </summary>
        public void ManufactureDataUpdate(byte[] data)
        {
            ManuData = data;
            Battery = data[6];
            MassPercent = data[3];
            PredictionCycles = 0x100 * data[5] + data[4];

            if (int.TryParse(String.Format("{0:X2}", data[2])[0].ToString(), out int numLPGState))
            {
                LpgState = FindLPGState(numLPGState);
            }

            // Digits A–F fail to parse and leave Location unchanged. Digits 0, 7, 8 and 9 fall
            // back to Camping.
            if (int.TryParse(String.Format("{0:X2}", data[2])[1].ToString(), out int numLocation))
            {
                if (numLocation >= 1 && numLocation <= 6)
                {
                    Location = (RalnotiaLocation)numLocation;
                }
                else
                {
                    Location = RalnotiaLocation.Camping;
                }
            }
        }

        /// <summary>
        /// Digit 4 and any unlisted value give OFF. Digits 5 to 8 map to the enum members whose
        /// values are one lower, e.g. 5 gives BATTERY.
        /// </summary>
        private LPGState FindLPGState(int value)
        {
            switch (value)
            {
                case 0:
                    return LPGState.OFF;
                case 1:
                    return LPGState.ON_OK;
                case 2:
                    return LPGState.ON_LEAK;
                case 3:
                    return LPGState.WARM_UP;
                case 5:
                    return LPGState.BATTERY;
                case 6:
                    return LPGState.CALIBRATION_IN_PROGRESS;
                case 7:
                    return LPGState.CALIBRATION_IS_NEEDED;
                case 8:
                    return LPGState.NO_IMPLEMENTED_LPG;
            }
            return LPGState.OFF;
        }
    }
}
