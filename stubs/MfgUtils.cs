// Small working replacement for the manufacturing utilities of a library this repository does not
// have: list look-ups, interpolation, logging, and the measure-and-adjust iteration.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Agilent.Apa.MfgTools.MfgUtils
{
    public static class MiscUtils
    {
        /// <summary>
        /// The index of the last element not above the value in an ascending list; -1 when none is.
        /// </summary>
        public static int findIndexLowerBound(List<double> values, double value)
        {
            return values.FindLastIndex(v => v <= value);
        }

        public static double linearInterpolate(double x, double x1, double y1, double x2, double y2)
        {
            return y1 + (x - x1) * (y2 - y1) / (x2 - x1);
        }

        public static void sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }

    public enum LogVerbosityEnum { Basic }

    /// <summary>
    /// Logger writing to Trace.
    /// </summary>
    public class CommonLib
    {
        public void LogInfo(LogVerbosityEnum verbosity, string message)
        {
            Trace.WriteLine(message, verbosity.ToString());
        }
    }

    public delegate double MeasDelegate();
    public delegate void SettingDelegate(double value);

    /// <summary>
    /// Measures through its delegate, averaging readings until the average, rounded to numDigits
    /// decimals, stops changing, or maxAvg readings are taken.
    /// </summary>
    public class DelegateMeasObj
    {
        private MeasDelegate mMeasure;
        private int mMaxAvg;
        private int mNumDigits;

        public DelegateMeasObj(MeasDelegate measure, string name, double initialValue, int maxAvg, int numDigits)
        {
            mMeasure = measure;
            mMaxAvg = maxAvg;
            mNumDigits = numDigits;
        }

        public double Measure()
        {
            double sum = 0, average = double.NaN;
            for (int count = 1; count <= mMaxAvg; count++)
            {
                double previous = average;
                sum += mMeasure();
                average = sum / count;
                if (Math.Round(average, mNumDigits) == Math.Round(previous, mNumDigits))
                    break;
            }
            return average;
        }
    }

    /// <summary>
    /// Applies a value through its delegate, clamped to its limits and rounded to its resolution.
    /// </summary>
    public class DelegateSettingObj
    {
        private SettingDelegate mApply;
        private double mMinimum, mMaximum, mResolution;

        public DelegateSettingObj(SettingDelegate apply, string name, double initialValue, double minimum, double maximum, double resolution)
        {
            mApply = apply;
            mMinimum = minimum;
            mMaximum = maximum;
            mResolution = resolution;
        }

        /// <summary>
        /// Returns the value applied.
        /// </summary>
        public double ApplySetting(double value)
        {
            // Rounded in decimal so that a value on the resolution grid stays exactly that value.
            decimal steps = Math.Round((decimal)Math.Clamp(value, mMinimum, mMaximum) / (decimal)mResolution);
            double applied = (double)(steps * (decimal)mResolution);
            mApply(applied);
            return applied;
        }
    }

    /// <summary>
    /// One setting adjusted until its measurement reaches the desired value.
    /// </summary>
    public class MinimizeOffsetIteration
    {
        private DelegateMeasObj mMeasObj;

        public MinimizeOffsetIteration(string name, DelegateSettingObj settingObj, DelegateMeasObj measObj,
            double initialSetting, double initialMeas, double desiredMeas, double tolerance, double slope, int maxIterations)
        {
            SettingObj = settingObj;
            mMeasObj = measObj;
            SettingValue = initialSetting;
            MeasValue = initialMeas;
            DesiredMeas = desiredMeas;
            Tolerance = tolerance;
            Slope = slope;
            MaxIterations = maxIterations;
        }

        public DelegateSettingObj SettingObj { get; private set; }
        public double SettingValue { get; set; }
        public double MeasValue { get; set; }
        public double DesiredMeas { get; set; }
        public double Tolerance { get; set; }
        public double Slope { get; set; }
        public int MaxIterations { get; private set; }

        public void MakeMeas()
        {
            MeasValue = mMeasObj.Measure();
        }
    }

    public static class IterationRoutines
    {
        /// <summary>
        /// Steps the setting by (desired - measured) / slope and measures again until the
        /// measurement is within tolerance (exit reason 0) or the iterations run out (exit reason 1).
        /// </summary>
        public static void minimizeOffset(MinimizeOffsetIteration iteration, out int numIterations, out int exitReason)
        {
            numIterations = 0;
            while (Math.Abs(iteration.DesiredMeas - iteration.MeasValue) > iteration.Tolerance)
            {
                if (numIterations == iteration.MaxIterations)
                {
                    exitReason = 1;
                    return;
                }
                double next = iteration.SettingValue + (iteration.DesiredMeas - iteration.MeasValue) / iteration.Slope;
                iteration.SettingValue = iteration.SettingObj.ApplySetting(next);
                iteration.MakeMeas();
                numIterations++;
            }
            exitReason = 0;
        }
    }
}
