/*
 * Implements the recorder by forwarding settings and start/stop calls to native functions on
 * RecordScnHelper. A one-time, lock-guarded setup loads the library, checks components, applies a
 * license and sets the audio bitrate. Its success flag and the current record type are static, so
 * every instance shares them. Each instance owns a background worker that polls the selected audio
 * source's volume and raises OnRecordingVolumnChanged until StopRecording cancels it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using CmRecord.Model;
using System.IO;

namespace CmRecord.Implemente
{
    public class Record_Scn : IRecordService
    {
        /// <summary>
        /// This is set only after the license call succeeds, so a failed setup leaves it false and
        /// the next call retries.
        /// </summary>
        private static bool isInit = false;
        private static object initLockObject = new object();
        private static List<MicroPhone> microPhone = new List<MicroPhone>();
        /// <summary>
        /// Because this is static, the latest start on any instance decides whether InputFrame
        /// forwards frames.
        /// </summary>
        private static RecordType _recordType = RecordType.Video;
        BackgroundWorker getMicrophoneVolume;
        int recordWidth = 0;
        int recordHeight = 0;
        string recordFilePath = String.Empty;
        /// <summary>
        /// The overloaded start methods apply this value, so it stays 30 unless SetFrameRate was
        /// called.
        /// </summary>
        double recordRate = 30.0;
        /// <summary>
        /// CancelAsync in StopRecording would throw InvalidOperationException without cancellation
        /// support.
        /// </summary>
        public Record_Scn()
        {
            getMicrophoneVolume = new BackgroundWorker();
            getMicrophoneVolume.WorkerSupportsCancellation = true;
            getMicrophoneVolume.DoWork += new DoWorkEventHandler(GetMicrophoneVolume_DoWork);
        }


        #region IRecordService Members

        /// <summary>
        /// The library is loaded first so the device query can run. Each device's position i
        /// becomes its IndexKey; for example, two devices give 0 and 1.
        /// </summary>
        List<MicroPhone> IRecordService.GetMicroPhone()
        {
            List<MicroPhone> microPhones = new List<MicroPhone>();
            InitializeRecord();
            Int32 audioCount = RecordScnHelper.ScnLib_GetAudioSourceDeviceCount(false);
            for (int i = 0; i < audioCount; i++)
            {
                StringBuilder sb = new StringBuilder(300);
                RecordScnHelper.ScnLib_GetAudioSourceDeviceW(false, i, sb);
                microPhones.Add(new MicroPhone { IndexKey = i, Name = sb.ToString() });
            }
            return microPhones;
        }

        /// <summary>
        /// A frame is forwarded only when setup succeeded, a native recording is active and the
        /// last start was a webcam start. Otherwise the frame is dropped, and true is returned
        /// either way.
        /// </summary>
        bool IRecordService.InputFrame(IntPtr frame, int width, int height, int bitCount)
        {
            if (isInit && RecordScnHelper.ScnLib_IsRecording() && _recordType == RecordType.Video)
            {
                RecordScnHelper.ScnLib_InputWebcamFrame(frame, width, height, bitCount);
            }
            return true;
        }

        bool IRecordService.SetFrameRate(int rate)
        {
            recordRate = rate;
            RecordScnHelper.ScnLib_SetVideoFrameRate(rate);
            return true;
        }

        /// <summary>
        /// This makes the same three calls as SetRecordAudio, ending by selecting the device at
        /// indexKey from the GetMicroPhone enumeration.
        /// </summary>
        bool IRecordService.SetMicroPhone(int indexKey)
        {
            RecordScnHelper.ScnLib_RecordAudioSource(true, false);
            RecordScnHelper.ScnLib_RecordAudioSource(false, true);
            RecordScnHelper.ScnLib_SelectAudioSourceDevice(false, indexKey);
            return true;
        }

        bool IRecordService.SetMultiRecordParam(int layoutMode, int[] offsetX, int[] offsetY, int[] width, int[] height)
        {
            return false;
        }

        /// <summary>
        /// savePath is treated as a directory and created if absent. A creation failure is rethrown
        /// as a plain Exception carrying the original message, and then neither the field nor the
        /// native path changes.
        /// </summary>
        bool IRecordService.SetPath(string savePath)
        {
            try
            {
                if (!Directory.Exists(savePath))
                {
                    Directory.CreateDirectory(savePath);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Create Directory Fail..." + e.Message);
            }
            recordFilePath = savePath;
            RecordScnHelper.ScnLib_SetVideoPathW(savePath);
            return true;
        }

        bool IRecordService.SetRecordAudio(int audioIndex)
        {
            RecordScnHelper.ScnLib_RecordAudioSource(true, false);
            RecordScnHelper.ScnLib_RecordAudioSource(false, true);
            RecordScnHelper.ScnLib_SelectAudioSourceDevice(false, audioIndex);
            return true;
        }


        bool IRecordService.SetResolution(int width, int height)
        {
            recordWidth = width;
            recordHeight = height;
            RecordScnHelper.ScnLib_SetVideoResolution(width, height);
            return true;
        }

        bool IRecordService.SetScreenPosition(int left, int top, int right, int bottom)
        {
            RecordScnHelper.ScnLib_SetCaptureRegion(left, top, right, bottom);
            return true;
        }

        /// <summary>
        /// No settings are applied here, so earlier setter calls decide path, resolution and rate.
        /// The volume worker starts whatever the native start returns.
        /// </summary>
        bool IRecordService.StartRecording()
        {
            _recordType = RecordType.Video;
            bool value = false;
            InitializeRecord();
            RecordScnHelper.ScnLib_RecordWebcamOnly(true);
            value = RecordScnHelper.ScnLib_StartRecording();
            // RunWorkerAsync throws when the worker is already running, so an active poll is left
            // in place.
            if (!getMicrophoneVolume.IsBusy)
            {
                getMicrophoneVolume.RunWorkerAsync();
            }
            return value;
        }
        /// <summary>
        /// Path, resolution, a fixed quality value and the stored recordRate are applied before the
        /// start. The path goes straight to the native call, so no directory is created here.
        /// </summary>
        bool IRecordService.StartRecording(string savePath, int width, int height)
        {
            _recordType = RecordType.Video;
            bool value = false;
            InitializeRecord();
            RecordScnHelper.ScnLib_SetVideoPathW(savePath);
            RecordScnHelper.ScnLib_SetVideoResolution(width, height);
            RecordScnHelper.ScnLib_SetVideoQuality(26);
            RecordScnHelper.ScnLib_SetVideoFrameRate(recordRate);
            RecordScnHelper.ScnLib_RecordWebcamOnly(true);
            RecordScnHelper.ScnLib_SetWebcamDirection(false, true);
            value = RecordScnHelper.ScnLib_StartRecording();
            if (!getMicrophoneVolume.IsBusy)
            {
                getMicrophoneVolume.RunWorkerAsync();
            }
            return value;
        }


        /// <summary>
        /// Webcam-only mode is switched off, and the volume worker starts only when the native
        /// start returns true.
        /// </summary>
        bool IRecordService.StartRecordingScreen()
        {
            _recordType = RecordType.Screen;
            bool ret = false;
            InitializeRecord();
            RecordScnHelper.ScnLib_RecordWebcamOnly(false);
            ret = RecordScnHelper.ScnLib_StartRecording();
            if (ret)
            {
                if (!getMicrophoneVolume.IsBusy)
                {
                    getMicrophoneVolume.RunWorkerAsync();
                }
            }
            return ret;
        }

        /// <summary>
        /// The sequence matches the webcam overload but uses a different fixed quality and the four
        /// capture edges, and sets no resolution.
        /// </summary>
        bool IRecordService.StartRecordingScreen(string savePath, int left, int top, int right, int bottom)
        {
            _recordType = RecordType.Screen;
            bool value = false;
            InitializeRecord();
            RecordScnHelper.ScnLib_SetVideoPathW(savePath);
            RecordScnHelper.ScnLib_SetVideoQuality(28);
            RecordScnHelper.ScnLib_SetVideoFrameRate(recordRate);
            RecordScnHelper.ScnLib_SetCaptureRegion(left, top, right, bottom);
            RecordScnHelper.ScnLib_RecordWebcamOnly(false);
            value = RecordScnHelper.ScnLib_StartRecording();
            if (value)
            {
                if (!getMicrophoneVolume.IsBusy)
                {
                    getMicrophoneVolume.RunWorkerAsync();
                }
            }
            return value;
        }

        /// <summary>
        /// Cancellation is only requested: the worker checks CancellationPending at its next loop
        /// test, so one more volume event can arrive about 30 ms later.
        /// </summary>
        bool IRecordService.StopRecording()
        {
            if (getMicrophoneVolume.IsBusy)
            {
                getMicrophoneVolume.CancelAsync();
            }
            // Before initialization there is no native state to stop.
            if (isInit)
            {
                RecordScnHelper.ScnLib_StopRecording();
            }
            return true;
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once setup has succeeded, and the
        /// inner test stops a thread that waited on the lock from repeating setup. If the component
        /// check or license call returns false, isInit stays false and the whole sequence runs
        /// again on the next call.
        /// </summary>
        private void InitializeRecord()
        {
            if (!isInit)
            {
                lock (initLockObject)
                {
                    if (!isInit)
                    {
                        RecordScnHelper.LoadScnLibrary();
                        var isOk = RecordScnHelper.ScnLib_CheckComponents();
                        if (isOk)
                        {
                            var b = RecordScnHelper.ScnLib_SetLicenseW("Example Licensee", "licensee@company.example",
                                                                       "YOUR-LICENSE-KEY");
                            if (b)
                            {
                                RecordScnHelper.ScnLib_Initialize();
                                RecordScnHelper.ScnLib_SetAudioBitrate(64);
                                isInit = true;
                            }
                        }
                    }
                }
            }
        }

        private enum RecordType
        {
            Video,
            Screen
        }
        #endregion



        #region IRecordService Members


        /// <summary>
        /// Monitoring is enabled and the audio sources are set as SetRecordAudio does. The first
        /// device whose Name exactly equals audioName is then selected; for example, devices "A"
        /// and "B" with audioName "B" give index 1. When no name matches, false is returned without
        /// starting the worker.
        /// </summary>
        bool IRecordService.StartGetMicroPhoneVolume(string audioName)
        {
            InitializeRecord();
            RecordScnHelper.ScnLib_MonitorVolumeLevel(true);
            RecordScnHelper.ScnLib_RecordAudioSource(true, false);
            RecordScnHelper.ScnLib_RecordAudioSource(false, true);
            List<MicroPhone> microPhones = new List<MicroPhone>();

            Int32 audioCount = RecordScnHelper.ScnLib_GetAudioSourceDeviceCount(false);
            for (int i = 0; i < audioCount; i++)
            {
                StringBuilder sb = new StringBuilder(300);
                RecordScnHelper.ScnLib_GetAudioSourceDeviceW(false, i, sb);
                microPhones.Add(new MicroPhone { IndexKey = i, Name = sb.ToString() });
            }
            // An unmatched name gives FirstOrDefault null, and IndexOf(null) gives -1: no device.
            Int32 index = microPhones.IndexOf(microPhones.FirstOrDefault(x => x.Name == audioName));
            if (index < 0)
            {
                return false;
            }
            RecordScnHelper.ScnLib_SelectAudioSourceDevice(false, index);
            if (!getMicrophoneVolume.IsBusy)
            {
                getMicrophoneVolume.RunWorkerAsync();
            }
            return true;
        }

        /// <summary>
        /// This runs on a thread-pool thread, so handlers are called off the caller's thread. Each
        /// pass reads the level and then sleeps 30 ms, giving roughly 33 events per second until
        /// cancellation.
        /// </summary>
        void GetMicrophoneVolume_DoWork(object sender, DoWorkEventArgs e)
        {
            while (!getMicrophoneVolume.CancellationPending)
            {
                Int32 volume = RecordScnHelper.ScnLib_GetAudioSourceVolumeLevel(false);
                // The delegate is copied before the test, so an unsubscribe between the test and
                // the call cannot leave it null.
                EventHandler handler = OnRecordingVolumnChanged;
                if (handler != null)
                    handler(this, new MicphoneVolumnEventArg { Volumn = volume });
                System.Threading.Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Subscribers cast the EventArgs to MicphoneVolumnEventArg to read Volumn.
        /// </summary>
        public event EventHandler OnRecordingVolumnChanged;

        #endregion
    }
}
