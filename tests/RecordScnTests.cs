using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CmRecord.Implemente;
using Xunit;

namespace CmRecord.Tests
{
    /// <summary>
    /// Record_Scn's state is static, so all its tests stay in this one class and run one by one,
    /// on the devices that tests.runsettings sets in SCNLIB_AUDIO_DEVICES.
    /// </summary>
    public class RecordScnTests
    {
        /// <summary>
        /// Looked up by name, so renaming the field in Record_Scn breaks every test that sets it.
        /// </summary>
        private static readonly FieldInfo isInit = typeof(Record_Scn).GetField("isInit", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly IRecordService recorder = new Record_Scn();

        /// <summary>
        /// The licence stays refused: recording tests begin behind its check.
        /// </summary>
        private static void BeginBehindLicence()
        {
            // Marks Record_Scn as initialised so it skips its own licence check, which fails here,
            // and ScnLib is initialised directly.
            isInit.SetValue(null, true);
            RecordScnHelper.ScnLib_Initialize();
        }

        private static string NewFolder()
        {
            // Each call makes a new folder, so no test reads another test's recording.txt.
            return Directory.CreateTempSubdirectory("CmRecord").FullName;
        }

        private static string Record(string folder)
        {
            return File.ReadAllText(Path.Combine(folder, "recording.txt"));
        }

        private string RecordScreen(string folder, int left, int top, int right, int bottom)
        {
            // The frame is input during a screen recording, where it is dropped.
            Assert.True(recorder.StartRecordingScreen(folder, left, top, right, bottom));
            recorder.InputFrame(IntPtr.Zero, 320, 240, 24);
            recorder.StopRecording();
            return Record(folder);
        }

        [Fact]
        public void GetMicroPhoneListsTheDevices()
        {
            Assert.Equal(new[] { "0 Built-in Microphone", "1 USB Headset" },
                         recorder.GetMicroPhone().Select(x => x.IndexKey + " " + x.Name));
        }

        [Fact]
        public void LevelTestReportsTheNamedMicrophone()
        {
            BeginBehindLicence();
            int level = -1;
            // The level arrives through the event, and Volatile makes the write visible to the
            // polling read.
            recorder.OnRecordingVolumnChanged += (sender, e) => Volatile.Write(ref level, ((MicphoneVolumnEventArg)e).Volumn);
            recorder.StartGetMicroPhoneVolume("USB Headset");
            // Waits up to 5000 ms for the configured level of 80.
            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref level) == 80, 5000));
            Assert.False(recorder.StartGetMicroPhoneVolume("Unknown"));
            recorder.StopRecording();
        }

        [Fact]
        public void ChosenMicrophoneIsRecorded()
        {
            BeginBehindLicence();
            string folder = NewFolder();
            recorder.SetMicroPhone(1);
            // After SetRecordAudio(0) the recording reports microphone=0.
            Assert.EndsWith("microphone=1\n", RecordScreen(folder, 0, 0, 10, 10));
            recorder.SetRecordAudio(0);
            Assert.EndsWith("microphone=0\n", RecordScreen(folder, 0, 0, 10, 10));
        }

        [Fact]
        public void SetPathCreatesTheFolder()
        {
            string folder = Path.Combine(NewFolder(), "out");
            Assert.True(recorder.SetPath(folder));
            Assert.True(Directory.Exists(folder));
            string file = Path.Combine(folder, "file");
            File.WriteAllText(file, "");
            // A file in the path makes directory creation fail, and SetPath throws rather than
            // returning false.
            Exception e = Assert.Throws<Exception>(() => recorder.SetPath(Path.Combine(file, "sub")));
            Assert.StartsWith("Create Directory Fail...", e.Message);
        }

        [Fact]
        public void WebcamRecordingTakesTheFrames()
        {
            BeginBehindLicence();
            string folder = NewFolder();
            Assert.True(recorder.StartRecording(folder, 320, 240));
            for (int i = 0; i < 3; i++)
            {
                recorder.InputFrame(IntPtr.Zero, 320, 240, 24);
            }
            recorder.StopRecording();
            // Every frame input during a webcam recording is counted.
            Assert.Matches("^webcam=1 size=320x240 .* frames=3 ", Record(folder));
        }

        [Fact]
        public void ScreenRecordingTakesTheRegionAndDropsFrames()
        {
            BeginBehindLicence();
            // A webcam recording runs first, so the check shows webcam mode and frames are not
            // carried into the screen recording.
            Assert.True(recorder.StartRecording(NewFolder(), 320, 240));
            recorder.StopRecording();
            Assert.Matches("^webcam=0 .* region=10,20,330,260 .* frames=0 ", RecordScreen(NewFolder(), 10, 20, 330, 260));
        }

        [Fact]
        public void StartRecordingUsesTheSetters()
        {
            BeginBehindLicence();
            // Screen mode is set first, so StartRecording must switch back to webcam mode itself.
            RecordScreen(NewFolder(), 0, 0, 10, 10);
            string folder = NewFolder();
            recorder.SetPath(folder);
            recorder.SetResolution(640, 360);
            recorder.SetFrameRate(20);
            Assert.True(recorder.StartRecording());
            recorder.InputFrame(IntPtr.Zero, 640, 360, 24);
            recorder.StopRecording();
            Assert.Matches("^webcam=1 size=640x360 .* fps=20 frames=1 ", Record(folder));
        }

        [Fact]
        public void StartRecordingScreenUsesTheSetters()
        {
            BeginBehindLicence();
            Assert.True(recorder.StartRecording(NewFolder(), 320, 240));
            recorder.StopRecording();
            string folder = NewFolder();
            recorder.SetPath(folder);
            recorder.SetScreenPosition(5, 6, 105, 106);
            recorder.SetFrameRate(25);
            Assert.True(recorder.StartRecordingScreen());
            recorder.StopRecording();
            Assert.Matches("^webcam=0 .* region=5,6,105,106 fps=25 ", Record(folder));
        }

        [Fact]
        public void SetFrameRateReachesAStartWithAPath()
        {
            BeginBehindLicence();
            // The rate is set before a start that takes a path, and it still applies.
            recorder.SetFrameRate(15);
            Assert.Contains(" fps=15 ", RecordScreen(NewFolder(), 0, 0, 10, 10));
        }

        [Fact]
        public void LicenceIsRefused()
        {
            isInit.SetValue(null, false);
            // With the licence refused, GetMicroPhone leaves isInit false.
            recorder.GetMicroPhone();
            Assert.False((bool)isInit.GetValue(null));
        }
    }
}
