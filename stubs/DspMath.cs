// Small working replacement for the signal-processing helpers of a math library this repository
// does not have: digital down-conversion, resampling, magnitudes and element-wise list arithmetic.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Agilent.Apa
{
    public static class DspMath
    {
        /// <summary>
        /// Down-converts real samples to I/Q: mixes with the carrier at resampleRatio cycles per
        /// sample, low-pass filters (pass edge filterLowerFreq, stop edge filterUpperFreq, both in
        /// cycles per sample) and takes the output exactly 1 / (2.5 x filterUpperFreq) input samples
        /// apart. A tone at the carrier with peak amplitude A gives I/Q of magnitude A.
        /// </summary>
        public static void IQCalcResample(List<double> data, double dt, double resampleRatio, double filterUpperFreq,
            double filterLowerFreq, out List<double> iData, out List<double> qData)
        {
            // Hamming-windowed sinc, cut off halfway between the edges, long enough for the transition.
            int taps = (int)Math.Ceiling(3.3 / (filterUpperFreq - filterLowerFreq)) | 1;
            double cutoff = (filterUpperFreq + filterLowerFreq) / 2;
            double[] kernel = new double[taps];
            for (int n = 0; n < taps; n++)
            {
                double t = n - taps / 2;
                double sinc = t == 0 ? 2 * cutoff : Math.Sin(2 * Math.PI * cutoff * t) / (Math.PI * t);
                kernel[n] = sinc * (0.54 - 0.46 * Math.Cos(2 * Math.PI * n / (taps - 1)));
            }
            // Mixing halves the tone, so the gain of 2 over the kernel's DC gain restores it.
            double gain = 2 / kernel.Sum();
            double step = 1 / (2.5 * filterUpperFreq);

            // The filtered I/Q at input sample k.
            (double i, double q) Filtered(int k)
            {
                double i = 0, q = 0;
                for (int n = 0; n < taps; n++)
                {
                    double phase = 2 * Math.PI * resampleRatio * (k - n);
                    i += kernel[n] * data[k - n] * Math.Cos(phase);
                    q -= kernel[n] * data[k - n] * Math.Sin(phase);
                }
                return (i * gain, q * gain);
            }

            // Output point m lies at input position taps - 1 + m x step, interpolated linearly
            // between the filtered samples either side of it.
            iData = new List<double>();
            qData = new List<double>();
            for (int m = 0; taps - 1 + m * step <= data.Count - 1; m++)
            {
                double position = taps - 1 + m * step;
                int k = (int)position;
                var (i0, q0) = Filtered(k);
                var (i1, q1) = k + 1 < data.Count ? Filtered(k + 1) : (i0, q0);
                iData.Add(i0 + (position - k) * (i1 - i0));
                qData.Add(q0 + (position - k) * (q1 - q0));
            }
        }

        /// <summary>
        /// Resamples by the factor with linear interpolation: output point j lies at input
        /// position j / factor, so about count x factor points come back.
        /// </summary>
        public static List<double> Resample2(int interpolationOrder, double factor, List<double> data)
        {
            List<double> result = new List<double>();
            for (int j = 0; j / factor <= data.Count - 1; j++)
            {
                double position = j / factor;
                int i = (int)position;
                result.Add(i + 1 < data.Count ? data[i] + (position - i) * (data[i + 1] - data[i]) : data[i]);
            }
            return result;
        }

        /// <summary>
        /// Element-wise magnitude of two lists, in dB (20 log10) when asked.
        /// </summary>
        public static List<double> Amplitude(List<double> first, List<double> second, bool dB)
        {
            return first.Zip(second, (a, b) => Math.Sqrt(a * a + b * b))
                .Select(m => dB ? 20 * Math.Log10(m) : m).ToList();
        }
    }

    public static class ArrayMath
    {
        /// <summary>
        /// The count values 0, step, 2 step, ...
        /// </summary>
        public static List<double> IncrementFromZero(int count, double step)
        {
            return Enumerable.Range(0, count).Select(n => n * step).ToList();
        }

        /// <summary>
        /// Applies + - * or / with the scalar to each element.
        /// </summary>
        public static List<double> MathOperationScalar(List<double> values, double scalar, char operation)
        {
            return values.Select(v => operation switch
            {
                '+' => v + scalar,
                '-' => v - scalar,
                '*' => v * scalar,
                '/' => v / scalar,
                _ => throw new ArgumentException("Unknown operation " + operation)
            }).ToList();
        }
    }
}
