using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PelbeNor
{
    /// <summary>
    /// Wraps the native raw ECG library; every buffer it returns must go back through FreeMemory.
    /// </summary>
    public class ECGRaw
    {
        const string DllFilePath = "ECGRawx86.dll";

        /// <summary>
        /// Configures the signal channels.
        /// </summary>
        /// <param name="signal">The signal channels (separated by commas)</param>
        [DllImport(DllFilePath, EntryPoint = "ECGConfigSignalChannel", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void ConfigSignalChannel(string signal);

        /// <summary>
        /// Gets the waveform raw data.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="endTime">The end time.</param>
        /// <param name="samplingFrequency">The sampling frequency.</param>
        /// <param name="dataSize">Size of the data.</param>
        [DllImport(DllFilePath, EntryPoint = "ECGGetWaveformRawData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr ECGGetWaveformRawData(RawFormat format, string filePath, double startTime, double endTime, out uint samplingFrequency, out uint dataSize);
        /// <summary>
        /// Frees the memory.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        [DllImport(DllFilePath, EntryPoint = "ECGFreeMemory", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeMemory(IntPtr buffer);

        /// <summary>
        /// Returns null when the native call gives no buffer. datasize counts doubles, not bytes.
        /// The buffer is copied into managed memory and released before returning, so the result
        /// does not depend on native memory.
        /// </summary>
        public static double[] GetWaveformRawData(RawFormat format, string filePath, double startTime, double endTime, out uint samplingFrequency)
        {
            uint datasize;
            IntPtr buffer = ECGGetWaveformRawData(format, filePath, startTime, endTime, out samplingFrequency, out datasize);
            if (buffer == IntPtr.Zero)
            {
                return null;
            }

            double[] values = new double[datasize];
            Marshal.Copy(buffer, values, 0, (int)datasize);
            
            FreeMemory(buffer);

            return values;
        }

    }
}
