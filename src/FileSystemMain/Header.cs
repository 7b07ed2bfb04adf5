using MivoZa;

namespace FileSystemMain
{
    /// <summary>
    /// Name of a tree item and the waveform it holds.
    /// </summary>
    public class Header
    {
        public Header(string name)
        {
            Name = name;
            Waveform = new WaveformDatabaseHECG100();
        }

        public string Name { get; set; }
        public WaveformDatabaseHECG100 Waveform { get; private set; }
    }
}
