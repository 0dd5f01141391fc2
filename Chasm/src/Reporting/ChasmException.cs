using System;

namespace Chasm.Reporting
{
    /// <summary>
    /// Crash report that NetSystem.ReportError builds and SendInformation posts as JSON. Savedata
    /// and ScreenShot are base64 and stay null when no room was loaded.
    /// </summary>
    public class ChasmException
    {
        public string Message;
        public PlatformID OS;
        public string Stacktrace;
        public string Comments;
        public string Email;
        public string Build;
        public string RoomId;
        public string Savedata;
        public string ScreenShot;
    }
}
