// Stand-in for MathWorks' MWArray.dll (MathWorks.MATLAB.NET.Arrays), which needs the MATLAB Runtime
// and can't be had here. It holds only what SELTAVAN calls: a real array of doubles.
using System;

namespace MathWorks.MATLAB.NET.Arrays
{
    /// <summary>Part of a numeric array to read</summary>
    public enum MWArrayComponent
    {
        Real
    }

    /// <summary>Base of the arrays passed to and returned by the MATLAB library</summary>
    public abstract class MWArray
    {
    }

    /// <summary>Real array of doubles, kept in column order</summary>
    public class MWNumericArray : MWArray
    {
        private readonly double[] values;

        /// <summary>Scalar array</summary>
        public MWNumericArray(double value)
        {
            values = new double[] { value };
        }

        /// <summary>Array of the given dimensions holding data</summary>
        public MWNumericArray(int rows, int columns, double[] data)
        {
            if (rows * columns != data.Length)
            {
                throw new ArgumentException(string.Format("{0}x{1} array cannot hold {2} values", rows, columns, data.Length));
            }
            values = (double[])data.Clone();
        }

        /// <summary>The values as a double[]</summary>
        public Array ToVector()
        {
            return (double[])values.Clone();
        }

        /// <summary>The given part of the values as a double[]; the arrays here are real</summary>
        public Array ToVector(MWArrayComponent component)
        {
            return ToVector();
        }

        /// <summary>The value of a scalar array</summary>
        public static explicit operator double(MWNumericArray array)
        {
            if (array.values.Length != 1)
            {
                throw new InvalidCastException(string.Format("Array of {0} values is not a scalar", array.values.Length));
            }
            return array.values[0];
        }
    }
}
