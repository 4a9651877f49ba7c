/*
 * Measures elapsed wall-clock time for a using block: the constructor records DateTime.Now, and
 * Dispose logs the description with the milliseconds since then under the given name.
 */
using System;

namespace ChatWpfLibrary.Domain.Util
{
    public class Timer : IDisposable
    {
        private DateTime dateTime;
        private readonly string FileName;
        private readonly string TimerDescription;
        private readonly int TimerID = -1;
        public Timer(string fileNameToLog = null, string timerDescription = null,int timerID = -1)
        {
            dateTime = DateTime.Now;
            FileName = fileNameToLog;
            TimerDescription = timerDescription;
            TimerID = timerID;
        }

        public void Dispose()
        {
            Logger.D(TimerDescription + " : " + (DateTime.Now - dateTime).TotalMilliseconds + " ms", FileName);
        }

    }
}
