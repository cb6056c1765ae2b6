/*
 * Drives a pulse function generator as a trigger source through IDirectIO. Preset and
 * SetTriggerSetup program a pulse waveform with bus triggering and burst mode and turn both
 * outputs on. The public fields keep the last polarity, width, amplitude, offset, frequency and
 * time offset, so later calls can re-send the values that depend on them. Polarity is applied as a
 * sign, mSgn, which multiplies amplitude and offset. SetAmplitude and SetTriggerPolarity therefore
 * depend on a sign having been set. SetFreq and SetOffset share mFreq_kHz and mTime_nsec to turn a
 * time offset into a phase, and SendTrigger fires a software trigger.
 */
using System;
using Agilent.Etms.MeasurementDrivers.Interfaces;
using Agilent.Etms.Drivers.Interfaces;
using Agilent.Etms.Drivers;

namespace Agilent.Etms.MeasurementDrivers
{
    public class FG33XXXTriggerSource : InstrumentBase, ITriggerSource
    {
        /// <summary>
        /// Holds the last time offset in ns and the last frequency in kHz. SetOffset uses the
        /// stored frequency, and SetFreq re-applies the stored offset.
        /// </summary>
        public double mTime_nsec = 0;
        public double mPhase = 0;
        public double mFreq_kHz = 0;

        public bool mPositivePolarity;	// external trigger
        public double mWidth_uS;		// external trigger
        public double mVpp_V;			// external trigger
        public double mOffset;			// external trigger
        /// <summary>
        /// Sign applied to amplitude and offset: 1 for positive polarity, -1 for negative. It stays
        /// 0 until Preset or a polarity call sets it, so calling SetAmplitude before then sends an
        /// amplitude of 0.
        /// </summary>
        public double mSgn;
        public bool mBurstOn = false;

        public FG33XXXTriggerSource(IDirectIO directIO) :
            base(directIO)
        {
        }

        public void Preset()
        {
            DirectIO.WriteDevice("*RST");
            DirectIO.WriteDevice("OUTP OFF");

            // Numbers are appended to the commands with default ToString formatting, which follows
            // the current culture.
            DirectIO.WriteDevice("FUNC PULS");
            // presestting FG should have been enough...
            DirectIO.WriteDevice("FUNC:PULS:WIDT " + 16E-9);	// 16ns
            DirectIO.WriteDevice("FUNC:TRAN:LEAD " + 8.4E-9);	// 8.4 ns
            DirectIO.WriteDevice("FUNC:PULS:TRA " + 8.4E-9);	// 8.4 ns
            
            // default setting 0 to 5V (positive)
            mSgn = 1;

            mPositivePolarity = true;
            mWidth_uS = 0.5;
            mVpp_V = 5;
            mOffset = 2.5;

            // Negative polarity flips both values. For example, 5 Vpp at a 2.5 V offset becomes -5
            // and -2.5.
            DirectIO.WriteDevice("VOLT:LEV:IMM:AMPL " + (mSgn * mVpp_V));
            DirectIO.WriteDevice("VOLT:LEV:IMM:OFFS " + (mSgn * mOffset));
            // With the bus as trigger source, pulses are started by the *TRG that SendTrigger
            // sends.
            DirectIO.WriteDevice("TRIG:SOUR BUS");
            DirectIO.WriteDevice("BM:STATE ON");

            DirectIO.WriteDevice("OUTP1 ON");
            DirectIO.WriteDevice("OUTP2 ON");

            DirectIO.WriteDevice("SOUR1:TRAC ON");
        }

