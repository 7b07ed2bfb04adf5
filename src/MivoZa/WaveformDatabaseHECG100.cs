namespace MivoZa
{
    /// <summary>
    /// Waveform of one file on the device: its sample rate and samples, loaded from a text file or
    /// downloaded from the device.
    /// </summary>
    public class WaveformDatabaseHECG100
    {
        public double SampleRate { get; set; }
        public int Size { get; set; }
        public WaveformSignal Signal { get; private set; }

        /// <summary>
        /// Channel 0 samples; null until data is held.
        /// </summary>
        public double[] GetChannel0
        {
            get
            {
                return Signal == null ? null : Signal[0];
            }
        }

        public void UpdateSignalData(float[] data)
        {
            Signal = new WaveformSignal(1);
            foreach (float value in data)
            {
                Signal.Add(new double[] { value });
            }
        }

        public void LoadFromMivoZa(WaveformDatabaseMivoZa waveformDatabase)
        {
            SampleRate = waveformDatabase.SampleRate;
            Signal = waveformDatabase.Signal;
            Size = GetChannel0 == null ? 0 : GetChannel0.Length;
        }
    }
}
