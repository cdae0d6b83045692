// Stand-in for BRARETEC_MatlabLibrary.dll, the MATLAB-compiled tuning library, which needs the MATLAB
// Runtime and can't be had here. It computes each result from its inputs in plain C#.
// Transfer functions are discrete-time: num and den hold coefficients in ascending powers of z^-1,
// both of one length. Where no sample time is passed, time is counted in samples and frequency in
// cycles per sample.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MathWorks.MATLAB.NET.Arrays;

namespace BRARETEC_MatlabLibrary
{
    public class Class1
    {
        private const int STEP_SAMPLES = 200;
        private const int FREQUENCY_POINTS = 100;

        /// <summary>Unit-step response {time, y} of num/den</summary>
        public MWArray[] getStepResponse(int numArgsOut, MWArray num, MWArray den)
        {
            double[] y = StepResponse(Vector(num), Vector(den));
            double[] time = Enumerable.Range(0, y.Length).Select(k => (double)k).ToArray();
            return Results(numArgsOut, Column(time), Column(y));
        }

        /// <summary>PI gains {Kp, Ki} for C(z) = Kp + Ki/(1 - z^-1) by the lambda rule, lambda = tau</summary>
        public MWArray[] calculateLoopGains(int numArgsOut, MWArray num, MWArray den)
        {
            double[] n = Vector(num);
            double[] d = Vector(den);
            double[] y = StepResponse(n, d);
            if (d.Sum() == 0)
            {
                throw new Exception("The denominator coefficients add up to zero: the plant has no DC gain");
            }
            double gain = n.Sum() / d.Sum();
            if (gain == 0)
            {
                throw new Exception("The plant's DC gain is zero");
            }
            // samples until the step response first reaches 63.2 % of the DC gain
            int tau = Array.FindIndex(y, value => value / gain >= 0.632);
            tau = Math.Max(1, (tau < 0) ? y.Length : tau);
            return Results(numArgsOut, new MWNumericArray(1 / gain), new MWNumericArray(1 / (gain * tau)));
        }

        /// <summary>Closed-loop response {frequency, magnitude dB, phase degrees, bandwidth} of CG/(1 + CG)</summary>
        public MWArray[] getCloseLoopResponse(int numArgsOut, MWArray Kp, MWArray Ki, MWArray num, MWArray den)
        {
            double kp = (double)(MWNumericArray)Kp;
            double ki = (double)(MWNumericArray)Ki;
            double[] n = Vector(num);
            double[] d = Vector(den);
            CheckTransferFunction(n, d);

            double[] frequency = Enumerable.Range(0, FREQUENCY_POINTS).Select(k => 1e-4 * Math.Pow(0.5 / 1e-4, k / (FREQUENCY_POINTS - 1.0))).ToArray();
            Complex[] response = frequency.Select(f =>
            {
                Complex zInv = Complex.Exp(-Complex.ImaginaryOne * 2 * Math.PI * f);
                Complex loop = (kp + ki / (1 - zInv)) * Polynomial(n, zInv) / Polynomial(d, zInv);
                return loop / (1 + loop);
            }).ToArray();
            double[] magnitude = response.Select(Decibels).ToArray();

            // first frequency where |T| falls 3 dB below its value at the lowest frequency
            int cutoff = Array.FindIndex(magnitude, value => value < magnitude[0] - 3);
            double bandwidth = frequency[(cutoff < 0) ? frequency.Length - 1 : cutoff];
            return Results(numArgsOut, Column(frequency), Column(magnitude), Column(response.Select(Degrees).ToArray()), new MWNumericArray(bandwidth));
        }

        /// <summary>
        /// Fits one ARX model of the given order to all sample sets and gives {frequency, raw magnitude dB,
        /// raw phase degrees, numD, denD, model magnitude dB, model phase degrees, fit %}.
        /// data: set count, then per set: key, sample time Ts, n, n inputs, n, n outputs. loop is not used.
        /// </summary>
        public MWArray[] processData(int numArgsOut, MWArray data, MWArray order, MWArray loop)
        {
            double[] values = Vector(data);
            int m = (int)(double)(MWNumericArray)order;
            if (m < 1)
            {
                throw new Exception("The model order must be at least 1");
            }

            List<double[]> inputs = new List<double[]>();
            List<double[]> outputs = new List<double[]>();
            List<double> sampleTimes = new List<double>();
            for (int set = 0, position = 1; set < (int)values[0]; set++)
            {
                sampleTimes.Add(values[position + 1]);
                inputs.Add(values.Skip(position + 3).Take((int)values[position + 2]).ToArray());
                position += 3 + inputs[set].Length;
                outputs.Add(values.Skip(position + 1).Take((int)values[position]).ToArray());
                position += 1 + outputs[set].Length;
                if (inputs[set].Length < 2 * m + 1 || outputs[set].Length != inputs[set].Length)
                {
                    throw new Exception(string.Format("Set {0} needs {1} or more inputs and as many outputs", set + 1, 2 * m + 1));
                }
            }

            // y[k] + a1*y[k-1] + ... + am*y[k-m] = b1*u[k-1] + ... + bm*u[k-m], by linear least squares
            List<double[]> regressors = new List<double[]>();
            List<double> targets = new List<double>();
            for (int set = 0; set < inputs.Count; set++)
            {
                double[] setInputs = inputs[set], setOutputs = outputs[set];
                for (int k = m; k < setInputs.Length; k++)
                {
                    regressors.Add(Enumerable.Range(1, m).Select(i => -setOutputs[k - i]).Concat(Enumerable.Range(1, m).Select(i => setInputs[k - i])).ToArray());
                    targets.Add(setOutputs[k]);
                }
            }
            double[] theta = LeastSquares(regressors, targets, 2 * m);
            double[] numD = new double[] { 0 }.Concat(theta.Skip(m)).ToArray();
            double[] denD = new double[] { 1 }.Concat(theta.Take(m)).ToArray();

            double mean = targets.Average();
            double residual = Math.Sqrt(targets.Select((y, row) => Math.Pow(y - regressors[row].Zip(theta, (a, b) => a * b).Sum(), 2)).Sum());
            double spread = Math.Sqrt(targets.Sum(y => (y - mean) * (y - mean)));
            double fit = 100 * (1 - residual / spread);

            // raw response Y/U of the first set, at the bins where its input has energy
            double[] u = inputs[0], yFirst = outputs[0];
            double ts = sampleTimes[0];
            double energy = u.Sum(value => Math.Abs(value));
            List<double> frequency = new List<double>();
            List<Complex> raw = new List<Complex>();
            for (int bin = 1; bin <= u.Length / 2; bin++)
            {
                Complex input = Dft(u, bin);
                if (input.Magnitude > 1e-9 * energy)
                {
                    frequency.Add(bin / (u.Length * ts));
                    raw.Add(Dft(yFirst, bin) / input);
                }
            }
            Complex[] model = frequency.Select(f =>
            {
                Complex zInv = Complex.Exp(-Complex.ImaginaryOne * 2 * Math.PI * f * ts);
                return Polynomial(numD, zInv) / Polynomial(denD, zInv);
            }).ToArray();

            return Results(numArgsOut,
                Column(frequency.ToArray()), Column(raw.Select(Decibels).ToArray()), Column(raw.Select(Degrees).ToArray()),
                new MWNumericArray(1, numD.Length, numD), new MWNumericArray(1, denD.Length, denD),
                Column(model.Select(Decibels).ToArray()), Column(model.Select(Degrees).ToArray()),
                new MWNumericArray(fit));
        }

