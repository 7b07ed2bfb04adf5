/*
 * Loads a comma-separated text waveform file into a WaveformSignal. The file has four header lines
 * (sample rate, row count, channel count, channel names) followed by data rows. LoadFile(string)
 * opens the file, records its path and hands the reader to LoadFile(StreamReader). A successful
 * load selects channel 0, and TotalNumberOfSignals derives the length of the sample window from
 * StartPosition, Duration and SampleRate.
 */
using System;
using System.IO;

namespace MivoZa
{
    public class WaveformDatabaseMivoZa
    {
        private WaveformSignal waveformSignal;

        public WaveformDatabaseMivoZa()
        {
            // -1 marks that no channel is selected, and TotalNumberOfSignals returns 0 while it
            // holds.
            SelectedChannel = -1;
        }

        public WaveformDatabaseMivoZa(string filePath)
        {
            SelectedChannel = -1;
            // The load result is not kept. SelectedChannel leaves -1 only if the load reaches its
            // end with a nonzero channel count.
            LoadFile(filePath);
        }

        /// <summary>
        /// Blank lines are skipped and do not advance the line counter. Any parse error makes the
        /// whole load return false and drops the rows read so far; the header fields already set
        /// stay.
        /// </summary>
        public bool LoadFile(StreamReader file)
        {
            if (file == null)
            {
                return false;
            }

            try
            {
                int count = 0;
                string line;
                while ((line = file.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    // count numbers only non-blank lines: 0 to 3 are header lines, and 4 onward
                    // are data rows.
                    switch (count)
                    {
                        case 0:
                            SampleRate = double.Parse(line);
                            break;
                        case 1:
                            NumberOfSignals = int.Parse(line);
                            break;
                        case 2:
                            ChannelNumber = int.Parse(line);
                            // The signal exists only once a third non-blank line is read, so a
                            // shorter file fails the null check after the loop.
                            waveformSignal = new WaveformSignal(ChannelNumber);
                            break;
                        case 3:
                            ChannelText = line.Split(',');
                            for (int i = 0; i < ChannelText.Length; ++i)
                            {
                                ChannelText[i] = ChannelText[i].Trim();
                            }
                            break;
                        default:
                            // Rows beyond the declared NumberOfSignals are parsed by nothing, but
                            // they are still counted.
                            if (count - 4 < NumberOfSignals)
                            {
                                string[] ss = line.Split(',');
                                double[] d = new double[ss.Length];
                                for (int i = 0; i < d.Length; ++i)
                                {
                                    d[i] = double.Parse(ss[i]);
                                }
                                // The number of values in a row is taken from the split and is not
                                // checked against ChannelNumber.
                                waveformSignal.Add(d);
                            }
                            break;
                    }
                    ++count;
                }
            }
            catch (Exception)
            {
                waveformSignal = null;
                return false;
            }

            if (waveformSignal == null)
            {
                return false;
            }

            // A null first entry counts as a failed load.
            if (waveformSignal[0] == null)
            {
                return false;
            }

            // Rows of ChannelNumber zeros are added until the first entry's Length equals
            // NumberOfSignals, so a file with fewer data rows than declared is padded. The loop
            // ends only once that length reaches NumberOfSignals.
            while (waveformSignal[0].Length != NumberOfSignals)
            {
                double[] d = new double[ChannelNumber];
                waveformSignal.Add(d);
            }

            // With zero channels, SelectedChannel stays -1, so TotalNumberOfSignals reports 0.
            if (ChannelNumber != 0)
            {
                SelectedChannel = 0;
            }
            return true;
        }

        public bool LoadFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return false;
            }

            StreamReader reader = null;
            try
            {
                reader = new StreamReader(filePath);
                bool result = LoadFile(reader);
                reader.Close();

                // FilePath is set whenever the file opened and reading did not throw, even if the
                // parse returned false.
                FilePath = filePath;
                return result;
            }
            catch (Exception)
            {
                if (null != reader)
                {
                    reader.Close();
                }
                return false;
            }
        }

        public bool IsValid
        {
            get
            {
                // Both a recorded path and a loaded signal are required.
                return !string.IsNullOrEmpty(FilePath) && (null != waveformSignal);
            }
        }
        public string FilePath { get; set; }
        public double SampleRate { get; private set; }
        public int NumberOfSignals { get; private set; }
        public int ChannelNumber { get; private set; }
        public string[] ChannelText { get; private set; }

        public WaveformSignal Signal
        {
            get
            {
                return waveformSignal;
            }
        }
        public int StartPosition { get; set; }
        public int Duration { get; set; }
        public int SelectedChannel { get; set; }
        public int TotalNumberOfSignals
        {
            get
            {
                if (SelectedChannel == -1)
                {
                    return 0;
                }

                // For example, with SampleRate 250, NumberOfSignals 5000 and StartPosition 4, a
                // Duration of 10 gives 14*250=3500, which fits, so the result is 2500. A Duration
                // of 20 gives 6000, which is past the end, so the result is 5000-1000=4000.
                return (Duration ==0 || (StartPosition + Duration) * SampleRate > NumberOfSignals)
                    ? NumberOfSignals - (int)(StartPosition * SampleRate)
                    : (int)(Duration * SampleRate);
            }
        }
    }
}
