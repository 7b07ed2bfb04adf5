using System;
using System.Runtime.InteropServices;

namespace PelbeNor
{
    /// <summary>
    /// Called by the native library when the connection to the device changes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectedCallback(IntPtr handle, [MarshalAs(UnmanagedType.I1)] bool connected);

    /// <summary>
    /// Progress of a firmware flash: a FlashStatus state and its percent (an error code in the
    /// error states).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FlashProgressCallback(int state, int percent);

    /// <summary>
    /// Progress of a file download from the device.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FileProgressCallback(IntPtr handle, int totalLength, int percent);

    /// <summary>
    /// Status codes of the native library, as it numbers them.
    /// </summary>
    public enum FlashStatus
    {
        Success = 0,
        FileOpenError,
        FileNameEmpty,
        ControlError,
        Update,
        Write,
        Verify,
        WaitReconnect,
        Completed,
        EraseError,
        UpdateError,
        VerifyError,
        ReConnectError
    }

    /// <summary>
    /// Licensed features of the device.
    /// </summary>
    public enum LicenceFeature
    {
    }

    /// <summary>
    /// Formats of raw ECG recordings that ECGRaw reads.
    /// </summary>
    public enum RawFormat
    {
        /// <summary>The waveform text format that WaveformDatabaseMivoZa reads.</summary>
        MivoZa = 0
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct MODEL_INFORMATION
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string ModelName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct HW_INFORMATION
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string HWVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string FWVersion;
    }
}
