/*
 * Checks how WaveformDatabaseMivoZa reads a text waveform and how WaveformDatabaseHECG100 takes
 * its data over. Each file gives a sample rate, a sample count, a channel count, one line of
 * comma-separated channel names and one comma-separated row per sample.
 */
using System.IO;
using MivoZa;
using Xunit;

namespace ZentaRel.Tests
{
    public class WaveformTests
    {
        [Fact]
        public void LoadsHeaderAndRowsAndHandsThemOn()
        {
            var file = new WaveformDatabaseMivoZa(TestCard.WriteText("250\n\n3\n2\nI , II\n1,-1\n2.5,-2\n3,-3\n4,-4\n"));

            Assert.True(file.IsValid);
            Assert.Equal(250, file.SampleRate);
            Assert.Equal(3, file.NumberOfSignals);
            Assert.Equal(new[] { "I", "II" }, file.ChannelText);
            Assert.Equal(new[] { -1.0, -2, -3 }, file.Signal[1]);
            Assert.Equal(0, file.SelectedChannel);

            var waveform = new WaveformDatabaseHECG100();
            waveform.LoadFromMivoZa(file);
            Assert.Equal(250, waveform.SampleRate);
            Assert.Equal(3, waveform.Size);
            // GetChannel0 takes the first column, 1, 2.5 and 3, from the selected channel 0.
            Assert.Equal(new[] { 1.0, 2.5, 3 }, waveform.GetChannel0);
        }

        [Fact]
        public void AShortFileIsPaddedToTheDeclaredCount()
        {
            var file = new WaveformDatabaseMivoZa(TestCard.WriteText("100\n5\n2\nI,II\n1,2\n3,4\n"));

            Assert.True(file.IsValid);
            // Only two of the five declared rows exist, so the last three samples of each channel
            // are zeros.
            Assert.Equal(new[] { 1.0, 3, 0, 0, 0 }, file.Signal[0]);
            Assert.Equal(new[] { 2.0, 4, 0, 0, 0 }, file.Signal[1]);
        }

        [Fact]
        public void AHeaderWithNoRowsHoldsNoSamples()
        {
            var file = new WaveformDatabaseMivoZa();
            string path = TestCard.WriteText("100\n5\n2\nI,II\n");

            // LoadFile reports false when no rows follow, yet the header still counts as valid and
            // the signals stay null.
            Assert.False(file.LoadFile(path));
            Assert.True(file.IsValid);
            Assert.Null(file.Signal[0]);

            var waveform = new WaveformDatabaseHECG100();
            waveform.LoadFromMivoZa(file);
            Assert.Equal(0, waveform.Size);
            Assert.Null(waveform.GetChannel0);
        }

        [Fact]
        public void OtherFilesAreNotValid()
        {
            Assert.False(new WaveformDatabaseMivoZa(TestCard.WriteText("not a waveform\n")).IsValid);
            Assert.False(new WaveformDatabaseMivoZa(TestCard.WriteText("100\n5\n")).IsValid);
            // The row "x" is not a number, which makes the whole file invalid.
            Assert.False(new WaveformDatabaseMivoZa(TestCard.WriteText("100\n3\n1\nI\n1\nx\n3\n")).IsValid);
            Assert.False(new WaveformDatabaseMivoZa(Path.Combine(Path.GetTempPath(), "missing.txt")).IsValid);
            Assert.False(new WaveformDatabaseMivoZa().LoadFile((StreamReader)null));
        }

        [Fact]
        public void TotalNumberOfSignalsGivesTheWindow()
        {
            var file = new WaveformDatabaseMivoZa();
            Assert.Equal(0, file.TotalNumberOfSignals);
            Assert.True(file.LoadFile(TestCard.WriteText("10\n100\n1\nI\n1\n")));

            file.StartPosition = 2;
            file.Duration = 4;
            // Rate 10 and duration 4 give 4 × 10 = 40 samples.
            Assert.Equal(40, file.TotalNumberOfSignals);
            file.Duration = 0;
            // Duration 0 means the rest of the file: 100 − 2 × 10 = 80.
            Assert.Equal(80, file.TotalNumberOfSignals);
            file.Duration = 9;
            // Duration 9 would need 90 samples but only 80 remain after the start, so it is capped
            // at 80.
            Assert.Equal(80, file.TotalNumberOfSignals);
        }
    }
}
