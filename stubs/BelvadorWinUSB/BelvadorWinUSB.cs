// Stand-in for the gateway's Windows USB driver access (WinUSB and SetupAPI calls). WinUSB exists only
// on Windows, so here no device interface is ever found: RendaDex then reports that no gateway is
// connected. Only the members RendaDex calls are present.
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Belvador
{
    public static class BelvadorWinUSB
    {
        /// <summary>
        /// Looks for an attached device with the given interface GUID; none can be listed here.
        /// </summary>
        public static bool FindDeviceFromGuid(Guid interfaceID, ref string devicePath)
        {
            devicePath = string.Empty;
            return false;
        }

        public static bool GetDeviceHandle(string devicePath, ref SafeFileHandle hDevice)
        {
            hDevice = null;
            if (string.IsNullOrEmpty(devicePath) || !File.Exists(devicePath))
                return false;

            try
            {
                hDevice = new FileStream(devicePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite).SafeFileHandle;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Device arrival/removal notices go to a window; there is no notice source here.
        /// </summary>
        public static bool RegisterForDeviceNotifications(string devicePath, IntPtr windowHandle, Guid interfaceID, ref IntPtr hNotification)
        {
            hNotification = IntPtr.Zero;
            return false;
        }

        /// <summary>
        /// Opens WinUSB on the device and finds its interrupt pipes; WinUSB is not available here.
        /// </summary>
        public static bool InitializeDevice(SafeFileHandle hDevice, ref IntPtr hWinUSB, ref byte pipeInID, ref byte pipeOutID)
        {
            hWinUSB = IntPtr.Zero;
            pipeInID = 0;
            pipeOutID = 0;
            return false;
        }

        public static void CloseDeviceHandle(ref IntPtr hWinUSB, ref SafeFileHandle hDevice)
        {
            hWinUSB = IntPtr.Zero;
            if (hDevice != null)
            {
                hDevice.Dispose();
                hDevice = null;
            }
        }

        /// <summary>
        /// Null means the transfer failed.
        /// </summary>
        public static byte[] InterruptTransferIn(IntPtr hWinUSB, byte pipeInID, uint bytesToRead, ref uint bytesRead)
        {
            bytesRead = 0;
            return null;
        }

        public static bool InterruptTransferOut(IntPtr hWinUSB, byte pipeOutID, byte[] buffer, uint bytesToWrite)
        {
            return false;
        }
    }
}