        /// <summary>
        /// Turns both outputs off, stores the new settings and the polarity sign, reprograms the
        /// pulse shape and levels, then turns the outputs back on. This keeps the outputs off while
        /// the shape changes.
        /// </summary>
        public void SetTriggerSetup(bool positivePolarity, double width_uS, double vpp_V, double offset, bool tracking)
        {     
            // burst mode

            DirectIO.WriteDevice("OUTP1 OFF");
            DirectIO.WriteDevice("OUTP2 OFF");
            DirectIO.WriteDevice("SOUR1:TRAC " + (tracking ? "ON" : "OFF"));

            // settigns that may have change since this last init
            mPositivePolarity = positivePolarity; 
            mWidth_uS = width_uS;		
            mVpp_V = vpp_V;			
            mOffset = offset;			

            //set the polarity
            if (mPositivePolarity) mSgn = 1;
            else mSgn = -1;

            DirectIO.WriteDevice("OUTP OFF");
            DirectIO.WriteDevice("SOUR1:TRAC " + (tracking ? "ON" : "OFF"));
            DirectIO.WriteDevice("FUNC PULS");
            // width_uS is converted to seconds: 0.5 µs is sent as 5E-07.
            DirectIO.WriteDevice("FUNC:PULS:WIDT " + (width_uS * 1E-6));
            DirectIO.WriteDevice("FUNC:TRAN:LEAD " + 8.4E-9);	// 8.4 ns
            DirectIO.WriteDevice("FUNC:PULS:TRA " + 8.4E-9);	// 8.4 ns
            DirectIO.WriteDevice("VOLT:LEV:IMM:AMPL " + (mSgn * mVpp_V));
            DirectIO.WriteDevice("VOLT:LEV:IMM:OFFS " + (mSgn * mOffset));
            DirectIO.WriteDevice("TRIG:SOUR BUS");
            DirectIO.WriteDevice("BM:STATE ON");

            DirectIO.WriteDevice("OUTP1 ON");
            DirectIO.WriteDevice("OUTP2 ON");
        }

        /// <summary>
        /// Updates only the polarity-dependent levels, using the stored amplitude and offset; width
        /// and pulse shape stay as they were.
        /// </summary>
        public void SetTriggerPolarity(bool positivePolarity)
        {
            // set the polarity
            mPositivePolarity = positivePolarity;
            if (mPositivePolarity) mSgn = 1;
            else mSgn = -1;

            DirectIO.WriteDevice("VOLT " + (mSgn * mVpp_V));
            DirectIO.WriteDevice("VOLT:OFFS " + (mSgn * mOffset));
            DirectIO.WriteDevice("TRIG:SOUR BUS");
            DirectIO.WriteDevice("BM:STATE ON");
        }

        public void SetOffset(double time_nsec)
        {
            mTime_nsec = time_nsec;

            // Phase in degrees = time * 360 * frequency. For example, 100 ns at 1000 kHz gives 36,
            // rounded to two decimals.
            double phase = Math.Round(time_nsec * 1e-9 * 360 * mFreq_kHz * 1000, 2);
            // When rounding turns a nonzero offset into 0, the phase is recomputed as (worse + 1)
            // times the raw value. worse + 1 is the smallest whole number that makes 1 ns worth of
            // phase at least 0.1 degrees. For example, 1 ns at 1 kHz gives worse = 277, and 278 *
            // 0.00036 rounds to 0.1.
            if (phase == 0 && time_nsec != 0)
            {
                phase = time_nsec * 1E-9 * 360 * mFreq_kHz * 1000;

                double worse = Math.Ceiling(0.1 / (360 * (mFreq_kHz * 1000) * 1E-9)) - 1;
                phase = Math.Round((worse + 1) * 360 * (mFreq_kHz * 1000) * (time_nsec * 1E-9), 2);
            }

            DirectIO.WriteDevice("PHASe " + phase);
        }

        public void SetFreq(double freq_kHz)
        {
            mFreq_kHz = freq_kHz;
            // The stored offset is re-sent as a phase computed from the new frequency, and this
            // happens before the frequency itself is written.
            SetOffset(mTime_nsec);  // Will use the last set value
            // Converts kHz to Hz for the instrument.
            DirectIO.WriteDevice("FREQuency " + (mFreq_kHz * 1000));
        }

        public void SetBurst(bool burstOn)
        {
            mBurstOn = burstOn;
            if (mBurstOn) DirectIO.WriteDevice("BM:STATE ON");
            else DirectIO.WriteDevice("BM:STATE OFF");
        }

        public void SendTrigger()
        {
            DirectIO.WriteDevice("TRIG:SOUR BUS");
            DirectIO.WriteDevice("*TRG");
        }
        public void SetAmplitude(double vpp_volts)
        {
            mVpp_V = vpp_volts;
            // Uses the current sign, so the new amplitude keeps the polarity that was last set.
            DirectIO.WriteDevice("VOLT:LEV:IMM:AMPL " + (mSgn * mVpp_V));
        }
    }
}
