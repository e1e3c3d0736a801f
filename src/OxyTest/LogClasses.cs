/*
 * Holds one pump's log records in memory. LogEntry is a sampled data record with display-ready
 * text properties and a byte-sum check. SLogEntry holds decoded settings and event fields. ELOG
 * and its subclasses ELOGS1, ELOGS2 and ELOGS3 turn an event code and its parameters into readable
 * text. No member here sets the data values; the classes read them back, scale raw numbers, map
 * codes to strings through fixed tables and format timestamps through OxyData. CheckCrc needs
 * every summed value and crc8 set first, and ELOG's error text needs v1000 and pumpid set before
 * Desc is read.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace OxyTest
{
    /// <summary>
    /// One record of sampled pump data. The trailing numbers give the byte width of each value. The
    /// string and double properties recompute their display forms from the raw values on every get
    /// and keep no cache.
    /// </summary>
    public class LogEntry
    {
        public uint EntryNo { get; set; }               // 4
        /// <summary>
        /// This raw value is passed to OxyData.UnixTimeStampToDateTime by UTCtimeStamp.
        /// </summary>
        public uint timeStamp { get; set; }             // 4
        public ulong operatingHours { get; set; }       // 8
        public float pressure1 { get; set; }            // 4
        public float pressure2 { get; set; }            // 4
        public float pressure3iX { get; set; }          // 4
        public string press1Exp
        {
            get
            {
                // A pressure of exactly zero shows as "---". Otherwise "e1" gives one decimal and
                // a signed three-digit exponent, so 0.00123 becomes "1.2e-003". The Replace turns
                // a comma decimal separator from cultures such as German into a point.
                return pressure1==0.0? "---": pressure1.ToString("e1").Replace(',', '.');
            }
        }

        public string press2Exp
        {
            get
            {
                // Same zero and format rule as press1Exp, applied to pressure2.
                return pressure2==0.0? "---": pressure2.ToString("e1").Replace(',', '.');
            }
        }

        public string press3Exp
        {
            get
            {
                // Same zero and format rule as press1Exp, applied to pressure3iX.
                return pressure3iX==0.0? "---": pressure3iX.ToString("e1").Replace(',', '.');
            }
        }

        public string UTCtimeStamp
        {
            get
            {
                // Converts timeStamp through OxyData and formats it as two-digit day, month and
                // four-digit year separated by points, followed by 24-hour time.
                return OxyData.UnixTimeStampToDateTime(timeStamp).ToString("dd.MM.yyyy HH:mm:ss");
            }
        }

        public ushort frequency { get; set; }           // 2
        public ushort voltage { get; set; }             // 2
        public ushort current { get; set; }             // 2
        public short cTemp { get; set; }                // 2
        public short bTemp { get; set; }                // 2
        /// <summary>
        /// Used both as the index into states and as the final byte of the CheckCrc sum.
        /// </summary>
        public byte pumpState { get; set; }             // 1
        /// <summary>
        /// Each entry is indexed by its pumpState code and padded to 14 characters so columns line
        /// up. Index 3 is blank, and there are 18 entries, covering codes 0 to 17.
        /// </summary>
        private string[] states = { "No Connection ", "RunIn Phase 1 ", "RunIn Phase 2 ", "              ",
                                   "RunIn Phase 3 ", "Error Gauge 1 ", "Error Gauge 2 ", "Warn  Gauge 1 ",
                                   "RunIn Phase 4 ", "Warn  Gauge 2 ", "Warning Pump  ", "Bearing run in",
                                   "Normal Operat.", "Run Down      ", "Run Up        ", "Ready         ",
                                   "Sytem Error ! ", "Pump is Busy  " };
        /// <summary>
        /// pumpState is used directly as the array index, so only 0 to 17 map to text. Any larger
        /// value throws IndexOutOfRangeException when this property is read.
        /// </summary>
        public string stateStr { get { return states[pumpState]; } }
        /// <summary>
        /// CheckCrc compares this value against the computed byte sum; crc8 itself is not added
        /// into that sum.
        /// </summary>
        public byte crc8 { get; set; }                  // 1

        /// <summary>
        /// voltage and current are stored in tenths, so a raw 2305 reads as 230.5 and a raw 15 as
        /// 1.5.
        /// </summary>
        public double Cvoltage { get { return voltage / 10.0; } }
        public double Ccurrent { get { return current / 10.0; } }

        /// <summary>
        /// Recomputes the check byte from the current property values and compares it with crc8.
        /// Each value becomes bytes through BitConverter, which uses the machine's byte order
        /// (little-endian on common platforms). The bytes are packed into one buffer and added with
        /// byte wraparound. Returns true only on an exact match and changes no field, including
        /// valid.
        /// </summary>
        public bool CheckCrc()
        {
            byte[] tEntryNo = BitConverter.GetBytes(EntryNo);
            byte[] ttimeStamp = BitConverter.GetBytes(timeStamp);
            byte[] tpressure1 = BitConverter.GetBytes(pressure1);
            byte[] tpressure2 = BitConverter.GetBytes(pressure2);
            byte[] toperatingHours = BitConverter.GetBytes(operatingHours);
            byte[] tfrequency = BitConverter.GetBytes(frequency);
            byte[] tvoltage = BitConverter.GetBytes(voltage);
            byte[] tcurrent = BitConverter.GetBytes(current);
            byte[] tcTemp = BitConverter.GetBytes(cTemp);
            byte[] tbTemp = BitConverter.GetBytes(bTemp);

            // The field bytes are 4+4+4+4+8+2+2+2+2+2 = 34, plus one for pumpState, making 35.
            // That last slot is written at crcBytes[ctr] after all the copies.
            byte[] crcBytes = new byte[tEntryNo.Length + ttimeStamp.Length + tpressure1.Length +
                                tpressure2.Length + toperatingHours.Length + tfrequency.Length +
                                tvoltage.Length + tcurrent.Length + tcTemp.Length + tbTemp.Length + 1];

            // ctr is the write offset into crcBytes. Each copy advances it by the length just
            // written, so after the last copy it points at the one spare slot.
            int ctr = 0;

            // Because the check is a plain sum, the order of these copies does not change the
            // result. Only which bytes are included matters: EntryNo, timeStamp, pressure1,
            // pressure2, operatingHours, frequency, voltage, current, cTemp, bTemp and pumpState.
            Buffer.BlockCopy(tEntryNo,0,crcBytes,ctr,    tEntryNo.Length) ;   ctr+= tEntryNo.Length;
            Buffer.BlockCopy(ttimeStamp, 0, crcBytes, ctr, ttimeStamp.Length) ; ctr += ttimeStamp.Length;
            Buffer.BlockCopy(tpressure1, 0, crcBytes, ctr, tpressure1.Length); ctr += tpressure1.Length;
            Buffer.BlockCopy(tpressure2, 0, crcBytes, ctr, tpressure2.Length); ctr += tpressure2.Length;
            Buffer.BlockCopy(toperatingHours, 0, crcBytes, ctr, toperatingHours.Length); ctr += toperatingHours.Length;
            Buffer.BlockCopy(tfrequency, 0, crcBytes, ctr, tfrequency.Length); ctr += tfrequency.Length;
            Buffer.BlockCopy(tvoltage, 0, crcBytes, ctr, tvoltage.Length); ctr += tvoltage.Length;
            Buffer.BlockCopy(tcurrent, 0, crcBytes, ctr, tcurrent.Length); ctr += tcurrent.Length;
            Buffer.BlockCopy(tcTemp, 0, crcBytes, ctr, tcTemp.Length); ctr += tcTemp.Length;
            Buffer.BlockCopy(tbTemp, 0, crcBytes, ctr, tbTemp.Length); ctr += tbTemp.Length;
            // pumpState fills the single extra byte reserved in the array length.
            crcBytes[ctr] = pumpState;
            // sum is a byte, so each += wraps modulo 256 in C#'s default unchecked context: 200
            // plus 100 leaves 44.
            byte sum = 0;
            // Every byte of the 35-byte buffer is added once.
            for (int x=0; x < crcBytes.Length;x++)
                sum+= crcBytes[x];
            
            // The comparison is an exact byte match, so any single-byte change in a summed value
            // that alters the total makes this return false.
            return   crc8 == sum;
        }

        /// <summary>
        /// These are text views of the dry fields, produced with ToString in the current culture.
        /// dryCurrent and dryPower may therefore show a comma as decimal separator, unlike the
        /// pressure strings.
        /// </summary>
        public string dvFreq {  get { return dryFreq.ToString(); } }
        public string dvCurr { get { return dryCurrent.ToString(); } }
        public string dvPow { get { return dryPower.ToString(); } }
        public string dvTemp { get { return dryTemp.ToString(); } }

        /// <summary>
        /// Same culture-dependent text views, for the ru fields.
        /// </summary>
        public string whFreq { get { return ruFreq.ToString(); } }
        public string whCurr { get { return ruCurrent.ToString(); } }
        public string whPow { get { return ruPower.ToString(); } }
        public string whTemp { get { return ruTemp.ToString(); } }

        /// <summary>
        /// These are plain public fields rather than properties. They start at zero, and no member
        /// of this class sets them.
        /// </summary>
        public int dryFreq;
        public double dryCurrent;
        public double dryPower;
        public int dryTemp;

        public int ruFreq;
        public double ruCurrent;
        public double ruPower;
        public int ruTemp;
        /// <summary>
        /// Defaults to false; no member of this class reads it.
        /// </summary>
        public bool IsV1000Drive = false;

        /// <summary>
        /// Starts true, and CheckCrc does not update it.
        /// </summary>
        public bool valid = true;

    }

    /// <summary>
    /// Holds one decoded settings and event record, with no behavior of its own. By the trailing
    /// width comments, the S1 group totals 19 bytes, the S3 group 10 bytes and the common group 18
    /// bytes.
    /// </summary>
    public class SLogEntry
    {
        //Formats for S1
        public uint ulTime { get; set; }                // 4
        public ushort usP1_ConvType { get; set; }       // 2
        public ushort usP2_SoftVer { get; set; }        // 2
        public ushort usI601_GaugeHeadType1 { get; set; } // 2
        public ushort usI601_GaugeHeadType2 { get; set; } // 2
        public byte ucI6_ControlHir { get; set; }       // 1
        public byte ucP23_PumpType { get; set; }        // 1
        public ushort usI247_FreqPfVOn { get; set; }    // 2
        public ushort usI248_FreqPfVOff { get; set; }   // 2
        public byte ucP249_GeneratorMode { get; set; }  // 1

        //Format S3
        public byte Parameter312Short { get; set; }     // 1
        public byte Parameter3x5Short { get; set; }     // 1
        public uint Parameter312Long { get; set; }      // 4
        public uint Parameter3x5Long { get; set; }      // 4

        //Format common
        public byte ucPumpstate { get; set; }           // 1
        public byte ucEvent { get; set; }               // 1
        public ushort usParameter1 { get; set; }        // 2
        public ushort usParameter2 { get; set; }        // 2
        public uint ulParameter1 { get; set; }          // 4
        public uint ulParameter2 { get; set; }          // 4
        public uint ulP184_COpHours { get; set; }       // 4
        /// <summary>
        /// Plain field that starts true; no member here changes it.
        /// </summary>
        public bool valid = true;

    }


    /// <summary>
    /// Base event-log entry, 28 bytes by the trailing width comments. Desc turns the event code in
    /// ucEvent and its parameters into text, and UTCtimeStamp formats ulTime.
    /// </summary>
    public class ELOG
    {

        public uint ulIndexNo { get; set; }             // 4
        public uint ulTime { get; set; }                // 4
        public byte ucEvent { get; set; }               // 1
        public byte ucData0 { get; set; }               // 1
        /// <summary>
        /// For error events, this holds the code that getError looks up in the tables.
        /// </summary>
        public ushort usParameterNo { get; set; }       // 2
        /// <summary>
        /// Its meaning depends on the event. Error events print it as the frequency, and clock-set
        /// events treat it as the old time.
        /// </summary>
        public uint ulParameter1 { get; set; }          // 4
        public uint ulParameter2 { get; set; }          // 4
        public uint ulP184_COpHours { get; set; }       // 4
        public ushort usReserve { get; set; }           // 2
        public byte ucPumpState { get; set; }           // 1
        public byte ucBCS { get; set; }                 // 1

        /// <summary>
        /// These are the event codes the base Desc understands. ELOGS1 declares its own constants
        /// for other codes.
        /// </summary>
        private const int LOG_EVT_PERROR = 0x02;
        private const int LOG_EVT_CLKSET = 0x08;

        /// <summary>
        /// Selects the V1000 table in getError. It must be set before Desc is read to get the
        /// matching descriptions.
        /// </summary>
        public bool v1000 = false;
        /// <summary>
        /// Error events combine the code, runtime and frequency with the table text. Clock-set
        /// events show the old and new time. Any other code gives an empty string. Each subclass
        /// declares its own Desc, which hides this one. The property that runs therefore depends on
        /// the compile-time type of the reference, not on the object.
        /// </summary>
        public string Desc
        {
            get
            {
                string descr = "";
                switch (ucEvent)
                {
                    case LOG_EVT_PERROR:
                        // With usParameterNo 3, ulParameter2 120 and ulParameter1 1000, the text
                        // is "Pump Error Nr. 3 Runtime: 120 @ 1000Hz Err Description:
                        // Bearing,temperature error". The comma from the table entry is kept.
                        descr = "Pump Error Nr. " + usParameterNo + " Runtime: " + ulParameter2 + " @ " + ulParameter1 + "Hz Err Description: "+getError(usParameterNo);
                        break;
                    case LOG_EVT_CLKSET:
                        // Both parameters go through the same OxyData conversion and format as
                        // UTCtimeStamp, so old and new time read alike.
                        descr = "Time was changed from " + OxyData.UnixTimeStampToDateTime(ulParameter1).ToString("dd.MM.yyyy HH:mm:ss") + " to " +
                            OxyData.UnixTimeStampToDateTime(ulParameter2).ToString("dd.MM.yyyy HH:mm:ss");
                        break;
                    default:
                        break;

                }
                return descr;
            }
        }
        /// <summary>
        /// Appended, with no separator, only to descriptions found in the V1000 table. The default
        /// empty value leaves them unchanged.
        /// </summary>
        public string pumpid = "";
        /// <summary>
        /// Each entry has the form "code,text". getError matches on the code prefix and returns
        /// everything after the first comma, so later commas stay in the text. Several different
        /// codes share identical text.
        /// </summary>
        string[] errs = {  "1,Overspeed,warning",
                            "2,Pass through time,error",
                            "3,Bearing,temperature error",
                            "4,Short circuit,error",
                            "5,Converter,temperature error",
                            "6,Run-up time,error",
                            "7,Motor,temperature error",
                            "8,Pump,error",
                            "61,Bearing temperature, warning top",
                            "81,Watchdog for monit.,USS com. has, responded",
                            "82,Fan voltage,has failed",
                            "83,Motor temperature,low warning",
                            "84,Motor overtemperature,warning",
                            "85,Frequency converter,collective error",
                            "86,Frequency converter,collective error",
                            "87,Frequency converter,collective error",
                            "88,Frequency converter,collective error",
                            "89,Frequency converter,collective error",
                            "90,Frequency converter,collective error",
                            "91,Frequency converter,collective error",
                            "92,Frequency converter,collective error",
                            "93,Frequency converter,collective error",
                            "94,Frequency converter,collective error",
                            "95,Frequency converter,collective error",
                            "96,Frequency converter,collective error",
                            "97,Internal volume,temperature error",
                            "101,Overload warning",
                            "103,Supply voltage,warning",
                            "106,Overload error",
                            "111,Motor undertemperature,error",
                            "116,Permanent overload,error",
                            "117,Motor current,error",
                            "126,Bearing temperature,sensor error top",
                            "128,Motor temperature,sensor error",
                            "143,Overspeed error",
                            "221,Checksum Error,during init.",
                            "225,Bearing break-in,function active",
                            "226,Frequency converter,collective error",
                            "227,Frequency converter,collective error",
                            "228,Frequency converter,collective error",
                            "229,Frequency converter,collective error",
                            "230,Frequency converter,collective error",
                            "231,Frequency converter,collective error",
                            "232,Frequency converter,collective error",
                            "233,Frequency converter,collective error",
                            "234,Frequency converter,collective error",
                            "235,Frequency converter,collective error",
                            "236,Frequency converter,collective error",
                            "237,CAN Communication,in error",
                            "238,Frequency converter,collective error",
                            "240,EEPROM Error(CRC)",
                            "241,Supply to high, only 24V",
                            "242,Supply to low, only 48V",
                            "252,Hardware plausibility,failure",
                            "600,Second gauge stage,not started",
                            "601,Gauge lost",
                            "602,No Power Supply,at Gauge",
                            "603,No Power Supply,From Exbox/, Short Circuit",
                            "608,Filament Break",
                            "609,Pirani Error",
                            "610,ExtensionBox,Temperature Warning",
                            "611,ExtensionBox,Temperature Failure",
                            "612,Intermediate circuit,voltage warning" };

        /// <summary>
        /// V1000 codes in the same "code,text" form. Every code fits in a ushort, the type getError
        /// compares against. The lookup is a linear scan, and the first matching entry wins.
        /// </summary>
        string[] v1000Errs = {  "4097,Undervoltage (Uv),alarm" ,
                            "4098,Overvoltage (ov),alarm " ,
                            "4099,Heatsink Overheat (oH),alarm" ,
                            "4100,Drive Overheat (oH2),alarm" ,
                            "4101,Overtorque 1 (oL3),alarm" ,
                            "4102,Overtorque 2 (oL4),alarm" ,
                            "4103,Run Commands Input Error (EF),alarm" ,
                            "4104,Drive Baseblock (bb),alarm" ,
                            "4105,External Fault 3, Input Terminal S3 (EF3),alarm " ,
                            "4106,External Fault 4, Input Terminal S4 (EF4),alarm " ,
                            "4107,External Fault 5, Input Terminal S5 (EF5),alarm " ,
                            "4108,External Fault 6, Input Terminal S6 (EF6),alarm "  ,
                            "4111,Cooling Fan Error (FAN),alarm" ,
                            "4112,Overspeed (oS),alarm" ,
                            "4113,Excessive Speed Deviation (dEv),alarm " ,
                            "4114,PG Disconnected (PGo),alarm " ,
                            "4115,Digital Operator Connection Fault (oPr),alarm" ,
                            "4116,MEMOBUS/Modbus Communication Error (CE),alarm" ,
                            "4117,Option Communication Error (bUS),alarm" ,
                            "4118,Serial Communication Transmission Error (CALL),alarm" ,
                            "4119,Motor Overload (oL1),alarm" ,
                            "4120,Drive Overload (oL2),alarm" ,
                            "4122,Option Card External Fault (EF0),alarm" ,
                            "4123,Motor Switch Command Input During Run (rUn),alarm" ,
                            "4125,Serial Communication Transmission Error (CALL),alarm" ,
                            "4126,Undertorque Detection 1 (UL3),alarm" ,
                            "4127,Undertorque Detection 2 (UL4),alarm" ,
                            "4128,MEMOBUS/Modbus Test Mode Fault (SE),alarm" ,
                            "4130,Motor Overheat (oH3),alarm" ,
                            "4135,PID Feedback Loss (FbL),alarm" ,
                            "4136,PID Feedback Loss (FbH),alarm" ,
                            "4138,Drive Disabled (dnE),alarm" ,
                            "4139,PG Disconnected (PGo),alarm" ,
                            "4140,SFS Stop (SFSSp),alarm" ,
                            "4141,PT100 Alarm1 (100A1),alarm" ,
                            "4142,PTC and PT100 Alarm1 (PTCA1),alarm" ,
                            "4143,PT100 Alarm2 (100A2),alarm" ,
                            "4144,PTC and PT100 Alarm2 (PTCA2),alarm" ,
                            "4145,SI-T3/V Watchdog Error (E5),alarm" ,
                            "4147,SI-T3/V Comm. Cycle Setting Error (CyC),alarm" ,
                            "4148,High Current Alarm (HCA),alarm" ,
                            "4149,Cooling Fan Maintenance Time (LT-1),alarm" ,
                            "4150,Soft Charge Bypass Relay Maintenance Time (LT-2),alarm" ,
                            "4152,SI-S/V EEPROM Error (EEP),alarm" ,
                            "4153,External Fault (Input Terminal S1) (EF1),alarm" ,
                            "4154,External Fault (Input Terminal S2) (EF2),alarm" ,
                            "4155,Safe Disable Input (HbbF),alarm" ,
                            "4156,Safe Disable Input (Hbb),alarm" ,
                            "4157,Mechanical Weakening Detection 1 (oL5),alarm" ,
                            "4158,Mechanical Weakening Detection 2 (UL5),alarm" ,
                            "4161,Wait (WAIT),alarm" ,
                            "4165,Pre CE Alarm (PreCE),alarm" ,
                            "4166,External Alarm during delay of MFDI set in S2 (EAL02),alarm" ,
                            "4167,External Alarm during delay of MFDI set in S3 (EAL03),alarm" ,
                            "4168,C-Lim Alarm (C-Lim),alarm" ,
                            "4169,DriveWorksEZ Alarm (dWAL),alarm" ,
                            "8193,Undervoltage (Uv1),fault " ,
                            "8194,Control Power Supply Undervoltage (Uv2),fault " ,
                            "8196,Soft Charge Circuit Fault (Uv3),fault " ,
                            "8197,IGBT Short Circuit or Ground Fault (SC),fault" ,
                            "8198,Ground Fault (GF),fault " ,
                            "8199,Overcurrent (oC),fault " ,
                            "8200,Overvoltage (ov),fault" ,
                            "8201,Heatsink Overheat (oH),fault" ,
                            "8202,Heatsink Overheat (oH1),fault " ,
                            "8203,Motor Overload (oL1),fault " ,
                            "8204,Drive Overload (oL2),fault " ,
                            "8205,Overtorque Detection 1 (oL3),fault " ,
                            "8206,Overtorque Detection 2 (oL4),fault " ,
                            "8207,Dynamic Braking Transistor (rr),fault " ,
                            "8208,Braking Resistor Overheat (rH),fault" ,
                            "8209,External Fault at Input Terminal S3 (EF3),fault " ,
                            "8210,External Fault at Input Terminal S4 (EF4),fault" ,
                            "8211,External Fault at Input Terminal S5 (EF5),fault " ,
                            "8212,External Fault at Input Terminal S6 (EF6),fault" ,
                            "8216,Overspeed (oS),fault " ,
                            "8217,Excessive Speed Deviation (dEv),fault" ,
                            "8218,PG Disconnect (PGo),fault" ,
                            "8219,Input Phase Loss (PF),fault " ,
                            "8220,Output Phase Loss (LF),fault " ,
                            "8221,Motor Overheat (PTC input) (oH3),fault " ,
                            "8222,Digital Operator Connection (oPr),fault " ,
                            "8223,EEPROM Write Error (Err),fault " ,
                            "8224,Motor Overheat (PTC input) (oH4),fault " ,
                            "8225,MEMOBUS/Modbus Communication Error (CE),fault" ,
                            "8226,Option Communication Error (bUS),fault" ,
                            "8229,Control fault (CF),fault" ,
                            "8231,PROFIBUS-DP Option External Fault (EF0),fault" ,
                            "8232,PID Feedback Loss (FbL),fault" ,
                            "8233,Undertorque Detection 1 (UL3),fault" ,
                            "8234,Undertorque Detection 2 (UL4),fault" ,
                            "8235,High Slip Braking Overload (oL7),fault" ,
                            "8240,Hardware Fault (including oFx),fault" ,
                            "8246,Output Current Imbalance (LF2),fault" ,
                            "8247,Pullout Detection (Sto),fault" ,
                            "8248,PG Disconnected (PGo),fault" ,
                            "8251,Too Many Speed Search Restarts (SEr),fault" ,
                            "8252,Low Speed Detected (LwSpd),fault" ,
                            "8253,Wrong Terminal Board (WrgTB),fault" ,
                            "8254,PT100 Open (Open),fault" ,
                            "8255,PT100 Short Circuit (Short),fault" ,
                            "8256,PT100 Fault (100Ft),fault" ,
                            "8257,PID Feedback Loss (FbH),fault" ,
                            "8258,External Fault 1, Input Terminal S1 (EF1),fault" ,
                            "8259,External Fault 2, Input Terminal S2 (EF2),fault" ,
                            "8260,Mechanical Weakening Detection 1 (oL5),fault" ,
                            "8261,Mechanical Weakening Detection 2 (UL5),fault" ,
                            "8262,Current Offset Fault (CoF),fault" ,
                            "8265,DriveWorksEZ Fault (dWFL),fault" ,
                            "8266,Compensation Fault (CMPFT),fault" ,
                            "8267,C-Lim Fault (C-Lim),fault" ,
                            "8323,A/D Conversion Error (CPF02),fault" ,
                            "8324,PWM Data Fault (CPF03),fault" ,
                            "8327,Drive Specification Mismatch During Terminal Board or Control Board Replacement (CPF06),fault" ,
                            "8328,Terminal Board Communication Fault (CPF07),fault" ,
                            "8329,EEPROM Serial Communication Fault (CPF08),fault" ,
                            "8332,RAM Fault (CPF11),fault" ,
                            "8333,Flash Memory Circuit Exception (CPF12),fault" ,
                            "8334,Watchdog Circuit Exception (CPF13),fault" ,
                            "8335,Control Circuit Fault (CPF14),fault" ,
                            "8337,Clock Fault (CPF16),fault" ,
                            "8338,Timing Fault (CPF17),fault" ,
                            "8339,Control Circuit Fault (CPF18),fault" ,
                            "8340,Control Circuit Fault (CPF19),fault" ,
                            "8341,Hardware Fault at Power Up (CPF20),fault" ,
                            "8342,Hardware Fault at Communication Start Up (CPF21),fault" ,
                            "8343,A/D Conversion Fault (CPF22),fault" ,
                            "8344,PWM Feedback Fault (CPF23),fault" ,
                            "8345,Drive Capacity Signal Fault (CPF24),fault" ,
                            "8449,Option Compatibility Error (oFA00),fault" ,
                            "8450,Option Not Properly Connected (oFA01),fault" ,
                            "8452,Option Self-diagnostics Error (oFA03),fault" ,
                            "8453,Option Flash Write Mode Error (oFA04),fault" ,
                            "53249,Pressure Switch,alarm" ,
                            "57345,Pressure Switch,fault" ,
                            "6015,Low frequency,alarm " ,
                            "6136,MEMOBUS/Modbus Function Code Error (01h),alarm" ,
                            "6137,MEMOBUS/Modbus Register Number Error (02h),alarm" ,
                            "6138,MEMOBUS/Modbus Bit Count Error (03h),alarm" ,
                            "6139,MEMOBUS/Modbus Data Setting Error (21h),alarm" ,
                            "6140,MEMOBUS/Modbus Write Mode Error (22h),alarm" ,
                            "6141,MEMOBUS/Modbus DC Bus Undervoltage Write Error (23h),alarm" ,
                            "6142,MEMOBUS/Modbus Write Error During Parameter Process,alarm" ,
                            "6143,MEMOBUS/Modbus Communication Timeout Error,alarm" ,
                            "10232,MEMOBUS/Modbus Function Code Error (01h),fault" ,
                            "10233,MEMOBUS/Modbus Register Number Error (02h),fault" ,
                            "10234,MEMOBUS/Modbus Bit Count Error (03h),fault" ,
                            "10235,MEMOBUS/Modbus Data Setting Error (21h),fault" ,
                            "10236,MEMOBUS/Modbus Write Mode Error (22h),fault" ,
                            "10237,MEMOBUS/Modbus DC Bus Undervoltage Write Error,fault" ,
                            "10238,MEMOBUS/Modbus Write Error During Parameter Process (23h),fault" ,
                            "10239,MEMOBUS/Modbus Communication Timeout Error,fault"
                            };

        /// <summary>
        /// Returns the text after the first comma of the entry that starts with the code's digits
        /// followed by their comma. For 3 that is "Bearing,temperature error", and 22 matches no
        /// entry even though 221 begins with its digits. v1000 picks the V1000 table and is false
        /// unless set.
        /// </summary>
        private string getError(ushort p)
        {
            if (v1000)
            {
                // Only this branch appends pumpid to the text it finds.
                foreach (var err in v1000Errs)
                { if (err.StartsWith(p.ToString() + ",")) return err.Substring(err.IndexOf(',') + 1)+ pumpid; }

            }
            else
            { 
            // Codes missing from this table, such as 9, fall through to the fallback text below.
            foreach (var err in errs)
            { if (err.StartsWith(p.ToString() + ",")) return err.Substring(err.IndexOf(',') + 1); }
            }
            // Returned when the table has no entry for the code.
            return "No Description available! Contact Fabrikam support.";
        }

        /// <summary>
        /// Same OxyData conversion and format as LogEntry.UTCtimeStamp, applied to ulTime.
        /// </summary>
        public string UTCtimeStamp
        {
            get
            {
                return OxyData.UnixTimeStampToDateTime(ulTime).ToString("dd.MM.yyyy HH:mm:ss");
            }
        }
    }

    /// <summary>
    /// Event entry that carries power-on settings and parameter-change text. Its Desc hides
    /// ELOG.Desc.
    /// </summary>
    public class ELOGS1 : ELOG
    {
        /// <summary>
        /// Event codes for this subclass. Only power-on, parameter change and factory reset produce
        /// text in its Desc.
        /// </summary>
        private const int LOG_EVT_PWRON = 0x00;
        private const int LOG_EVT_CONNECT = 0x01;
        private const int LOG_EVT_PARCHG = 0x03;
        private const int LOG_EVT_CYCLE = 0x04;
        private const int LOG_EVT_SERIAL1 = 0x05;
        private const int LOG_EVT_SERIAL2 = 0x06;
        private const int LOG_EVT_SERIAL3 = 0x07;
        private const int LOG_EVT_SERIAL4 = 0x0a;
        private const int LOG_EVT_RESTOREFD = 0x09;

        public byte ucReserve { get; set; }             // 1
        public ushort usP1_ConvType { get; set; }       // 2
        public ushort usP2_SoftVer { get; set; }        // 2
        /// <summary>
        /// A fixed two-element array allocated per instance. Unlike the neighbouring members it is
        /// a field, and its two elements are written individually.
        /// </summary>
        public ushort[] usI601_GaugeHeadType = new ushort[2] ;
        public ushort usP23_PumpType { get; set; }      // 2
        public byte ucP249_GeneratorMode  { get; set; } // 1
        public byte ucI6_ControlHir { get; set; }       // 1
        public ushort usI247_FreqPfVOn { get; set; }    // 2
        public ushort usI248_FreqPfVOff { get; set; }   // 2
        /// <summary>
        /// Power-on builds converter type, pump type and software version. Parameter change returns
        /// changedPars as is, and factory reset returns fixed text. Every other code returns an
        /// empty string through an ELOGS1 reference, including the error and clock codes the base
        /// handles.
        /// </summary>
        public string Desc
        {
            get
            {
                string descr = "";
                switch (ucEvent)
                {
                    case LOG_EVT_PWRON:
                        // Converter and pump type texts come from OxyData lookups on the raw
                        // codes. A line break separates them from the version label.
                        descr = "Pump Power On. ConvType: " + OxyData.getConvText(usP1_ConvType) + "  PumpType:" + OxyData.getPumpText(usP23_PumpType) + Environment.NewLine+
                            "Software Version: ";
                        // Splits the decimal digits of the version, so 10203 gives "1.02.03". A
                        // ushort has at most five digits, so values below 10000 append nothing
                        // after the label.
                        char[] cx = usP2_SoftVer.ToString().ToCharArray();
                        if(cx.Length>=5)
                            descr += cx[0] + "." + cx[1] + cx[2] + "." + cx[3] + cx[4];
                        break;
                    case LOG_EVT_PARCHG:
                        // changedPars is returned directly, so the result is empty unless other
                        // code has filled it.
                        return changedPars;
                    case LOG_EVT_RESTOREFD:
                        return "Factory reset was performed.";
                    default:
                        break;

                }
                return descr;
            }
        }
        /// <summary>
        /// Starts empty; no member of this class fills it.
        /// </summary>
        public string changedPars = "";

    }

    /// <summary>
    /// Event entry holding a converter serial number as raw bytes. Its Desc hides ELOG.Desc.
    /// </summary>
    public class ELOGS2 : ELOG
    {

        /// <summary>
        /// An 11-byte buffer. The text ends at the first zero byte, or after all 11 bytes if none
        /// is zero.
        /// </summary>
        public byte[] SerialNumber = new byte[11];      // 11
        public byte[] ucReserve = new byte[10];         // 10
        public string Desc
        {
            get
            {
                string descr = "Converter Serial Number: ";
                // A zero first byte means there is no serial number, and "N/A" is returned.
                if (SerialNumber[0] == 0)
                {
                    descr += "N/A";
                    return descr;
                }
                // Each byte becomes one char with the same code (0 to 255). For example, the bytes
                // 'A', 'B', '1', 0 give "Converter Serial Number: AB1".
                for (int x = 0; x < 11; x++)
                {
                    if (SerialNumber[x] == 0) break;
                    else
                        descr += ((char)SerialNumber[x]).ToString();
                }
                return descr;
            }
        }

    }

    /// <summary>
    /// Event entry holding a converter part number as raw bytes, decoded the same way as ELOGS2.
    /// Its Desc hides ELOG.Desc.
    /// </summary>
    public class ELOGS3 : ELOG
    {

        /// <summary>
        /// An 18-byte buffer. The text stops at the first zero byte, or after all 18 bytes if none
        /// is zero.
        /// </summary>
        public byte[] PartNumber = new byte[18];
        public byte[] ucReserve = new byte[3];
        /// <summary>
        /// Same rule as ELOGS2.Desc, applied to PartNumber.
        /// </summary>
        public string Desc
        {
            get
            {
                string descr = "Converter part number: ";
                // A zero first byte means there is no part number, and "N/A" is returned.
                if (PartNumber[0] == 0)
                {
                    descr += "N/A";
                    return descr;
                }
                // Each byte maps to the char with the same code until a zero byte ends the text.
                for (int x = 0; x < 18; x++)
                {
                    if (PartNumber[x] == 0) break;
                    else
                        descr += ((char)PartNumber[x]).ToString();
                }
                return descr;
            }
        }

    }

}
