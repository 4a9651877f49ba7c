/*
 * Writes timestamped debug, warning and error lines to text files in a per-user log folder, and
 * lets the UI list, clear and open those files. D, W and E all go through Core, which, under one
 * lock, appends to a dated day log and, when a name is given, also to a named CHAT file. E first
 * appends the calling stack to the message. ReadLog later parses only the CHAT files by splitting
 * each line on '|', so the line layout written by Core and the ' | ' separators added by E decide
 * what it counts and groups as errors and warnings.
 */
using ChatWpfLibrary.Connectors;
using ChatWpfLibrary.ViewModels;
using NotificationLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static ChatWpfLibrary.Connectors.DelegateClass;
using static ChatWpfLibrary.Domain.Util.IniConfigurator;
using FlowDocument = System.Windows.Documents.FlowDocument;


namespace ChatWpfLibrary.Domain.Util
{
    public static class Logger
    {
        /// <summary>
        /// Core indexes this with the level, so only the three LEVEL values are valid there; these
        /// codes are also what ReadLog compares against.
        /// </summary>
        public static readonly Dictionary<int, string> LEVEL_TEXT = new Dictionary<int, string>() {
            { (int)LEVEL.DEBUG, "DBG"},
            { (int)LEVEL.WARNING, "WRG"},
            { (int)LEVEL.ERROR, "ERR"},
        };

        public static string LOG_PATH = System.IO.Path.Combine(
                                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                        "Zallevel", "ConferenceOnCall", "LogChat");

        /// <summary>
        /// One lock for all writers, so lines from different threads don't interleave and two
        /// threads never open the same file at once. Monitor locks are re-entrant, which lets
        /// Core's catch call E on the same thread without deadlock.
        /// </summary>
        private static readonly object lockObject = new object();

        public enum LEVEL
        {
            DEBUG = 0,
            WARNING,
            ERROR
        }


        public static void D(string message, string? fileName = null)
        {
            Core(message, fileName);
        }


        public static void W(string message, string? fileName = null)
        {
            Core(message, fileName, (int)LEVEL.WARNING);
        }


        public static void E(string message, string? fileName = null)
        {
            // Frame 0 is E itself. The loop skips it because the first pass only turns str from
            // null into "", and every later caller is appended as Type.Method() followed by ' | '.
            var trace = new StackTrace();
            string str = null;
            foreach (var frame in trace.GetFrames())
            {
                if (str == null)
                {
                    str = "";
                }
                else
                {
                    str += $"{frame.GetMethod().DeclaringType}.{frame.GetMethod().Name}()" + " | ";
                }
            }

            // For message "boom" called from A.Run, this gives "boom | A.Run() | ...". ReadLog
            // later treats each piece after the message as one detail line.
            Core($"{message }" + " | " + $"{str }", fileName, (int)LEVEL.ERROR);
        }
        private static void Core(string message, string? fileName, int level = (int)LEVEL.DEBUG)
        {
            lock (lockObject)
            {
                try
                {
                    // Warnings and errors get star rules around them, in the day log only.
                    bool more_decorate = level >= (int)LEVEL.WARNING ? true : false;

                    if (fileName != null)
                    {
                        // The named file is written before the day log. If this write throws, the
                        // day log line for this call is skipped and the catch logs the exception
                        // instead.
                        using (StreamWriter writer = new StreamWriter(GetOrCreateLogFilePathWithName(fileName), true))
                        {
                            writer.WriteLine(DateTime.Now.ToString() + "| " + LEVEL_TEXT[level] + " |" + message);
                        }
                    }

                    using (StreamWriter writer = new StreamWriter(GetOrCreateLogFilePath(), true))
                    {
                        if (more_decorate) writer.WriteLine("******************************");
                        writer.WriteLine(DateTime.Now.ToString() + (more_decorate ? "   > " : "") + "| " + LEVEL_TEXT[level] + " |" + message);
                        if (more_decorate) writer.WriteLine("******************************");
                    }
                }
                catch (Exception ex)
                {
                    // the day log gets what the named log could not write; a failing day log is not logged again through itself
                    if (fileName != null)
                    {
                        E(ex.Message, null);
                        E(ex.StackTrace, null);
                    }
                }
            }
        }

        private static string GetOrCreateLogFilePath()
        {
            // Specify the path of the log file
            CheckDirectory();

            // One day log per calendar day, named ALog plus yyyyMMdd plus .txt; the first write on
            // a new day starts a new file.
            string logFilePath = LOG_PATH + "\\ALog" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            CheckLogFile(logFilePath);
            return logFilePath;
        }

        // 파일 명 넣기 -> 새로 만들기
        private static string GetOrCreateLogFilePathWithName(string fileName)
        {
            // Specify the path of the log file
            CheckDirectory();
            // A name that already starts with CHAT is used as the whole file name, so a full name
            // reported by ReadLog maps back to the same file. Any other name becomes CHAT + name +
            // yyyyMMdd, e.g. IniConfigurator gives CHATIniConfigurator followed by the date, which
            // makes one file per name per day.
            string rawText = "";


            // 우선 파일 명 만들기
            // 만약 fileName이 이미 CHAT으로 시작하면 난거임 했던거
            if (fileName.StartsWith("CHAT")) rawText = "\\" + fileName;
            // 파일 이름을 가진 것이 없다면 생성해야하니까 추가 작업들이 필요함
            else rawText = "\\CHAT" + fileName + DateTime.Now.ToString("yyyyMMdd");

            var logFilePath = LOG_PATH + rawText + ".txt";
            CheckLogFile(logFilePath);

            return logFilePath;
        }

