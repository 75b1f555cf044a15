using System;
using System.IO;
using System.Threading;
using CmRecord.Implemente;
using CmRecord.Model;

namespace CmRecord.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            IRecordService recorder = new Record_Scn();
            foreach (MicroPhone microPhone in recorder.GetMicroPhone())
            {
                Console.WriteLine(microPhone.IndexKey + ": " + microPhone.Name);
            }

            // Level test on the microphone named in the first argument, until StopRecording.
            recorder.OnRecordingVolumnChanged += (sender, e) => Console.WriteLine("Level: " + ((MicphoneVolumnEventArg)e).Volumn);
            // An unmatched name makes StartGetMicroPhoneVolume return false; levels then arrive
            // through OnRecordingVolumnChanged until StopRecording.
            recorder.StartGetMicroPhoneVolume(args.Length > 0 ? args[0] : String.Empty);
            // Leaves the level test a moment to raise events before the recording starts.
            Thread.Sleep(100);

            recorder.SetPath(Path.Combine(Path.GetTempPath(), "CmRecord"));
            // Left, top, right and bottom coordinates, so this region is 640 by 480.
            recorder.SetScreenPosition(0, 0, 640, 480);
            bool began = recorder.StartRecordingScreen();
            Console.WriteLine(began ? "Screen recording began." : "Screen recording did not begin.");
            // Ends both the level test and the screen recording.
            recorder.StopRecording();
        }
    }
}
