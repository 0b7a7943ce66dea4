/*
 * Turns a buffer of recorded 16-bit audio into 19 band levels for display and publishes them as
 * AudioData. Samples are scaled, zero-padded to a power-of-two length and passed to FFT. One
 * spectrum value per fixed band frequency is converted to decibels against 32767², and the
 * absolute values are shown.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna;

namespace HandsfreeSms.ViewModel
{
    public class PcmViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<double> m_ocData = new ObservableCollection<double>();

        public PcmViewModel()
        {
        }

        private void NotifyPropertyChanged(string info)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// A new collection replaces the old one, so bound views see one AudioData change instead
        /// of 19 adds.
        /// </summary>
        public void LoadAudioData (byte[] baSource)
        {
            int[] peaks = GetPeaks(baSource);
            ObservableCollection<double> ocPeaks = new ObservableCollection<double>();

            foreach (int peak in peaks)
            {
                ocPeaks.Add(Math.Abs(peak));
            }

            AudioData = ocPeaks;
        }

        private int[] GetPeaks(byte[] data)
        {
            var frequencies = new[]{30,60,80,90,100,150,200,330,480,660,880,1000,1500,2000,3000,5000,8000,12000,16000};
            var peaks = new int[frequencies.Length];
            uint n = (uint)data.Length/2;
            uint paddedLength = FFT.NextPowerOfTwo(n);
            double[] samples = new double[paddedLength];
            // Each pair of bytes is read as an Int16 and divided by 32768, so 16384 becomes 0.5.
            for (int i = 0; i < n; i++)
            {
                samples[i] = (BitConverter.ToInt16(data, i * 2))/32768.0;
            }
            if (paddedLength != n)
            {
                for (uint i = n; i < paddedLength; i++)
                {
                    samples[i] = 0.0;
                }
                n = paddedLength;
            }
            var real = new double[paddedLength];
            var imaginary = new double[paddedLength];
            var spectrum = new double[paddedLength];
            FFT.Compute(n, samples, null, real, imaginary, false);
            FFT.Norm(n / 2, real, imaginary, spectrum);
            const double max = 32767*32767;
            var sampleRate = Microphone.Default.SampleRate;
            var nyquistFrequency = sampleRate / 2;
            for (int i = 0; i < frequencies.Length; i++)
            {
                // Bands at or above half the microphone rate are set to 0; at a 16000 Hz rate
                // that affects 8000, 12000 and 16000.
                if (frequencies[i] >= nyquistFrequency) 
                    peaks[i] = 0;
                else
                {
                    // The bin index is frequency × n / rate. For example, 1000 Hz with n 4096 at
                    // 16000 Hz gives 256. The long product keeps values like 16000 × 262144 from
                    // overflowing int.
                    var j = (int)(frequencies[i] * (long)n / sampleRate);
                    var db = (int)(20.0 * Math.Log10(spectrum[j] / max));
                    // A silent band has no decibel value and is set to 0 like those above.
                    peaks[i] = spectrum[j] > 0 ? db : 0;
                }
            }
            return peaks;
        }

        public ObservableCollection<double> AudioData
        {
            get
            {
                return m_ocData;
            }
            set
            {
                m_ocData = value;
                NotifyPropertyChanged("AudioData");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
