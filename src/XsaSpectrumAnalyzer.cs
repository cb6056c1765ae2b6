/*
 * Drives a swept spectrum analyzer over a text command channel inherited from InstrumentBase. Each
 * setter formats a SCPI command with invariant culture and writes it, while each getter either
 * queries the instrument or returns a value cached in a field. Several fields use NaN, -1, UNKNOWN
 * or null to mean "not yet read", so the first get queries the instrument, later gets reuse the
 * value, and setters refresh it. ModelType, read from *IDN?, picks command variants for PSA versus
 * other models, and option checks query *opt? on every call. The IMeasurePower members combine
 * these pieces into a preset, a range setup and a sweep-then-read-marker power measurement.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;

using Agilent.Etms.Drivers;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Apa.MfgTools.MfgUtils;
using System.ComponentModel;

namespace Agilent.Etms.MeasurementDrivers
{
    /// <summary>
    /// Besides the interfaces, the class relies on InstrumentBase for WriteDevice, ReadDevice,
    /// QueryDevice, OperationComplete, ModelNumber, Options, DirectIO and TimeOut_ms. Every
    /// instrument access goes through those members, so all calls share one command channel and one
    /// timeout setting.
    /// </summary>
    public class XsaSpectrumAnalyzer : InstrumentBase, ISpectrumAnalyzer, IInstrument, IMeasurePower
    {
        #region Private attributes
        /// <summary>
        /// These fields hold the last value written through their setters, and their getters return
        /// them without asking the instrument. Until a setter runs they keep their defaults: false,
        /// 0 or null. A null mMarkerType makes MarkerRead and MarkerReadXAxis take their default
        /// branch.
        /// </summary>
        private bool mContinuousSweepState;                                // continuous sweep state
        private bool mInternalPreampOn;                                    // internal preamp ON?
        private int mNumAverage;                                           // number of averages
        private int mAttenuation_dB;                                       // attenuation in dB
        private bool mInternalReferenceState;                              // internal reference state ON / OFF
        private bool mInternalReferenceOutState;                           // internal reference out state ON / OFF
        private string mMarkerType;                                        // marker type
        private List<string> mValidRFPaths;                                // valid RF paths
        private string mTraceDetector;                                     // trace detector
        private bool mFrequencyReferenceInType = false;
        #endregion Private attributes

        /// <summary>
        /// constructor of SpectrumAnalyzer driver
        /// </summary>
        /// <param name="directIO">driver / dll for instrument communication</param>
        public XsaSpectrumAnalyzer(Agilent.Etms.Drivers.Interfaces.IDirectIO directIO)
            : base(directIO) { }

        #region Interface functions (list by region)

        #region Property

        #region Input and Output

        /// <summary>
        /// The first get sends FREQ:CENT? and converts the hertz reply to MHz, so 1e9 becomes 1000.
        /// The result is cached in mFrequency_MHz, and later gets return the cache while it is not
        /// NaN. The setter writes the value with a MHz suffix and updates the cache. Preset and
        /// InstrumentPreset leave the cache alone, so after a preset the getter still returns the
        /// last value set through this driver.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public double Frequency_MHz
        {
            get
            {
                if (Double.IsNaN(mFrequency_MHz))
                {
                    double lFrequency_Hz;
                    QueryDevice("FREQ:CENT?", out lFrequency_Hz);
                    mFrequency_MHz = lFrequency_Hz / 1e6;
                }
                return mFrequency_MHz;
            }
            set
            {
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "FREQ:CENT {0} MHz", value));
                mFrequency_MHz = value;
            }
        }

        /// <summary>
        /// Uses the same NaN-guarded cache as Frequency_MHz, with FREQ:SPAN?. A cached value of 0
        /// means zero span, and MarkerFunction and MarkerSetBand test for that to choose time-based
        /// band limits.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public double FrequencySpan_MHz
        {
            get
            {
                if (Double.IsNaN(mSpan_MHz))
                {
                    double lSpan_Hz;
                    QueryDevice("FREQ:SPAN?", out lSpan_Hz);
                    mSpan_MHz = lSpan_Hz / 1e6;
                }
                return mSpan_MHz;
            }
            set
            {
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "FREQ:SPAN {0} MHz", value));
                mSpan_MHz = value;
            }
        }

        /// <summary>
        /// The getter never queries the instrument. It returns the last value written through this
        /// setter, or NaN before any write.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double ReferenceLevel_dBm
        {
            get
            {
                return mReferenceLevel_dBm;
            }
            set
            {
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "DISP:WIND:TRACE:Y:RLEV {0} dBm", value));
                mReferenceLevel_dBm = value;
            }
        }

        /// <summary>
        /// Kept in its own field, separate from the dBm version. Each getter returns only what its
        /// own setter last wrote, so setting one leaves the other at its previous value or NaN.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public double ReferenceLevel_mV
        {
            get
            {
                return mReferenceLevel_mV;
            }
            set
            {
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "DISP:WIND:TRACE:Y:RLEV {0} mV", value));
                mReferenceLevel_mV = value;
            }
        }

        /// <summary>
        /// The getter always queries BAND:RES?, stores the raw reply in the field and returns that
        /// reply divided by 1e6. Any value at or below 0 switches resolution bandwidth to auto. Any
        /// positive value is sent in MHz, so 0.001 requests 1 kHz.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public double ResolutionBandwidth_MHz
        {
            get
            {
                QueryDevice("BAND:RES?", out mResolutionBandwidth_MHz);
                return mResolutionBandwidth_MHz / 1e6;
            }
            set
            {
                mResolutionBandwidth_MHz = value;
                if (value <= 0) WriteDevice("BAND:RES:AUTO ON");
                else WriteDevice(string.Format(CultureInfo.InvariantCulture, "BAND:RES {0} MHZ", value));
            }
        }

        /// <summary>
        /// Works like ResolutionBandwidth_MHz, with BAND:VID?. A value at or below 0 selects auto
        /// video bandwidth.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public double VideoBandwidth_MHz
        {
            get
            {
                QueryDevice("BAND:VID?", out mVideoBandwidth_MHz);
                return mVideoBandwidth_MHz / 1e6;
            }
            set
            {
                mVideoBandwidth_MHz = value;
                if (value <= 0) WriteDevice("BAND:VID:AUTO ON");
                else WriteDevice(string.Format(CultureInfo.InvariantCulture, "BAND:VID {0} MHZ", value));
            }
        }

        /// <summary>
        /// The getter queries the instrument every time and parses the trimmed reply with invariant
        /// culture. Any value below 1 µs, including 0 and negatives, turns on auto sweep time
        /// instead of sending a time.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double SweepTime_s
        {
            get
            {
                return Convert.ToDouble(QueryDevice("SWEEP:TIME?").Trim(), CultureInfo.InvariantCulture);
            }
            set
            {
                if (value < 1e-6) WriteDevice("SWEEP:TIME:AUTO ON");
                else WriteDevice(string.Format(CultureInfo.InvariantCulture, "SWEEP:TIME {0} S", value));
            }
        }

        /// <summary>
        /// Only the setter talks to the instrument. The getter reports the last value written here,
        /// which starts as false.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool SweepContinuousState
        {
            get
            {
                return mContinuousSweepState;
            }
            set
            {
                if (value) WriteDevice("INIT:CONT ON");
                else WriteDevice("INIT:CONT OFF");
                mContinuousSweepState = value;
            }
        }

        /// <summary>
        /// Turning the preamp on also sends POWER:GAIN:BAND FULL when the model number contains
        /// N90. Turning it off sends only the state command.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool PreampOnState
        {
            get
            {
                return mInternalPreampOn;
            }
            set
            {
                mInternalPreampOn = value;
                if (value)
                {
                    WriteDevice("POWER:GAIN:STATE ON");
                    if (ModelNumber.Contains("N90"))
                        WriteDevice("POWER:GAIN:BAND FULL");
                }
                else
                    WriteDevice("POWER:GAIN:STATE OFF");
            }
        }

        /// <summary>
        /// Uses -1 as the "not read" marker. Any negative cached value triggers a SWEEP:POINTS?
        /// query, and the setter overwrites the cache directly.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int SweepNumPoints
        {
            get
            {
                if (mSweepNumPoints < 0) QueryDevice("SWEEP:POINTS?", out mSweepNumPoints);
                return mSweepNumPoints;
            }
            set
            {
                mSweepNumPoints = value;
                WriteDevice(String.Format("SWEEP:POINTS {0}", value));
            }
        }
        /// <summary>
        /// The setter enables the peak threshold before sending the level, so the level is active
        /// once written. The getter reads the current threshold back from the instrument.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public double PeakSearchThreshold
        {
            get
            {
                return Convert.ToDouble(QueryDevice("CALC:MARK:PEAK:THRE?").Trim(), CultureInfo.InvariantCulture);
            }
            set
            {
                WriteDevice("CALC:MARK:PEAK:THR:STATE 1");
                WriteDevice("CALC:MARK:PEAK:THR " + value.ToString(CultureInfo.InvariantCulture));
            }
        }

        #endregion Input and Output

        #region Averaging
        /// <summary>
        /// Counts below 2, including 0 and negatives, turn averaging off without sending a count.
        /// Otherwise the count is written before averaging is switched on, so averaging starts with
        /// the requested count.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int NumAverages
        {
            get
            {
                return mNumAverage;
            }
            set
            {
                mNumAverage = value;
                if (value < 2) WriteDevice("AVERAGE:STATE OFF");
                else
                {
                    WriteDevice(String.Format("AVERAGE:COUNT {0}", value));
                    WriteDevice("AVERAGE:STATE ON");
                }
            }
        }
        #endregion Averaging

        #region Amplitude

        /// <summary>
        /// A negative value selects auto attenuation, and 0 or more sets a fixed attenuation in dB.
        /// The getter returns the stored value, which starts as 0.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public int Attenuation_dB
        {
            get
            {
                return mAttenuation_dB;
            }
            set
            {
                mAttenuation_dB = value;
                if (value < 0) WriteDevice("POWER:ATTENUATION:AUTO ON");
                else WriteDevice(String.Format("POWER:ATTENUATION {0} DB", value));
            }
        }

        #endregion Amplitude

        #region Frequency Reference

        /// <summary>
        /// The getter queries ROSC:SOUR? and treats only the exact reply INT as true. Any other
        /// reply, such as EXT, gives false and is written into the field. The setter writes INT or
        /// EXT.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool InternalReferenceState
        {
            get
            {
                string lInternalRefState = QueryDevice("ROSC:SOUR?");
                if (lInternalRefState == "INT")
                    mInternalReferenceState = true;
                else
                    mInternalReferenceState = false;
                return mInternalReferenceState;
            }
            set
            {
                mInternalReferenceState = value;
                if (value)
                    WriteDevice("ROSC:SOUR INT");
                else
                    WriteDevice("ROSC:SOUR EXT");
            }
        }

        /// <summary>
        /// When the model number contains N90, the setter records true whatever value is passed and
        /// sends nothing. Other models get ROSC:OUTP:STATE ON or OFF, matching the value.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool InternalReferenceOutState
        {
            get
            {
                return mInternalReferenceOutState;
            }
            set
            {
                if (ModelNumber.Contains("N90"))
                {
                    mInternalReferenceOutState = true;
                }
                else
                {
                    mInternalReferenceOutState = value;
                    if (value)
                        WriteDevice("ROSC:OUTP:STATE ON");
                    else
                        WriteDevice("ROSC:OUTP:STATE OFF");
                }
            }
        }

        #endregion Frequency Reference

        #region Special Spectrum analyzer commands
        /// <summary>
        /// Physical model type of the spectrum analyzer e.g MXA
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public SpecAnalyzerModelType ModelType
        {
            // Sends *IDN? only while the cached type is UNKNOWN. The PSA model numbers are checked
            // first, then N9020A for MXA, then any N9030 variant for PXA. Any other identity is
            // cached as UNSUPPORTED, so the query runs at most once per driver instance.
            get
            {
                if (mModelType == SpecAnalyzerModelType.UNKNOWN)
                {
                    string knownModel = QueryDevice("*IDN?");
                    if (knownModel.Contains("E4440A") || knownModel.Contains("E4443A") || knownModel.Contains("E4445A") || knownModel.Contains("E4446A") || knownModel.Contains("E4447A") || knownModel.Contains("E4448A"))
                        mModelType = SpecAnalyzerModelType.PSA;
                    else if (knownModel.Contains("N9020A"))
                        mModelType = SpecAnalyzerModelType.MXA;
                    else if (knownModel.Contains("N9030"))
                        mModelType = SpecAnalyzerModelType.PXA;
                    else
                    {
                        mModelType = SpecAnalyzerModelType.UNSUPPORTED;
                    }
                }
                return mModelType;
            }
        }

        /// <summary>
        /// Only "Band", "Off" and "Noise" are accepted, and anything else throws before the field
        /// changes. Choosing "Band" in zero span also places the band from 5% to 95% of the current
        /// sweep time. For example, a 0.1 s sweep gives 0.005 s to 0.095 s.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string MarkerFunction
        {
            get
            {
                return mMarkerFunction;
            }
            set
            {
                switch (value)
                {
                    case "Band":
                        mMarkerFunction = value;
                        WriteDevice("CALC:MARK:FUNC BPOW");
                        if (FrequencySpan_MHz == 0)
                            MarkerSetBand(SweepTime_s / 20, SweepTime_s * 0.95);
                        break;
                    case "Off":
                        mMarkerFunction = value;
                        WriteDevice("CALC:MARK:FUNC OFF");
                        break;
                    case "Noise":
                        mMarkerFunction = value;
                        WriteDevice("CALC:MARK:FUNC NOIS");
                        break;
                    default:
                        throw new Exception("INVALID MARKER TYPE in Marker Function");
                }
            }
        }

        /// <summary>
        /// An unknown name throws before mMarkerType is stored, so the stored type only ever holds
        /// an accepted name. MarkerRead and MarkerReadXAxis branch on that stored type.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string MarkerType
        {
            get
            {
                return mMarkerType;
            }
            set
            {
                switch (value)
                {
                    case "Normal":
                        WriteDevice("CALC:MARK:STATE ON");
                        break;
                    case "FrequencyCount":
                        WriteDevice("CALC:MARK:FCO:STATE ON");
                        break;
                    case "Off":
                        WriteDevice("CALC:MARK:STATE OFF");
                        break;
                    default:
                        throw new Exception("INVALID Marker Type in SADriver");
                }
                mMarkerType = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string RFPath
        {
            // The name is first checked against ValidRFPaths, which depends on the installed
            // options. Names outside that list throw. "Standard" reaches the default branch and is
            // sent as STD.
            set
            {
                if (ValidRFPaths.Contains(value))
                {
                    string paramVal;
                    switch (value)
                    {
                        case "PreselectorBypass":
                            paramVal = "MPB";
                            break;
                        case "LowNoise":
                            paramVal = "LNP";
                            break;
                        default:
                            paramVal = "STD";
                            break;
                    }
                    WriteDevice(String.Format("POW:MW:PATH {0}", paramVal));
                }
                else
                {
                    throw new Exception(String.Format("{0} is an INVALID RFPath", value));
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        protected List<string> ValidRFPaths
        {
            // Builds the list once and caches it. "Standard" is always present. PSA models add
            // PreselectorBypass when Options contains "123". Other models add PreselectorBypass
            // for MPB and LowNoise for LNP.
            get
            {
                if (mValidRFPaths == null)
                {
                    mValidRFPaths = new List<string>();
                    mValidRFPaths.Add("Standard");
                    if (ModelType == SpecAnalyzerModelType.PSA)
                    {
                        if (Options.Contains("123"))
                            mValidRFPaths.Add("PreselectorBypass");
                    }
                    else
                    {
                        if (Options.Contains("MPB"))
                            mValidRFPaths.Add("PreselectorBypass");
                        if (Options.Contains("LNP"))
                            mValidRFPaths.Add("LowNoise");
                    }
                }
                return mValidRFPaths;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string VerticalScaleType
        {
            // The getter queries the instrument each time and returns the raw reply. The setter
            // accepts only LIN and LOG, and it also stores the value in mVerticalScaleType.
            get
            {
                return QueryDevice("DISP:WIND:TRAC:Y:SPAC?");
            }
            set
            {
                switch (value)
                {
                    case "LIN":
                        WriteDevice("DISP:WIND:TRAC:Y:SPAC LIN");
                        break;
                    case "LOG":
                        WriteDevice("DISP:WIND:TRAC:Y:SPAC LOG");
                        break;
                    default:
                        throw new Exception("INVALID Vertical Scale Type in SADriver");
                }
                mVerticalScaleType = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool AdcDitherState
        {
            // Set-only property: writes ADC:DITH ON or OFF.
            set
            {
                if (value)
                    WriteDevice("ADC:DITH ON");
                else
                    WriteDevice("ADC:DITH OFF");
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool InputCouplingDCState
        {
            // Set-only property: true selects DC input coupling and false selects AC.
            set
            {
                if (value)
                    WriteDevice(":INP:COUP DC");
                else
                    WriteDevice(":INP:COUP AC");
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string TraceDetector
        {
            // The getter writes DET? and reads the reply as two separate calls, caching the raw
            // string. The setter passes its value through unchecked, so the caller must supply a
            // detector keyword the instrument accepts.
            get
            {
                WriteDevice("DET?");
                mTraceDetector = ReadDevice();
                return mTraceDetector;
            }
            set
            {
                WriteDevice("DET " + value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string SweepType
        {
            // Like TraceDetector, the query is a write followed by a read. The setter forwards the
            // value unchecked.
            get
            {
                WriteDevice("SWE:TYPE?");
                return ReadDevice();
            }
            set
            {
                WriteDevice("SWE:TYPE " + value);
            }
        }

        /// <summary>
        /// Min preamp freq based on installed preamp option
        /// </summary>
        public double PreampMinFreq_MHz
        {
            // Each OptionPresent call sends its own *opt? query, so this can take up to seven
            // queries. With no preamp option the minimum is 99000 MHz. That is above every
            // MaxFreq_MHz value (at most 50000), so with PreampMaxFreq_Mhz returning 0 the preamp
            // range is empty.
            get
            {
                double lPreampMin_MHz;
                if (ModelType == SpecAnalyzerModelType.PSA)
                {
                    if (OptionPresent("1DS"))
                        lPreampMin_MHz = 0.1;
                    else if (OptionPresent("110"))
                        lPreampMin_MHz = 10;
                    else
                        lPreampMin_MHz = 99000;
                }
                else
                {
                    if (OptionPresent("P03") || OptionPresent("P08") || OptionPresent("P13") || OptionPresent("P26") || OptionPresent("P43") || OptionPresent("P44") || OptionPresent("P50"))
                        lPreampMin_MHz = 0.1;
                    else
                        lPreampMin_MHz = 99000;
                }
                return lPreampMin_MHz;
            }
        }

        /// <summary>
        /// Operational status byte for complete instrument.  100 indicates that instrument is busy taking measurement
        /// </summary>
        public string OperationalStatusByte
        {
            // Sends STAT:OPER? and returns the raw reply string without parsing it.
            get
            {
                WriteDevice("STAT:OPER?");
                return ReadDevice();
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string FrequencyReferenceInType
        {
            // MXA and PXA use ROSC:SOUR:TYPE?, and all other types, including UNSUPPORTED, use
            // ROSC:SOUR?. Replies other than exactly INT or EXT are reported as SENS.
            get
            {
                string command = "";
                if ((ModelType == SpecAnalyzerModelType.MXA) || (ModelType == SpecAnalyzerModelType.PXA))
                    command = "ROSC:SOUR:TYPE?";
                else
                    command = "ROSC:SOUR?";
                string response = QueryDevice(command);
                if (response == "INT")
                    return "INT";
                else if (response == "EXT")
                    return "EXT";
                else
                    return "SENS";
            }
            // The value is validated first: only INT, EXT and SENS pass, and SENS is rejected for
            // PSA. The same model split as the getter then picks the command written.
            set
            {
                if ((value != "INT") && (value != "EXT") && (value != "SENS"))
                    throw new Exception("Invalid FrequencyReferenceInType");
                if ((value == "SENS") && (ModelType == SpecAnalyzerModelType.PSA))
                    throw new Exception("Frequency Reference Type 'SENSE' not available with PSA models");
                string command = "";
                if (ModelType == SpecAnalyzerModelType.MXA || ModelType == SpecAnalyzerModelType.PXA)
                    command = "ROSC:SOUR:TYPE";
                else
                    command = "ROSC:SOUR";
                WriteDevice(command + " " + value);
            }
        }
        /// <summary>
        /// Max preamp freq based on installed preamp option
        /// </summary>
        public double PreampMaxFreq_Mhz
        {
            // PSA with 1DS tops out at 3000 MHz. PSA with 110, or another model with any of the
            // listed P options, uses MaxFreq_MHz. Without a preamp option the result is 0.
            get
            {
                double lPreampMax_Mhz;

                if (ModelType == SpecAnalyzerModelType.PSA)
                {
                    if (OptionPresent("1DS"))
                        lPreampMax_Mhz = 3000;
                    else if (OptionPresent("110"))
                        lPreampMax_Mhz = MaxFreq_MHz;
                    else
                        lPreampMax_Mhz = 0;
                }
                else
                {
                    if (OptionPresent("P03") || OptionPresent("P08") || OptionPresent("P13") || OptionPresent("P26") || OptionPresent("P43") || OptionPresent("P44") || OptionPresent("P50"))
                        lPreampMax_Mhz = MaxFreq_MHz;
                    else
                        lPreampMax_Mhz = 0;
                }
                return lPreampMax_Mhz;
            }

        }

        private double MaxFreq_MHz
        {
            // PSA models map their exact model number to a maximum frequency. Other models check
            // the frequency-range options from highest to lowest, so the first match wins.
            // Unmatched cases return 0.
            get
            {
                double maxFreq;

                if (ModelType == SpecAnalyzerModelType.PSA)
                {
                    if (ModelNumber == "E4448A")
                        maxFreq = 50000;
                    else if (ModelNumber == "E4447A")
                        maxFreq = 42980;
                    else if (ModelNumber == "E4446A")
                        maxFreq = 44000;
                    else if (ModelNumber == "E4445A")
                        maxFreq = 13200;
                    else if (ModelNumber == "E4443A")
                        maxFreq = 6700;
                    else if (ModelNumber == "E4440A")
                        maxFreq = 26500;
                    else
                        maxFreq = 0;
                }
                else
                {
                    if (OptionPresent("550"))
                        maxFreq = 50000;
                    else if (OptionPresent("544"))
                        maxFreq = 44000;
                    else if (OptionPresent("543"))
                        maxFreq = 43000;
                    else if (OptionPresent("526"))
                        maxFreq = 26500;
                    else if (OptionPresent("513"))
                        maxFreq = 13600;
                    else if (OptionPresent("508"))
                        maxFreq = 8400;
                    else if (OptionPresent("503"))
                        maxFreq = 3600;
                    else
                        maxFreq = 0;
                }
                return maxFreq;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public bool ReferenceFrequencyLocked
        {
            // Reads the questionable frequency register and tests bit 1 (value 2), which this code
            // treats as the unlock flag. For example, a reply of 3 gives 3 & 2 = 2, so the result
            // is false; a reply of 1 gives true.
            get
            {
                WriteDevice(":STAT:QUES:FREQ?");
                uint lRegister = Convert.ToUInt32(ReadDevice());
                if ((lRegister & 2) != 0) 
                    return false;
                else
                    return true;
            }
        }
        #endregion Special Spectrum analyzer commands  
          
        #endregion Property

        #region Functions

        /// <summary>
        /// Sends *opt? on every call and does a substring match on the reply.
        /// </summary>
        private bool OptionPresent(string option)
        {
            string instrOption = QueryDevice("*opt?");
            if (instrOption.Contains(option)) return true;
            else return false;
        }

        /// <summary>
        /// Convenience overload that always waits for completion.
        /// </summary>
        public void TakeSweep()
        {
            TakeSweep(true);
        }

        /// <summary>
        /// Force spectrum analyzer to take a sweep with option to remove OPC wait
        /// </summary>
        /// <param name="waitForOPC">whether or not to wait for measurement to complete</param>
        public void TakeSweep(bool waitForOPC)
        {
            // INIT starts a single sweep. When waitForOPC is true, OperationComplete runs before
            // returning, so trace and marker reads that follow see the finished sweep.
            WriteDevice("INIT");
            if (waitForOPC) OperationComplete();
        }

        public void RestartMeasurement()
        {
            // Sends INIT:REST without waiting for completion.
            WriteDevice("INIT:REST");
        }

        public void PreselectorCenter()
        {
            // Waits for completion after the preselector centering command, so later commands run
            // after it finishes.
            WriteDevice(":POW:RF:PCEN");
            OperationComplete();
        }

        public void MarkerToCenter()
        {
            // Moves the center frequency to the current marker position on the instrument. The
            // cached mFrequency_MHz is not updated.
            WriteDevice("CALC:MARK:CENT");
        }

        public void MarkerToXPosition(double position)
        {
            // The position is sent without units, so the instrument applies its default X unit.
            WriteDevice(String.Format(CultureInfo.InvariantCulture, "CALC:MARK:X {0}", position));
        }

        public void MarkerToPeak()
        {
            // The search mode is set before the peak search so CALC:MARK:MAX finds the absolute
            // maximum. MarkerToParameterPeak uses the same pair with PAR mode.
            WriteDevice("CALC:MARK:PEAK:SEAR:MODE MAX");
            WriteDevice("CALC:MARK:MAX");
        }

        public void MarkerToParameterPeak()
        {
            // PAR mode makes the search honor the peak criteria, such as the threshold set by
            // PeakSearchThreshold.
            WriteDevice("CALC:MARK:PEAK:SEAR:MODE PAR");
            WriteDevice("CALC:MARK:MAX");
        }

        public void MarkerToNextPeakLeft()
        {
            // These single-command moves act on the marker's current position and do not wait for
            // completion.
            WriteDevice("CALC:MARK:MAX:LEFT");
        }

        public void MarkerToNextPeak()
        {
            WriteDevice("CALC:MARK:MAX:NEXT");
        }

        public void MarkerToNextPeakRight()
        {
            WriteDevice("CALC:MARK:MAX:RIGHT");
        }

        public double MarkerRead()
        {
            // With a frequency-count marker this returns the counted frequency. For any other or
            // unset type it returns the marker Y value, which IMeasurePower.MeasurePower uses as
            // the power.
            switch (mMarkerType)
            {
                case "FrequencyCount":
                    return Convert.ToDouble(QueryDevice("CALC:MARK:FCO:X?"), CultureInfo.InvariantCulture);
                default:
                    return Convert.ToDouble(QueryDevice("CALC:MARK:Y?"), CultureInfo.InvariantCulture);
            }
        }

        public double MarkerReadXAxis()
        {
            // Frequency-count markers return the counted frequency, and other types return the
            // marker X position.
            switch (mMarkerType)
            {
                case "FrequencyCount":
                    return Convert.ToDouble(QueryDevice("CALC:MARK:FCO:X?"), CultureInfo.InvariantCulture);
                default:
                    return Convert.ToDouble(QueryDevice("CALC:MARK:X?"), CultureInfo.InvariantCulture);
            }
        }

        public void MarkerSetBand(double start, double stop)
        {
            // PSA models take band limits as trace point indices. In zero span, start and stop are
            // seconds scaled by points per sweep time: a 0.1 s sweep with 8192 points maps 0.005 s
            // to 409.6 and 0.095 s to 7782.4. With a span, limits are in Hz from the left edge:
            // center 1000 MHz and span 10 MHz give a 995e6 Hz edge, so 997e6 Hz with 1001 points
            // maps to 200.2. Results are clamped to the range 0 to the point count.
            if (ModelType == SpecAnalyzerModelType.PSA)
            {
                double start_pointnumber;
                double stop_pointnumber;
                if (FrequencySpan_MHz == 0)
                {
                    start_pointnumber = Math.Max(0, start / this.SweepTime_s * this.SweepNumPoints);
                    stop_pointnumber = Math.Min(this.SweepNumPoints, stop / this.SweepTime_s * this.SweepNumPoints);
                }
                else
                {
                    double FreqStart = -this.FrequencySpan_MHz / 2 + this.Frequency_MHz;
                    double FreqStart_Hz = FreqStart * 1e6;
                    start_pointnumber = Math.Max(0, (start - FreqStart_Hz) / (this.FrequencySpan_MHz * 1e6) * this.SweepNumPoints);
                    stop_pointnumber = Math.Min(this.SweepNumPoints, (stop - FreqStart_Hz) / (this.FrequencySpan_MHz * 1e6) * this.SweepNumPoints);
                }
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:X:POS:STOP {0}", stop_pointnumber));
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:X:POS:START {0}", start_pointnumber));
            }
            else
            {
                // Non-PSA models take the limits directly, and the write order depends on the
                // current left marker. If the new stop lies below it, the left edge moves first;
                // otherwise the right edge moves first. Assuming start is at most stop, the right
                // edge then never sits left of the left edge between the two writes.
                double curr_right_marker = Convert.ToDouble(QueryDevice("CALC:MARK:FUNC:BAND:RIGH?"), CultureInfo.InvariantCulture);
                double curr_left_marker = Convert.ToDouble(QueryDevice("CALC:MARK:FUNC:BAND:LEFT?"), CultureInfo.InvariantCulture);
                if (stop < curr_left_marker)
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:FUNC:BAND:LEFT {0}", start));
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:FUNC:BAND:RIGH {0}", stop));
                }
                else
                {
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:FUNC:BAND:RIGH {0}", stop));
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "CALC:MARK:FUNC:BAND:LEFT {0}", start));
                }
            }
        }

        // Common functions
        public void Preset()
        {
            // Clears the I/O channel before selecting SA mode and presetting, so the preset starts
            // on an empty channel. The reference output is turned back on afterwards because the
            // preset may change it. Auto alignment is then turned off, and the method waits for
            // completion.
            this.DirectIO.Clear();
            WriteDevice("INST:SEL SA");
            WriteDevice(":SYSTem:PRESet");
            InternalReferenceOutState = true;
            WriteDevice("CAL:AUTO OFF");
            OperationComplete();
        }

        public void InstrumentPreset()
        {
            // Performs a factory preset. The fixed 5 s sleep gives the preset time to run before
            // OperationComplete is called. The reference output setting is applied only after the
            // wait.
            this.DirectIO.Clear();
            WriteDevice("INST:SEL SA");
            WriteDevice("SYST:PRES:TYPE FACTORY");
            MiscUtils.sleep(5000);
            OperationComplete();
            InternalReferenceOutState = true;
        }

        /* Align(): This function has the ability to run various instrument alignments manually, or to turn automatic alignment on or off. */
        public bool Align(string type)
        {
            // The default 30 s wait and the read that follows cover the query forms (RF, IF, ADC,
            // IF_FLATNESS, SYS_GAIN and any unrecognized type, which sends CAL:ALL?). The read
            // consumes the alignment's reply so it does not become the answer to a later query.
            // ALL sets delayTime to 0 because RunAllAlignments handles its own wait.
            int delayTime = 30000;
            switch (type)
            {
                case "ALL":         // Align all (deprecated)
                    if (!RunAllAlignments()) return false;
                    delayTime = 0;  // The method waits itself, so an additional delay isn't needed
                    break;
                case "RF":          // Align RF
                    WriteDevice("CAL:RF?");
                    break;
                case "IF":          // Align IF
                    WriteDevice("CAL:IF?");
                    break;
                case "ADC":         // Align ADC
                    WriteDevice("CAL:ADC?");
                    break;
                case "IF_FLATNESS":      // Align IF (deprecated)
                    WriteDevice("CAL:FLAT:IF?");
                    break;
                case "SYS_GAIN":      // Align SYS_GAIN (deprecated)
                    WriteDevice("CAL:GAIN:CSYS?");
                    break;
                case "OFF":             // Turn off alignments
                    WriteDevice("CAL:AUTO OFF");
                    delayTime = 0;      // Doesn't take any time at all
                    break;
                case "ON":             // Turn on alignments
                    WriteDevice("CAL:AUTO ON");
                    delayTime = 0;      // Doesn't take any time at all
                    break;
                default:
                    WriteDevice("CAL:ALL?");
                    break;
            }

            // ALL skips this block entirely. ON and OFF sleep for 0 ms and skip the read because
            // their commands return no reply. The method returns false only when RunAllAlignments
            // reports a failure.
            if (type != "ALL")
            {
                Thread.Sleep(delayTime);
                if (type != "OFF" && type != "ON")
                {
                    ReadDevice();
                }
            }
            return true;
        }

        public void MarkerOffset() // Not Implemented
        {
            throw new NotImplementedException();
        }

        public void ReadTrace(Array TraceData) // Not Implemented
        {
            throw new NotImplementedException();
        }

        public double[] ReadTrace()
        {
            // Wait until the sweep is complete before grabbing the trace.
            int origTimeout = this.TimeOut_ms;
            OperationComplete();
            // Prepare the trace points array - query for points first
            int points = 0;
            // Sizes the array from a fresh SWEEP:POINTS? query rather than the cached
            // SweepNumPoints, so a point count changed outside this driver is still honored.
            QueryDevice("SWEEP:POINTS?", out points);
            double[] data = new double[points];
            WriteDevice("TRACE? TRACE1");
            string trace = ReadDevice();
            // Temporarily set timeout to 500ms to continue reading trace until EOF timeout occurs
            this.TimeOut_ms = 500;
            // Each ReadDevice call returns one chunk of the reply. The loop appends chunks until a
            // read fails, and any exception, most likely the 500 ms timeout, ends the loop as the
            // end of data.
            while (true)
            {
                try
                {
                    trace += ReadDevice();
                }
                catch
                {    // At the end of the trace
                    break;
                }
            }
            // The original timeout is restored before parsing, so it holds even if parsing throws.
            this.TimeOut_ms = origTimeout;
            // Only the first `points` comma-separated values are parsed. If the reply holds fewer
            // values than that, indexing throws IndexOutOfRangeException.
            string[] reading = trace.Split(new char[] { ',' });
            for (int k = 0; k < points; k++)
                data[k] = Convert.ToDouble(reading[k], CultureInfo.InvariantCulture);
            return data;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public string TraceAverageType
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Starts at 10 dB per division and is returned without querying the instrument.
        /// </summary>
        private double mYscale_dB = 10;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public double YScale_dB
        {
            get
            {
                return mYscale_dB;
            }
            set
            {
                // The per-division value is sent only when the instrument reports LOG scale, which
                // costs one query per set. The field is updated either way, so the getter returns
                // the requested value even in LIN scale.
                if (VerticalScaleType == "LOG")
                    WriteDevice(string.Format(CultureInfo.InvariantCulture, "DISP:WIND:TRACE:Y:PDIV {0} dB", value));
                mYscale_dB = value;
            }
        }

        public void TriggerSetup(string triggerType, double? level, bool? positiveSlope, double? delay_us)
        {
            // Each case sets the trigger source. Video, External, External1 and External2 also set
            // a level when one is given; FreeRun and Line send no level. A null level leaves the
            // instrument's level unchanged. triggerSourceStr then builds the slope and delay
            // commands after the switch.
            string triggerSourceStr = "";
            switch (triggerType)
            {
                case "FreeRun":
                    {
                        triggerSourceStr = "IMM";
                        WriteDevice("TRIG:SOUR " + triggerSourceStr);
                        break;
                    }
                case "Line":
                    {
                        triggerSourceStr = "LINE";
                        WriteDevice("TRIG:SOUR " + triggerSourceStr);
                        break;
                    }
                case "Video":
                    {
                        triggerSourceStr = "VID";
                        WriteDevice("TRIG:SOUR " + triggerSourceStr);
                        if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", triggerSourceStr, level));
                        break;
                    }
                case "External":
                    {
                        triggerSourceStr = "EXT";
                        WriteDevice("TRIG:SOUR " + triggerSourceStr);
                        if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", triggerSourceStr, level));
                        break;
                    }
                case "External1":
                    {
                        triggerSourceStr = "EXT1";
                        WriteDevice("TRIG:SOUR " + triggerSourceStr);
                        if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", triggerSourceStr, level));
                        break;
                    }
                case "External2":
                    {
                        triggerSourceStr = "EXT2";
                        WriteDevice("TRIG:SOUR " + triggerSourceStr);
                        if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV {1}", triggerSourceStr, level));
                        break;
                    }
                case "RFBurst":
                // RFBurst and AbsRFBurst are the same: an absolute level type. RelRFBurst selects
                // a relative level type, and its level is sent to the REL command.
                case "AbsRFBurst":
                    {
                        triggerSourceStr = "RFB";
                        WriteDevice("TRIG:SOUR " + triggerSourceStr);
                        WriteDevice(string.Format("TRIG:{0}:LEV:TYPE ABS", triggerSourceStr));
                        if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV:ABS {1}", triggerSourceStr, level));
                        break;
                    }
                case "RelRFBurst":
                    {
                        triggerSourceStr = "RFB";
                        WriteDevice("TRIG:SOUR " + triggerSourceStr);
                        WriteDevice(string.Format("TRIG:{0}:LEV:TYPE REL", triggerSourceStr));
                        if (level != null) WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:LEV:REL {1}", triggerSourceStr, level));
                        break;
                    }
                default:
                    {
                        throw new Exception("Unknown burst type specified for XsaSpectrumAnalyzer");
                    }
            }
            // A null slope leaves the slope as it was. True sends POS and false sends NEG.
            if (positiveSlope != null)
            {
                if (positiveSlope == true)
                    WriteDevice(string.Format("TRIG:{0}:SLOP POS", triggerSourceStr));
                else
                    WriteDevice(string.Format("TRIG:{0}:SLOP NEG", triggerSourceStr));
            }
            // A given delay enables the delay and sends it in microseconds. A null delay turns the
            // delay off for every source except FreeRun, which gets no delay command at all.
            if (delay_us != null)
            {
                WriteDevice(string.Format("TRIG:{0}:DEL:STAT 1", triggerSourceStr));
                WriteDevice(string.Format(CultureInfo.InvariantCulture, "TRIG:{0}:DEL {1} us", triggerSourceStr, delay_us));
            }
            else if (triggerType != "FreeRun")
            {
                WriteDevice(string.Format("TRIG:{0}:DEL:STAT 0", triggerSourceStr));
            }
        }

        /* The instrument answers with the number of peaks followed by a flat list of frequency / amplitude pairs.
         * The result holds one row per peak: frequency in column 0, amplitude in column 1. */
        public double[,] GetPeaks(double threshold, double excursion)
        {
            // Example: a reply of "2,1.0E9,-10.5,2.0E9,-20.3" creates a 2×2 array. After the count
            // is removed, row 0 is {1e9, -10.5} and row 1 is {2e9, -20.3}. A count of 0 gives an
            // empty array and the loop does not run.
            string peakStr = QueryDevice(String.Format(CultureInfo.InvariantCulture, ":CALC:DATA:PEAKS? {0},{1},FREQ", threshold, excursion));
            List<string> peakList = new List<string>(peakStr.Split(new char[] { ',' }));
            // The count arrives as text that may be in floating-point form, so it is parsed as a
            // double first and then rounded to a 16-bit row count.
            double[,] peaks = new double[Convert.ToInt16(Convert.ToDouble(peakList[0], CultureInfo.InvariantCulture)), 2];
            peakList.RemoveAt(0);
            // peaks.Length counts every cell, so dividing by 2 gives the number of rows.
            for (int i = 0; i < peaks.Length / 2; i++)
            {
                peaks[i, 0] = Convert.ToDouble(peakList[2 * i], CultureInfo.InvariantCulture);
                peaks[i, 1] = Convert.ToDouble(peakList[2 * i + 1], CultureInfo.InvariantCulture);
            }
            return peaks;
        }

        #endregion Functions

        #region IMeasurePower
        /// <summary>
        /// Example: maxPower -5 dBm sets the reference level to -5 and attenuation to 15 dB. Any
        /// maxPower at or below -20 gives 0 dB. Convert.ToInt16 rounds halves to even, so 2.5
        /// becomes 2. The RBW value 0.001 MHz requests 1 kHz.
        /// </summary>
        void IMeasurePower.ExpectedRangeSet(double minPower, double maxPower, string frequencyUnits)
        {
            //Min power not really specified here we move the ref level between the min and max power
            //minimize attenuation and resolution BW without sacrificing RBW accuracy

            // max power should have unit of dBm
            ReferenceLevel_dBm = maxPower;
            Attenuation_dB = Convert.ToInt16(Math.Max(0, maxPower + 20));
            ResolutionBandwidth_MHz = 1000.0 / 1000000;
        }

        /// <summary>
        /// FrequencyUnits.ToMHz converts the given units to MHz. Frequency_MHz then writes it and
        /// refreshes its cache.
        /// </summary>
        void IMeasurePower.FrequencySet(double frequency, string frequencyUnits)
        {
            // this is in MHz once scaled from its units
            Frequency_MHz = FrequencyUnits.ToMHz(frequency, frequencyUnits);
        }

        /// <summary>
        /// TakeSweep already waits for completion, and a second OperationComplete is issued before
        /// reading. The returned power is whatever MarkerRead gives, which is the band-power marker
        /// Y value when MeasurementPreset was used.
        /// </summary>
        double IMeasurePower.MeasurePower()
        {
            TakeSweep();
            OperationComplete();
            return MarkerRead();
        }

        void IMeasurePower.MeasurementPreset()
        {
            // Set up instrument
            bool preampOn = false;
            bool internalReferenceState = true;
            bool internalReferenceOutState = true;
            double frequency_MHz = 1000.0;
            double freqSpan_MHz = 0.0;
            double sweepTime_s = 0.0001;
            int numAvg = 0;
            int sweepPoints = 8192;
            // The factory preset comes first so every setting below applies to a known state.
            // Alignment is then switched off so automatic alignments do not run during
            // measurements.
            InstrumentPreset();
            this.Align("OFF");

            OperationComplete();
            this.Frequency_MHz = frequency_MHz;
            // A span of 0 puts the analyzer in zero span, so the band marker below works in sweep
            // time rather than frequency.
            this.FrequencySpan_MHz = freqSpan_MHz;
            this.SweepTime_s = sweepTime_s;
            this.SweepNumPoints = sweepPoints;
            // A count of 0 falls below 2, so NumAverages turns averaging off.
            this.NumAverages = numAvg;
            this.PreampOnState = preampOn;
            this.InternalReferenceState = internalReferenceState;
            this.InternalReferenceOutState = internalReferenceOutState;
            this.SweepContinuousState = false;
            // In zero span, setting Band already places the band marker. The next line sets it
            // again from the sweep time read back from the instrument; for 0.0001 s this gives
            // 5e-6 s to 9.5e-5 s.
            this.MarkerFunction = "Band";
            this.MarkerSetBand(SweepTime_s / 20, SweepTime_s * 0.95);
            // One sweep is taken before dither and the averaging detector are set. The final
            // OperationComplete waits for those commands to finish.
            TakeSweep();
            this.AdcDitherState = true;
            this.TraceDetector = "AVER";
            OperationComplete();
        }

        #endregion IMeasurePower

        #endregion Interface functions

        #region Private functions

        /// <summary>
        /// NaN, -1 and UNKNOWN serve as "not yet read" markers for the lazily queried getters.
        /// Fields that are never queried, such as the reference levels, stay NaN until their setter
        /// runs.
        /// </summary>
        double mFrequency_MHz = Double.NaN;
        double mSpan_MHz = Double.NaN;
        double mReferenceLevel_dBm = Double.NaN;
        double mReferenceLevel_mV = Double.NaN;
        double mResolutionBandwidth_MHz = Double.NaN;
        double mVideoBandwidth_MHz = Double.NaN;
        int mSweepNumPoints = -1;
        SpecAnalyzerModelType mModelType = SpecAnalyzerModelType.UNKNOWN;
        string mMarkerFunction = "Off";
        private string mVerticalScaleType = "LOG";

        bool RunAllAlignments()
        {
            // The initial 30000 is always replaced: N9030 models wait 150 s and all others wait 60
            // s. CAL:ALL? is then sent, the method sleeps for that time, and the reply is read and
            // discarded.
            int alignmentTime_ms = 30000;
            if (ModelNumber.Contains("N9030"))
                alignmentTime_ms = 150000;
            else
                alignmentTime_ms = 60000;
            WriteDevice("CAL:ALL?");
            Thread.Sleep(alignmentTime_ms);
            ReadDevice();
            int statCal = 0;
            // Reads the questionable calibration register after the alignment reply has been
            // consumed, so this query gets its own answer.
            QueryDevice("STAT:QUES:CAL?", out statCal);
            // A nonzero questionable-calibration register means the alignment failed.
            if (statCal > 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        #endregion Private functions
    }
}