        private static void CheckDirectory()
        {
            if (!Directory.Exists(LOG_PATH))
            {
                Directory.CreateDirectory(LOG_PATH);
            }
        }
        private static void CheckLogFile(string logFilePath)
        {
            // Check if the log file already exists for the current date
            // If it doesn't exist, create a new log file
            if (!File.Exists(logFilePath))
            {
                // File.Create returns an open stream, and disposing it at once releases the handle
                // so that the StreamWriter opened afterward can append.
                using (File.Create(logFilePath))
                {
                    // The using statement automatically closes the file stream
                }
            }
        }


        public class LogObject
        {
            public string fileName { get; set; }
            public string filePath { get; set; }
            public int numError { get; set; }
            public string numErrorText { get; set; } = "0"; // notify binding때문에 Text도 지원
            public int numWarning { get; set; }
            public string numWarningText { get; set; } = "0"; // notify binding때문에 Text도 지원
            public ChatManager ChatManager { get { return ChatManager.Instance; } }

            public string listDateMsgError { get; set; } = "";
            public string listDateMsgWarning { get; set; } = "";


        }


        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions, and the
        /// result reaches them only through CallBack.
        /// </summary>
        public async static void ReadLog(CallbackLog CallBack, Dispatcher dispatcher)
        {
            List<LogObject> list = new List<LogObject>();

            await Task.Run(() =>
            {
                try
                {
                    // Throws if the log folder is missing; the outer catch then logs the error,
                    // and an empty list is still delivered.
                    var txts = Directory.GetFiles(LOG_PATH, "*.txt");

                    foreach (var filePath in txts)
                    {
                        // CHAT으로 시작하는 파일만
                        if (Path.GetFileName(filePath).StartsWith("CHAT"))
                        {
                            // One entry per CHAT file; its counters and texts accumulate line by
                            // line below.
                            LogObject log_object = new LogObject() { filePath = filePath, fileName = Path.GetFileName(filePath) };

                            using (StreamReader reader = new StreamReader(filePath))
                            {
                                string? line;

                                while ((line = reader.ReadLine()) != null)
                                {
                                    // 2023-06-29 14:30:04.4101680            | ERR | MainPageVM.ERR_moveReqST=2..1031
                                    // 2023-06-29 14:30:04.4105060            | ERR | at ChatWpfLibrary.ViewModels.MainPageVM.CMD_Refresh_MsgListError(Object p)
                                    string[] parts = line.Split('|'); // ERR, DBG, WRG 3가지밖에 없으니까!

                                    // Lines with fewer than two '|' separators, such as stray text
                                    // lines, are ignored.
                                    if (parts.Length >= 3)
                                    {
                                        var dateTime = parts[0];
                                        var level = parts[1];
                                        var msg = parts[2];

                                        try
                                        {
                                            string detail;
                                            // The level is compared trimmed because Core writes it
                                            // as "| ERR |", with spaces around the code.
                                            if (level.Trim() == LEVEL_TEXT[(int)LEVEL.ERROR])
                                            {
                                                log_object.numError += 1;
                                                log_object.numErrorText = log_object.numError.ToString();
                                                // Fields from index 3 on are the stack pieces added
                                                // by E, and each is trimmed onto its own line.
                                                detail = dateTime + " " + msg + "\n";
                                                // 디테일만 추가로 가지도록!
                                                for (int i = 3; i < parts.Length; i++)
                                                {
                                                    detail += parts[i].Trim() + "\n";
                                                }
                                                // Prepending puts the newest error first in the
                                                // text.
                                                log_object.listDateMsgError = detail + log_object.listDateMsgError;
                                            }
                                            else if (level.Trim() == LEVEL_TEXT[(int)LEVEL.WARNING])
                                            {
                                                log_object.numWarning += 1;
                                                log_object.numWarningText = log_object.numWarning.ToString();
                                                var dateMsg = dateTime + " | " + msg + "\n";
                                                // Warnings use the same newest-first order but keep
                                                // only the date and the message.
                                                log_object.listDateMsgWarning = dateMsg + log_object.listDateMsgWarning;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                            list.Add(log_object);
                        }
                    }
                }
                catch (Exception ex)
                {
                    E(ex.Message, null);
                    E(ex.StackTrace, null);
                }
                // Posted to the given dispatcher at Input priority so the callback runs on that
                // dispatcher's thread. It runs even after a failure, with the entries built up to
                // that point.
                dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(() => { CallBack(list); }));
            });
        }

        public async static void ClearLog()
        {
            await Task.Run(() =>
            {
                try
                {
                    // Removes the folder and every log in it, and the next write recreates the
                    // folder through CheckDirectory. If the delete fails, for example because a
                    // file is open, the error is logged instead, and that logging also recreates
                    // the folder.
                    Directory.Delete(LOG_PATH, true);
                }
                catch (Exception ex)
                {
                    E(ex.Message, null);
                    E(ex.StackTrace, null);
                }
            });
        }

        public static void OpenFolder()
        {
            if (Directory.Exists(LOG_PATH))
            {
                // Explorer is opened only when the folder exists; otherwise nothing happens.
                Process.Start("explorer.exe", LOG_PATH);
            }
        }
    }
}
