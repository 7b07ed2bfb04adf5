using System.IO;
using PelbeNor;
using Xunit;

namespace ZentaRel.Tests
{
    public class ECGRawTests
    {
        [Fact]
        public void ReadsTheChosenChannelsInTheTimeWindow()
        {
            string path = TestCard.WriteText("4\n8\n3\nI,II,V1\n" +
                "1,10,100\n2,20,200\n3,30,300\n4,40,400\n5,50,500\n6,60,600\n7,70,700\n8,80,800\n9,90,900\n");
            uint samplingFrequency;

            ECGRaw.ConfigSignalChannel("V1,II");
            Assert.Equal(new double[] { 300, 30, 400, 40, 500, 50, 600, 60 },
                ECGRaw.GetWaveformRawData(RawFormat.MivoZa, path, 0.5, 1.5, out samplingFrequency));
            Assert.Equal(4u, samplingFrequency);
            Assert.Equal(new double[] { 700, 70, 800, 80 }, ECGRaw.GetWaveformRawData(RawFormat.MivoZa, path, 1.5, 9, out samplingFrequency));

            ECGRaw.ConfigSignalChannel("");
            Assert.Equal(new double[] { 1, 10, 100 }, ECGRaw.GetWaveformRawData(RawFormat.MivoZa, path, 0, 0.25, out samplingFrequency));

            ECGRaw.ConfigSignalChannel("V6");
            Assert.Null(ECGRaw.GetWaveformRawData(RawFormat.MivoZa, path, 0, 1, out samplingFrequency));
            ECGRaw.ConfigSignalChannel("II");
            Assert.Null(ECGRaw.GetWaveformRawData(RawFormat.MivoZa, Path.Combine(Path.GetTempPath(), "missing.txt"), 0, 1, out samplingFrequency));
            Assert.Null(ECGRaw.GetWaveformRawData((RawFormat)7, path, 0, 1, out samplingFrequency));
        }
    }
}
