using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CmRecord.Implemente
{
    /// <summary>
    /// P/Invoke declarations of the native ScnLib functions that Record_Scn calls.
    /// </summary>
    public static class RecordScnHelper
    {
        /// <summary>
        /// Given without extension or prefix, so each platform's own file name for the library is
        /// resolved.
        /// </summary>
        private const string ScnLib = "ScnLib";

        /// <summary>
        /// Loads ScnLib (ScnLib.dll on Windows, libScnLib.so elsewhere) from beside this assembly;
        /// throws when it is absent.
        /// </summary>
        public static void LoadScnLibrary()
        {
            // NativeLibrary.Load throws DllNotFoundException when no file is found.
            NativeLibrary.Load(ScnLib, typeof(RecordScnHelper).Assembly, DllImportSearchPath.AssemblyDirectory);
        }

        /// <summary>
        /// A bool return marshals as a four-byte BOOL by default, as do the bool parameters below.
        /// </summary>
        [DllImport(ScnLib)]
        public static extern bool ScnLib_CheckComponents();
        /// <summary>
        /// CharSet.Unicode passes the strings as UTF-16, which the W-suffixed functions take.
        /// </summary>
        [DllImport(ScnLib, CharSet = CharSet.Unicode)]
        public static extern bool ScnLib_SetLicenseW(string name, string email, string key);
        [DllImport(ScnLib)]
        public static extern void ScnLib_Initialize();
        [DllImport(ScnLib)]
        public static extern void ScnLib_SetAudioBitrate(Int32 bitrate);
        [DllImport(ScnLib)]
        public static extern Int32 ScnLib_GetAudioSourceDeviceCount(bool source);
        /// <summary>
        /// ScnLib writes the device name into the buffer, so the caller sets its capacity
        /// beforehand.
        /// </summary>
        [DllImport(ScnLib, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_GetAudioSourceDeviceW(bool source, Int32 index, StringBuilder name);
        [DllImport(ScnLib)]
        public static extern void ScnLib_SelectAudioSourceDevice(bool source, Int32 index);
        [DllImport(ScnLib)]
        public static extern void ScnLib_RecordAudioSource(bool source, bool enable);
        [DllImport(ScnLib)]
        public static extern void ScnLib_MonitorVolumeLevel(bool enable);
        [DllImport(ScnLib)]
        public static extern Int32 ScnLib_GetAudioSourceVolumeLevel(bool source);
        [DllImport(ScnLib)]
        public static extern bool ScnLib_IsRecording();
        [DllImport(ScnLib)]
        public static extern void ScnLib_InputWebcamFrame(IntPtr frame, Int32 width, Int32 height, Int32 bitCount);
        [DllImport(ScnLib)]
        public static extern void ScnLib_SetVideoFrameRate(double rate);
        [DllImport(ScnLib, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_SetVideoPathW(string path);
        [DllImport(ScnLib)]
        public static extern void ScnLib_SetVideoResolution(Int32 width, Int32 height);
        [DllImport(ScnLib)]
        public static extern void ScnLib_SetVideoQuality(Int32 quality);
        [DllImport(ScnLib)]
        public static extern void ScnLib_RecordWebcamOnly(bool enable);
        [DllImport(ScnLib)]
        public static extern void ScnLib_SetWebcamDirection(bool flip, bool mirror);
        /// <summary>
        /// Edges, not a size: the region 10,20,330,260 covers 320 by 240.
        /// </summary>
        [DllImport(ScnLib)]
        public static extern void ScnLib_SetCaptureRegion(Int32 left, Int32 top, Int32 right, Int32 bottom);
        [DllImport(ScnLib)]
        public static extern bool ScnLib_StartRecording();
        [DllImport(ScnLib)]
        public static extern void ScnLib_StopRecording();
    }
}