        #region Helpers

        private static double[] Vector(MWArray array)
        {
            return (double[])((MWNumericArray)array).ToVector();
        }

        private static MWNumericArray Column(double[] values)
        {
            return new MWNumericArray(values.Length, 1, values);
        }

        /// <summary>The first numArgsOut results, as a compiled MATLAB function returns them</summary>
        private static MWArray[] Results(int numArgsOut, params MWArray[] results)
        {
            return results.Take(numArgsOut).ToArray();
        }

        private static void CheckTransferFunction(double[] num, double[] den)
        {
            if (num.Length == 0 || num.Length != den.Length)
            {
                throw new Exception(string.Format("Numerator and denominator must be non-empty and of one length: received {0} and {1} coefficients", num.Length, den.Length));
            }
            if (den[0] == 0)
            {
                throw new Exception("The first denominator coefficient cannot be zero");
            }
        }

        /// <summary>Unit-step response of the difference equation den*y = num*u</summary>
        private static double[] StepResponse(double[] num, double[] den)
        {
            CheckTransferFunction(num, den);
            double[] y = new double[STEP_SAMPLES];
            for (int k = 0; k < y.Length; k++)
            {
                double sum = 0;
                for (int i = 0; i < num.Length && i <= k; i++)
                {
                    sum += num[i] - ((i > 0) ? den[i] * y[k - i] : 0);
                }
                y[k] = sum / den[0];
            }
            return y;
        }

        /// <summary>c[0] + c[1]*zInv + c[2]*zInv^2 + ...</summary>
        private static Complex Polynomial(double[] coefficients, Complex zInv)
        {
            Complex sum = Complex.Zero;
            for (int i = coefficients.Length - 1; i >= 0; i--)
            {
                sum = sum * zInv + coefficients[i];
            }
            return sum;
        }

        private static Complex Dft(double[] signal, int bin)
        {
            Complex sum = Complex.Zero;
            for (int k = 0; k < signal.Length; k++)
            {
                sum += signal[k] * Complex.Exp(-Complex.ImaginaryOne * 2 * Math.PI * bin * k / signal.Length);
            }
            return sum;
        }

        private static double Decibels(Complex value)
        {
            return 20 * Math.Log10(value.Magnitude);
        }

        private static double Degrees(Complex value)
        {
            return value.Phase * 180 / Math.PI;
        }

        /// <summary>Solves the normal equations by Gaussian elimination with partial pivoting</summary>
        private static double[] LeastSquares(List<double[]> regressors, List<double> targets, int size)
        {
            double[,] a = new double[size, size + 1];
            for (int row = 0; row < regressors.Count; row++)
            {
                for (int i = 0; i < size; i++)
                {
                    for (int j = 0; j < size; j++)
                    {
                        a[i, j] += regressors[row][i] * regressors[row][j];
                    }
                    a[i, size] += regressors[row][i] * targets[row];
                }
            }
            double scale = Enumerable.Range(0, size).Select(i => Math.Abs(a[i, i])).Max();
            for (int col = 0; col < size; col++)
            {
                int pivot = Enumerable.Range(col, size - col).OrderByDescending(i => Math.Abs(a[i, col])).First();
                if (Math.Abs(a[pivot, col]) <= 1e-12 * scale)
                {
                    throw new Exception("The data cannot determine the model: the inputs do not excite it");
                }
                for (int j = 0; j <= size; j++)
                {
                    double swap = a[col, j]; a[col, j] = a[pivot, j]; a[pivot, j] = swap;
                }
                for (int i = 0; i < size; i++)
                {
                    double factor = (i == col) ? 0 : a[i, col] / a[col, col];
                    for (int j = col; j <= size; j++)
                    {
                        a[i, j] -= factor * a[col, j];
                    }
                }
            }
            return Enumerable.Range(0, size).Select(i => a[i, size] / a[i, i]).ToArray();
        }

        #endregion
    }
}
