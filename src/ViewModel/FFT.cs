/*
 * Radix-2 fast Fourier transform for PcmViewModel. n must be a power of two: NextPowerOfTwo gives
 * the length to zero-pad to. A null imaginary input counts as zeros; the inverse transform is
 * divided by n. Norm gives the magnitude of the first n bins.
 */
using System;

namespace HandsfreeSms.ViewModel
{
    public static class FFT
    {
        public static uint NextPowerOfTwo(uint n)
        {
            uint power = 1;
            while (power < n)
            {
                power <<= 1;
            }
            return power;
        }

        public static void Compute(uint n, double[] realIn, double[] imagIn, double[] realOut, double[] imagOut, bool inverse)
        {
            int bits = 0;
            while ((1u << bits) < n)
            {
                bits++;
            }
            // Copy in bit-reversed order, so the butterflies below work in place.
            for (uint i = 0; i < n; i++)
            {
                uint j = 0;
                for (int b = 0; b < bits; b++)
                {
                    j |= ((i >> b) & 1) << (bits - 1 - b);
                }
                realOut[j] = realIn[i];
                imagOut[j] = imagIn == null ? 0.0 : imagIn[i];
            }
            for (uint size = 2; size <= n; size <<= 1)
            {
                double step = (inverse ? 2.0 : -2.0) * Math.PI / size;
                for (uint k = 0; k < size / 2; k++)
                {
                    double wr = Math.Cos(step * k);
                    double wi = Math.Sin(step * k);
                    for (uint start = 0; start < n; start += size)
                    {
                        uint a = start + k;
                        uint b = a + size / 2;
                        double tr = wr * realOut[b] - wi * imagOut[b];
                        double ti = wr * imagOut[b] + wi * realOut[b];
                        realOut[b] = realOut[a] - tr;
                        imagOut[b] = imagOut[a] - ti;
                        realOut[a] += tr;
                        imagOut[a] += ti;
                    }
                }
            }
            if (inverse)
            {
                for (uint i = 0; i < n; i++)
                {
                    realOut[i] /= n;
                    imagOut[i] /= n;
                }
            }
        }

        public static void Norm(uint n, double[] real, double[] imag, double[] amplitude)
        {
            for (uint i = 0; i < n; i++)
            {
                amplitude[i] = Math.Sqrt(real[i] * real[i] + imag[i] * imag[i]);
            }
        }
    }
}
