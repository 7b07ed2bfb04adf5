using System.Collections.Generic;

namespace MivoZa
{
    /// <summary>
    /// Samples of several channels, appended one row (one sample of every channel) at a time.
    /// </summary>
    public class WaveformSignal
    {
        private List<double>[] channels;
        private double[][] arrays;

        public WaveformSignal(int channelNumber)
        {
            channels = new List<double>[channelNumber];
            arrays = new double[channelNumber][];
            for (int i = 0; i < channelNumber; ++i)
            {
                channels[i] = new List<double>();
            }
        }

        public void Add(double[] row)
        {
            for (int i = 0; i < channels.Length; ++i)
            {
                channels[i].Add(row[i]);
                arrays[i] = null;
            }
        }

        /// <summary>
        /// The channel's samples, or null while the channel holds none.
        /// </summary>
        public double[] this[int channel]
        {
            get
            {
                if (channels[channel].Count == 0)
                {
                    return null;
                }
                if (arrays[channel] == null)
                {
                    arrays[channel] = channels[channel].ToArray();
                }
                return arrays[channel];
            }
        }
    }
}
