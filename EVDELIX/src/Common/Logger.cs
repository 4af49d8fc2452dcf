/*
 * Buffers timestamped log messages and appends them to one text file per day, and separately sends
 * printable values to output tabs. Every logging call builds a LogMessage and passes it to AddLog.
 * Error and License messages are written at once, as is every message in realtime mode. Other
 * messages wait in a queue until it reaches QueueSize, the date changes, or the timer fires every
 * MaxLogAge seconds. The queue is emptied under msgLocker, and the file is written under a static
 * lock, so entries are appended in the order they are dequeued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using System.Timers;
using NinjaTrader.NinjaScript;
using NinjaTrader.Code;
using EVDELIX.Common;
using EVDELIX.Util;

namespace EVDELIX.Common
{
    /// <summary>
    /// Process-wide logger reached through Instance, which creates it on first use; Start arms the
    /// flush timer and Stop flushes the queue and releases it.
    /// </summary>
    internal class Logger
    {
        //Singleton Object
        private static Logger instance = null;

        /// <summary>
        /// Guards the queue and queue-size changes; it is taken again inside FlushLog, which works
        /// because Monitor locks are re-entrant on the same thread.
        /// </summary>
        private object msgLocker;
        /// <summary>
        /// Static, so every append to a log file is serialized, whichever caller writes it.
        /// </summary>
        private static object fileLocker = new object();
        private bool realtime;
        /// <summary>
        /// Pending non-urgent messages; Stop sets it to null, and AddLog then drops queued-type
        /// messages until Start creates it again.
        /// </summary>
        private ConcurrentQueue<LogMessage> logQueue;

        private int queueSize;
        private int maxLogAge;
        private Timer timer;
        /// <summary>
        /// Day of the last flush, compared in AddLog to spot a date change.
        /// </summary>
        private DateTime lastDate;

        public static Logger Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (instance == null)
                    instance = new Logger();

                return instance;
            }
        }
        public bool Realtime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return realtime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Setting the current value again does nothing, so a redundant assignment never
                // rebuilds the timer.
                if (value == realtime)
                    return;

                // The flush has to run before realtime becomes true, because FlushLog returns at
                // once in realtime mode and the queued messages would stay unwritten.
                if (value)
                {
                    lock (msgLocker)
                    {
                        FlushLog();
                    }
                }

                realtime = value;
                // Disposes the timer when entering realtime mode, or creates it again when leaving
                // it.
                UpdateTimer();
            }
        }
        public int QueueSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return queueSize;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Zero, negative or unchanged sizes are ignored; the current queue is written out
                // before the new limit applies, so the new size is never checked against a backlog
                // collected under the old one.
                if (value <= 0 || value == queueSize)
                    return;

                lock (msgLocker)
                {
                    FlushLog();

                    queueSize = value;
                }
            }
        }
        public int MaxLogAge
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return maxLogAge;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Non-positive ages are ignored; an accepted value becomes the timer period in
                // seconds, for example 5 gives 5000 ms.
                if (value <= 0 || value == maxLogAge)
                    return;

                maxLogAge = value;
                UpdateTimer();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Logger() : base()
        {
            msgLocker = new object();
            logQueue = new ConcurrentQueue<LogMessage>();

            // Defaults: flush after 50 queued messages or every 5 seconds, whichever comes first.
            queueSize = 50;
            maxLogAge = 5;
            lastDate = DateTime.Now.Date;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Start()
        {
            // Builds the queue again after a Stop, so the logger can be restarted.
            if (logQueue == null)
                logQueue = new ConcurrentQueue<LogMessage>();

            UpdateTimer();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Stop()
        {
            // The handler is detached before disposal so that no further timer tick calls
            // FlushLog.
            if (timer != null)
            {
                timer.Elapsed -= OnTimer;
                timer.Stop();
                timer.Dispose();
            }

            // Writes out whatever is still queued before the queue reference is cleared.
            FlushLog();

            logQueue = null;
            timer = null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateTimer()
        {
            // In realtime mode each message is written straight away, so no periodic flush is
            // needed.
            if (Realtime)
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Dispose();
                }

                timer = null;
                return;
            }

            if (timer == null)
            {
                // With AutoReset the timer keeps firing every maxLogAge seconds and is not a
                // one-shot.
                timer = new Timer(maxLogAge * 1000);

                timer.AutoReset = true;
                timer.Elapsed += OnTimer;
                timer.Start();
            }
            else
            {
                // Stopping and restarting the timer makes the next tick one full new interval
                // away.
                timer.Stop();
                timer.Interval = maxLogAge * 1000;
                timer.Start();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTimer(Object sender, ElapsedEventArgs e)
        {
            FlushLog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddLog(MessageType type, string message, string source = "", Exception exception = null, string debugData = "")
        {
            LogMessage msg = new LogMessage(type, message, source, exception, debugData);

            // Errors and License messages bypass the queue; the earlier messages are flushed first
            // so they appear in the file before the urgent entry.
            if (type == MessageType.Error || type == MessageType.License)
            {
                FlushLog();
                WriteToFile(msg);
                return;
            }

            // When the date has passed lastDate, queued messages are written out before the new
            // one is handled, and the flush resets lastDate.
            DateTime CurrentDate = DateTime.Now.Date;
            if (CurrentDate > lastDate)
                FlushLog();

            if (realtime)
            {
                WriteToFile(msg);
                return;
            }

            // Monitor.Enter with a ref flag means Exit runs only if the lock was really taken,
            // even if Enter is interrupted.
            object msgLocker = this.msgLocker;

            bool gotLock1 = false;
            try
            {
                System.Threading.Monitor.Enter(msgLocker, ref gotLock1);

                if (logQueue == null)
                    return;

                logQueue.Enqueue(msg);

                // Reaching the limit flushes while the lock is still held; for example, the 50th
                // message with default settings triggers a write of all 50.
                if (logQueue.Count >= QueueSize)
                    FlushLog();
            }
            finally
            {
                if (gotLock1)
                    System.Threading.Monitor.Exit(msgLocker);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LogAndError(string source, string message, Exception exception, string debugData = "")
        {
            Log(source, message);
            Error(source, exception, debugData);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Log(string message)
        {
            AddLog(MessageType.Log, message);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Log(string source, string message)
        {
            AddLog(MessageType.Log, message, source);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Warning(string message)
        {
            AddLog(MessageType.Warning, message);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Warning(string source, string message)
        {
            AddLog(MessageType.Warning, message, source);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Debug(string message, Features.FeatureDetail featureDetail = Features.FeatureDetail.None)
        {
            // Debug entries are kept only when the DebugLog feature setting includes the requested
            // detail level.
            if (!Features.Instance.DebugLog.HasDetail(featureDetail))
                return;

            AddLog(MessageType.Debug, message);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Debug(string source, string message, Features.FeatureDetail featureDetail = Features.FeatureDetail.None)
        {
            if (!Features.Instance.DebugLog.HasDetail(featureDetail))
                return;

            AddLog(MessageType.Debug, message, source);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(string message, Exception exception = null)
        {
            AddLog(MessageType.Error, message, "", exception);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(string source, string message)
        {
            AddLog(MessageType.Error, message, source);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(string source, Exception exception, string debugData = "")
        {
            AddLog(MessageType.Error, "", source, exception, debugData);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Print(object value, PrintTo tabToPrint = PrintTo.OutputTab1, bool clean = false)
        {
            // A clean print resets the target tab before the new text is sent.
            if (clean)
                Output.Reset(tabToPrint);

            // A null value is shown as the marker ~Null~ and never throws.
            string v = value != null ? value.ToString() : "~Null~";

            Output.Process(v, tabToPrint);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DebugPrint(object value, Features.FeatureDetail featureDetail = Features.FeatureDetail.None, PrintTo tabToPrint = PrintTo.OutputTab1, bool clean = false)
        {
            // Printing is gated by the DebugPrint setting, which is separate from the DebugLog
            // setting.
            if (!Features.Instance.DebugPrint.HasDetail(featureDetail))
                return;

            Print(value, tabToPrint, clean);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DebugAndPrint(string message, Features.FeatureDetail featureDetail = Features.FeatureDetail.None, PrintTo tabToPrint = PrintTo.OutputTab1, bool clean = false)
        {
            // Each half checks its own feature setting, so a message can be printed without being
            // logged, or logged without being printed.
            DebugPrint(message, featureDetail, tabToPrint, clean);
            Debug(message, featureDetail);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DebugAndPrint(string source, string message, Features.FeatureDetail featureDetail = Features.FeatureDetail.None, PrintTo tabToPrint = PrintTo.OutputTab1, bool clean = false)
        {
            DebugPrint(message, featureDetail, tabToPrint, clean);
            Debug(source, message, featureDetail);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteToFile(LogMessage msg)
        {
            if (msg == null)
                return;

            // The file name comes from the message's own date and not from the current day, so a
            // message queued just before midnight still goes into that day's file, for example
            // MarketProfitPack_<yyyy-MM-dd>.txt.
            string Filename = VariousUtil.GetPath(Constants.Path_Log, string.Format("{0}_{1}.txt", "MarketProfitPack", msg.Date));

            lock (fileLocker)
            {
                try
                {
                    // Append mode creates the file if it is missing; FileShare.Read lets other
                    // readers open the file while it is being written.
                    using (FileStream fileStream = File.Open(Filename, FileMode.Append, FileAccess.Write, FileShare.Read))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(fileStream))
                        {
                            streamWriter.Write(msg.TextToLog);
                            streamWriter.Close();
                        }
                        fileStream.Close();
                    }
                }
                catch
                { }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FlushLog()
        {
            // In realtime mode nothing is queued, so there is nothing to flush.
            if (Realtime)
                return;

            object msgLocker = this.msgLocker;

            bool gotLock1 = false;
            try
            {
                System.Threading.Monitor.Enter(msgLocker, ref gotLock1);

                try
                {
                    // TryDequeue can fail without throwing, so the loop tests Count again and does
                    // not assume that every pass removes a message.
                    while (logQueue.Count > 0)
                    {
                        LogMessage msg;
                        if (logQueue.TryDequeue(out msg))
                        {
                            WriteToFile(msg);
                        }
                    }

                    return;
                }
                catch
                { return; }
                finally
                {
                    // lastDate is updated in finally, so it advances even if writing is cut short
                    // by an exception.
                    lastDate = DateTime.Now.Date;
                }
            }
            finally
            {
                if (gotLock1)
                    System.Threading.Monitor.Exit(msgLocker);
            }
        }
        private enum MessageType
        {
            Debug,
            Log,
            Warning,
            Error,
            License
        }

        /// <summary>
        /// Snapshot of one entry, with the date and time taken when it is built, so a delayed flush
        /// still shows the time the event occurred.
        /// </summary>
        private class LogMessage
        {
            public MessageType Type { get; private set; }
            public string Source { get; private set; }
            public string Message { get; private set; }
            public string Date { get; private set; }
            public string Time { get; private set; }
            public Exception Exception { get; private set; }
            public string DebugData { get; private set; }

            public string TextToLog
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    string newLine = Environment.NewLine;
                    string sType;
                    string sMessage;
                    StringBuilder errors;

                    // A Log entry with no text becomes only a line break, which leaves a blank
                    // line in the file.
                    if (Type == MessageType.Log && string.IsNullOrEmpty(Message))
                        return newLine;

                    // Only Debug, Warning and Error get a bracketed tag such as [Warning]; Log and
                    // License entries have none.
                    if (Type == MessageType.Debug || Type == MessageType.Warning || Type == MessageType.Error)
                        sType = string.Format("[{0}]", Type);
                    else
                        sType = "";

                    sMessage = Message;

                    // An error with an exception is expanded to show the message, the stack trace,
                    // the Data entries, the inner exception and the debug data, each block under
                    // its own dashed header.
                    if (Type == MessageType.Error && Exception != null)
                    {
                        errors = new StringBuilder();
                        System.Collections.IEnumerator en = Exception.Data.Keys.GetEnumerator();
                        while (en.MoveNext())
                        {
                            // Each key of Exception.Data is cast to string, and the key is also
                            // used to read the value back.
                            string key = (string)en.Current;
                            errors.AppendLine(string.Format("Key_{0}: {1}", key, Exception.Data[key]));
                        }

                        sMessage = string.Format(string.Concat("{0}{1}", newLine, "-------------------------------- StackTrace{2}{3}{4}{5}"),
                                                        string.IsNullOrEmpty(sMessage) ? "" : sMessage + newLine,
                                                        Exception.Message,
                                                        Exception.StackTrace,
                                                        errors.Length > 0 ? string.Concat(newLine, "-------------------------------------- Data", newLine, errors.ToString()) : "",
                                                        Exception.InnerException != null ? string.Concat(newLine, "-------------------------------------- INNER", newLine, Exception.InnerException) : "",
                                                        string.IsNullOrEmpty(DebugData) ? "" : string.Concat(newLine, "-------------------------------------- DEBUG DATA", DebugData));
                    }

                    // Each entry starts on a new line as time, tag, source and message; for
                    // example a Warning at 14:03:07 from Chart reading x becomes 14:03:07
                    // [Warning] - Chart -x.
                    return string.Format(string.Concat(newLine, "{0} {1} - {2}{3}"),
                        Time, sType, !string.IsNullOrEmpty(Source) ? string.Format("{0} -", Source) : "", sMessage);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LogMessage(MessageType type, string message, string source = "", Exception exception = null, string debugData = "")
            {
                DateTime CurrentDateTime = DateTime.Now;

                Type = type;
                Message = message;
                // The date string drives the file name and the time string prefixes the entry;
                // both use the local clock.
                Date = CurrentDateTime.ToString("yyyy-MM-dd");
                Time = CurrentDateTime.ToString("HH:mm:ss");
                Source = source;
                Exception = exception;
                DebugData = debugData;
            }
        }

    }
}
