using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using FileSystemMain;
using ZentaRel;

namespace PelbeNor
{
    /// <summary>
    /// Wraps the native device library. The public helpers return false, empty, or an error code on
    /// a zero handle instead of calling native code.
    /// </summary>
    public class Device
    {
        public const string FileExtension = ".prd";
        const string DllFilePath = "device.wtq";

        /// <summary>
        /// Initializes the device.
        /// </summary>
        /// <param name="connectedCb">The connected callback.</param>
        /// <returns>The device handle</returns>
        [DllImport(DllFilePath, EntryPoint = "HECGInit", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Init([MarshalAs(UnmanagedType.FunctionPtr)] ConnectedCallback connectedCb);
        /// <summary>
        /// Connects the specified port number and timeout.
        /// </summary>
        /// <param name="portNumber">The COM port number.</param>
        /// <param name="millisecondsTimeout">The milliseconds timeout.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGConnect", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool Connect(UInt32 portNumber, UInt32 millisecondsTimeout);
        /// <summary>
        /// Frees the specified handle.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGFree", CallingConvention = CallingConvention.Cdecl)]
        public static extern void HECGFree(IntPtr handle);
        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="modelInfo">The model information.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGGetDeviceInformation", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGGetDeviceInformation(IntPtr handle, out MODEL_INFORMATION modelInfo);
        /// <summary>
        /// Gets the hw information.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="hwInfo">The hw information.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGGetHWInformation", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGGetHWInformation(IntPtr handle, out HW_INFORMATION hwInfo);
        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <returns>serial</returns>
        [DllImport(DllFilePath, EntryPoint = "HECGGetSerialNumber", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern IntPtr HECGGetSerialNumber(IntPtr handle);
        /// <summary>
        /// Updates the fw load file.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="file">The file path.</param>
        /// <param name="hwInfo">The hw information.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGUpdateFwLoadFile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int HECGUpdateFwLoadFile(IntPtr handle, string file, out HW_INFORMATION hwInfo);
        /// <summary>
        /// Updates the fw flash.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="cb">The cb.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGUpdateFwFlash", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HECGUpdateFwFlash(ref IntPtr handle, [MarshalAs(UnmanagedType.FunctionPtr)] FlashProgressCallback cb);
        /// <summary>
        /// Writes the license key.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="data">The data.</param>
        /// <param name="size">The size.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGWriteLicenseKey", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool HECGWriteLicenseKey(IntPtr handle, Byte[] data, int size);
        /// <summary>
        /// Checks the licence.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="feature">The feature.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGCheckLicence", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGCheckLicence(IntPtr handle, LicenceFeature feature);
        /// <summary>
        /// Gets the device ID.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <returns>device ID</returns>
        [DllImport(DllFilePath, EntryPoint = "HECGGetDeviceID", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr HECGGetDeviceID(IntPtr handle);
        /// <summary>
        /// Determines whether the device holds an SD card.
        /// </summary>
        /// <param name="handle">The handle.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGSDCardTest", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGSDCardTest(IntPtr handle);
        /// <summary>
        /// Frees the array.
        /// </summary>
        /// <param name="array">The array.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGFreeArray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeArray(IntPtr array);
        /// <summary>
        /// Initializes the map.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="data">The data.</param>
        /// <param name="size">The size.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGInitMap", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGInitMap(IntPtr handle, out IntPtr data, out int size);
        /// <summary>
        /// Adds the folder.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="path">The path.</param>
        /// <param name="length">Length of the path.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGAddFolder", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGAddFolder(IntPtr handle, IntPtr path, int length);
        /// <summary>
        /// Adds the file.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="path">The path.</param>
        /// <param name="pathLen">The path length.</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="length">The length.</param>
        /// <param name="data">The data.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGAddFile", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HECGAddFile(IntPtr handle, IntPtr path, int pathLen, int sampleRate, int length, IntPtr data);
        /// <summary>
        /// Gets the file data.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="name">The name.</param>
        /// <param name="nameLen">Len of the name.</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="length">The length.</param>
        /// <param name="data">The data.</param>
        /// <param name="cb">The cb.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGGetFileData", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGGetFileData(IntPtr handle, IntPtr name, int nameLen, out int sampleRate, out int length, out IntPtr data, [MarshalAs(UnmanagedType.FunctionPtr)] FileProgressCallback cb);
        /// <summary>
        /// Moves the item.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="type">The type.</param>
        /// <param name="oriPath">The ori path.</param>
        /// <param name="oriLen">Length of the ori.</param>
        /// <param name="newPath">The new path.</param>
        /// <param name="newLen">Length of the new.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGMoveItem", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGMoveItem(IntPtr handle, int type, IntPtr oriPath, int oriLen, IntPtr newPath, int newLen);
        /// <summary>
        /// Renames the item.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="type">The type.</param>
        /// <param name="oriPath">The ori path.</param>
        /// <param name="oriLen">Length of the ori.</param>
        /// <param name="newPath">The new path.</param>
        /// <param name="newLen">Length of the new.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGRenameItem", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGRenameItem(IntPtr handle, int type, IntPtr oriPath, int oriLen, IntPtr newPath, int newLen);
        /// <summary>
        /// Deletes /remove the item.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="type">The type.</param>
        /// <param name="fullPath">The full path.</param>
        /// <param name="length">The length.</param>
        [DllImport(DllFilePath, EntryPoint = "HECGDeleteItem", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool HECGDeleteItem(IntPtr handle, int type, IntPtr fullPath, int length);

        /// <summary>
        /// Frees the specified handle.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        public static void Free(ref IntPtr handle)
        {
            if (IntPtr.Zero == handle)
            {
                return;
            }

            Device.HECGFree(handle);
            handle = IntPtr.Zero;
        }
        /// <summary>
        /// Gets the device information.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="modelInfo">The model information.</param>
        public static bool GetDeviceInformation(IntPtr handle, out MODEL_INFORMATION modelInfo)
        {
            // On a zero handle the out structure is set to its default value so callers always
            // receive one.
            if (IntPtr.Zero == handle)
            {
                modelInfo = new MODEL_INFORMATION();
                return false;
            }
            return Device.HECGGetDeviceInformation(handle, out modelInfo);
        }
        /// <summary>
        /// Gets the hw information.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="hwInfo">The hw information.</param>
        public static bool GetHWInformation(IntPtr handle, out HW_INFORMATION hwInfo)
        {
            if (IntPtr.Zero == handle)
            {
                hwInfo = new HW_INFORMATION();
                return false;
            }
            return Device.HECGGetHWInformation(handle, out hwInfo);
        }
        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        public static string GetSerialNumber(IntPtr handle)
        {
            if (IntPtr.Zero == handle)
            {
                return "";
            }

            // The returned string is copied from native memory; the pointer itself is not freed
            // here.
            return Marshal.PtrToStringAnsi(Device.HECGGetSerialNumber(handle));
        }
        /// <summary>
        /// Updates the fw load bin file.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="file">The file path.</param>
        /// <param name="hwInfo">The hw information.</param>
        public static int UpdateFwLoadBinFile(IntPtr handle, string file, out HW_INFORMATION hwInfo)
        {
            // A missing file is reported with the same code as a file that cannot be opened,
            // without calling the device.
            if (IntPtr.Zero == handle || !File.Exists(file))
            {
                hwInfo = new HW_INFORMATION();
                return (int)FlashStatus.FileOpenError;
            }
            return HECGUpdateFwLoadFile(handle, file, out hwInfo);
        }
        /// <summary>
        /// Updates the fw flash.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="cb">The cb.</param>
        public static int UpdateFwFlash(ref IntPtr handle, [MarshalAs(UnmanagedType.FunctionPtr)] FlashProgressCallback cb)
        {
            // A null callback is refused before native code sees it, because progress is reported
            // only through the callback.
            if (null == cb)
            {
                return (int)FlashStatus.ControlError;
            }

            return Device.HECGUpdateFwFlash(ref handle, cb);
        }
        /// <summary>
        /// Writes the license key.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="data">The data.</param>
        public static bool WriteLicenseKey(IntPtr handle, Byte[] data)
        {
            if (IntPtr.Zero == handle)
            {
                return false;
            }

            // Throws if data is null; the length passed is the array length in bytes.
            return Device.HECGWriteLicenseKey(handle, data, data.Length);
        }
        /// <summary>
        /// Determines whether the specified feature is licensed.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="feature">The feature.</param>
        /// <returns>
        /// <c>true</c> if the specified feature is licensed; otherwise, <c>false</c>.
        /// </returns>
        public static bool CheckLicence(IntPtr handle, LicenceFeature feature)
        {
            if (IntPtr.Zero == handle)
            {
                return false;
            }

            return Device.HECGCheckLicence(handle, feature);
        }
        /// <summary>
        /// Gets the device ID.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <returns>deice id</returns>
        public static string GetDeviceID(IntPtr handle)
        {
            if (IntPtr.Zero == handle)
            {
                return "";
            }

            return Marshal.PtrToStringAnsi(Device.HECGGetDeviceID(handle));
        }
        /// <summary>
        /// Determines whether the device holds an SD card.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        public static bool SDCardExists(IntPtr handle)
        {
            if (IntPtr.Zero == handle)
            {
                return false;
            }

            return Device.HECGSDCardTest(handle);
        }
        /// <summary>
        /// Initializes the map.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="data">The data.</param>
        /// <param name="size">The size.</param>
        public static bool InitMap(IntPtr handle, ref Byte[] data, ref int size)
        {
            // Outputs are reset first, so a failed call leaves data null and size 0.
            data = null;
            size = 0;

            if (IntPtr.Zero == handle)
            {
                return false;
            }

            IntPtr pValues;
            if (!Device.HECGInitMap(handle, out pValues, out size))
            {
                return false;
            }

            // The native array is copied, then given back to the library through FreeArray.
            data = new Byte[size];
            Marshal.Copy(pValues, data, 0, size);

            Device.FreeArray(pValues);

            return true;
        }
        /// <summary>
        /// Strings to Hex.
        /// </summary>
        /// <param name="fullPath">The full path.</param>
        /// <param name="ptrPathHex">The PTR path hex.</param>
        /// <param name="length">The length.</param>
        private static void StringToIntPtr(string fullPath, ref IntPtr ptrPathHex, ref int length)
        {
            fullPath = fullPath.Replace(ZentaRel.FileSystem.FileSystemList.Instance.RootName, "/");
            fullPath = fullPath.Replace("\\", "/");

            Byte[] data = Encoding.ASCII.GetBytes(fullPath + "\0");
            length = data.Length;

            ptrPathHex = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, ptrPathHex, data.Length);
        }
        /// <summary>
        /// Adds the folder.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="fullPath">The full path.</param>
        public static bool AddFolder(IntPtr handle, string fullPath)
        {
            if (IntPtr.Zero == handle)
            {
                return false;
            }

            // Throws on a null path; an empty one is refused before any memory is allocated.
            if (0 == fullPath.Length)
            {
                return false;
            }

            int length = 0;
            IntPtr ptrPathHex = System.IntPtr.Zero;
            StringToIntPtr(fullPath, ref ptrPathHex, ref length);

            bool value = Device.HECGAddFolder(handle, ptrPathHex, length);
            // The path buffer is released whatever the native call answers.
            Marshal.FreeHGlobal(ptrPathHex);

            return value;
        }
        /// <summary>
        /// Adds the file.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="fullPath">The full path.</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="length">The length.</param>
        /// <param name="data">The data.</param>
        public static int AddFile(IntPtr handle, string fullPath, int sampleRate, int length, float[] data)
        {
            if (IntPtr.Zero == handle)
            {
                return -1;
            }

            // An empty name returns FileNameEmpty; any other failure returns the native status
            // code unchanged.
            if (0 == fullPath.Length)
            {
                return (int)FlashStatus.FileNameEmpty;
            }

            int pathLen = 0;
            IntPtr ptrPathHex = System.IntPtr.Zero;
            // The file extension is added here, so callers pass names without it.
            StringToIntPtr(fullPath + FileExtension, ref ptrPathHex, ref pathLen);

            // Unmanaged copy of the samples, 4 bytes each; e.g. 1000 floats take 4000 bytes. The
            // length argument is passed separately and is not checked against data.Length.
            IntPtr ptrWaveVal = Marshal.AllocHGlobal(data.Length * sizeof(float));
            Marshal.Copy(data, 0, ptrWaveVal, data.Length);

            int value = Device.HECGAddFile(handle, ptrPathHex, pathLen, sampleRate, length, ptrWaveVal);
            Marshal.FreeHGlobal(ptrWaveVal);
            Marshal.FreeHGlobal(ptrPathHex);

            return value;
        }
        /// <summary>
        /// Gets the file data.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="name">The name.</param>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="length">The length.</param>
        /// <param name="data">The data.</param>
        /// <param name="cb">The cb.</param>
        public static bool GetFileData(IntPtr handle, string name, ref int sampleRate, ref int length, ref float[] data, [MarshalAs(UnmanagedType.FunctionPtr)] FileProgressCallback cb)
        {
            if (IntPtr.Zero == handle)
            {
                return false;
            }

            IntPtr pValues;
            int nameLen = 0;
            IntPtr ptrPathHex = System.IntPtr.Zero;
            if (0 == name.Length)
            {
                return false;
            }

            // The path buffer is allocated only after the empty-name check above.
            StringToIntPtr(name + Device.FileExtension, ref ptrPathHex, ref nameLen);

            bool value = Device.HECGGetFileData(handle, ptrPathHex, nameLen, out sampleRate, out length, out pValues, cb);
            Marshal.FreeHGlobal(ptrPathHex);
            // Success with zero samples is still reported as false, and data stays as the caller
            // left it; the native array of a success is given back all the same.
            if (!value || 0 == length)
            {
                if (value)
                {
                    Device.FreeArray(pValues);
                }
                return false;
            }

            data = new float[length];
            Marshal.Copy(pValues, data, 0, length);
            Device.FreeArray(pValues);

            return value;
        }
        /// <summary>
        /// Moves the item.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="type">The type.</param>
        /// <param name="oriPath">The ori path.</param>
        /// <param name="newPath">The new path.</param>
        public static bool MoveItem(IntPtr handle, int type, string oriPath, string newPath)
        {
            if (IntPtr.Zero == handle)
            {
                return false;
            }

            string extName = "";
            // Type 1 marks a file, which gets the extension; any other type is used as a folder
            // path without it.
            if (type == (int)DataType.FILE)
            {
                extName = Device.FileExtension;
            }

            int oriLen = 0;
            IntPtr ptrOriPath = System.IntPtr.Zero;
            StringToIntPtr(oriPath + extName, ref ptrOriPath, ref oriLen);

            int newLen = 0;
            IntPtr ptrNewPath = System.IntPtr.Zero;
            StringToIntPtr(newPath + extName, ref ptrNewPath, ref newLen);

            // Both paths go to native code as null-terminated ASCII with their lengths including
            // the terminator.
            bool value = Device.HECGMoveItem(handle, type, ptrOriPath, oriLen, ptrNewPath, newLen);
            Marshal.FreeHGlobal(ptrOriPath);
            Marshal.FreeHGlobal(ptrNewPath);
            return value;
        }
        /// <summary>
        /// Renames the item.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="type">The type.</param>
        /// <param name="oriName">Name of the ori.</param>
        /// <param name="newName">Name of the new.</param>
        public static bool RenameItem(IntPtr handle, int type, string oriName, string newName)
        {
            if (IntPtr.Zero == handle)
            {
                return false;
            }

            string extName = "";
            if (type == (int)DataType.FILE)
            {
                extName = Device.FileExtension;
            }

            int oriLen = 0;
            IntPtr ptrOriPath = System.IntPtr.Zero;
            StringToIntPtr(oriName + extName, ref ptrOriPath, ref oriLen);

            int newLen = 0;
            IntPtr ptrNewPath = System.IntPtr.Zero;
            StringToIntPtr(newName + extName, ref ptrNewPath, ref newLen);

            // Names follow the same conversion as full paths, so the root name and backslashes are
            // rewritten here too.
            bool value = Device.HECGRenameItem(handle, type, ptrOriPath, oriLen, ptrNewPath, newLen);
            Marshal.FreeHGlobal(ptrOriPath);
            Marshal.FreeHGlobal(ptrNewPath);
            return value;
        }
        /// <summary>
        /// Deletes the item / remove the item.
        /// </summary>
        /// <param name="handle">The handle of the device.</param>
        /// <param name="type">The type.</param>
        /// <param name="fullPath">The full path.</param>
        public static bool DeleteItem(IntPtr handle, int type, string fullPath)
        {
            if (IntPtr.Zero == handle)
            {
                return false;
            }

            string extName = "";
            if (type == (int)DataType.FILE)
            {
                extName = Device.FileExtension;
            }

            int length = 0;
            IntPtr ptrPathHex = System.IntPtr.Zero;
            StringToIntPtr(fullPath + extName, ref ptrPathHex, ref length);

            // The type selects file or folder on the device; only type 1 has the extension
            // appended.
            bool value = Device.HECGDeleteItem(handle, type, ptrPathHex, length);
            Marshal.FreeHGlobal(ptrPathHex);

            return value;
        }
    }
    
}
