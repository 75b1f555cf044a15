/*
 * Declares a recorder's operations: starting and stopping webcam-frame or screen-region recording,
 * setting path, resolution, frame rate, capture region and audio device, listing microphones, and
 * monitoring microphone volume.
 */
using System;
using System.Collections.Generic;
using CmRecord.Model;

namespace CmRecord
{
    /// <summary>
    /// Define the behavior of Screen recorder
    /// </summary>
    public interface IRecordService
    {
        bool StartRecording();
        bool StartRecording(string savePath, int width, int height);
        bool InputFrame(IntPtr frame,int Width, int Height,int BitCount);
        bool SetFrameRate(int rate);
        bool SetPath(string savePath);
        bool SetResolution(int width, int height);
        bool SetMicroPhone(int indexKey);
        bool SetRecordAudio(int audioIndex);
        bool SetMultiRecordParam(Int32 layoutMode, Int32[] offsetX, Int32[] offsetY, Int32[] width, Int32[] height);
        bool StopRecording();
        bool StartRecordingScreen();
        bool StartRecordingScreen(string savePath, int left, int top, int right, int bottom);
        bool SetScreenPosition(int left, int top, int right, int bottom);

        /// <summary>
        /// Each returned IndexKey is the value that SetMicroPhone and SetRecordAudio accept.
        /// </summary>
        List<MicroPhone> GetMicroPhone();

        #region Use in Test Device
        /// <summary>
        /// The argument passed is a MicphoneVolumnEventArg, although the event is typed with plain
        /// EventArgs.
        /// </summary>
        event EventHandler OnRecordingVolumnChanged;
        bool StartGetMicroPhoneVolume(string audioName);
        #endregion
    }
}
