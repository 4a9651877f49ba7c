/*
 * Reads, writes and deletes string settings in one INI file under the user's local application
 * data folder, through the Win32 GetPrivateProfileString and WritePrivateProfileString calls.
 * Every public method defaults the section to the executing assembly's name. Each call first
 * checks that the file exists; if it is missing, Read returns null and Write does nothing, after
 * logging an error, so these methods never create the file. DeleteKey, DeleteSection and KeyExists
 * are built on Write and Read, and each step is logged through Logger under the IniConfigurator
 * name.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using static ChatWpfLibrary.Domain.Util.Logger;
using System.Reflection;
using ChatWpfLibrary.Connectors;
using static ChatWpfLibrary.Connectors.DelegateClass;
using System.Linq;
using System.Windows;
using ChatWpfLibrary.ViewModels;
using ChatWpfLibrary.Domain.Models;
using System.IO;
using System.Windows.Threading;

namespace ChatWpfLibrary.Domain.Util
{
    public static class IniConfigurator
    {
        private static string FileName = "AgentCOND.ini";
        /// <summary>
        /// Folder only; Read and Write join it with FileName on every call.
        /// </summary>
        private static string PathIniFile = System.IO.Path.Combine(
                                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                        @"Zallevel\ConferenceOnCall");

        private static string LoggerName = "IniConfigurator";
        /// <summary>
        /// Default section for calls that pass no section; it is the name of the assembly that
        /// holds this class, which need not be the running program.
        /// </summary>
        private static string EXE = Assembly.GetExecutingAssembly().GetName().Name;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        // Read Data Value From The Ini File
        /// <summary>
        /// Read(key)
        /// Read(key, section = null)
        /// </summary>
        public static string Read(string key, string header = null)
        {
            D("Read data from .ini", LoggerName);
            D("PathIniFile   location : " + PathIniFile, LoggerName);
            D("FileName      location : " + FileName, LoggerName);

            D("Combine       location : " + System.IO.Path.Combine(PathIniFile, FileName), LoggerName);

            if (!FileExists(System.IO.Path.Combine(PathIniFile, FileName))) { E("File doesn't exists!", LoggerName); return null; }

            // Capacity 255 matches the size passed below. The API copies at most 254 characters
            // plus a terminator, so longer values come back cut short.
            StringBuilder RetVal = new StringBuilder(255);
            // A key that is not found yields the empty default, so Read returns "" for it, and
            // null only when the file is missing.
            GetPrivateProfileString(header ?? EXE, key, "", RetVal, 255, System.IO.Path.Combine(PathIniFile, FileName));

            D("Key : " + key + " Value : " + RetVal.ToString() + " Section : " + header, LoggerName);

            return RetVal.ToString();

        }

        // Write Data to the INI File
        /// <summary>
        /// Write(Key, Value)
        /// Write(Key, Value, Section = null)
        /// </summary>
        public static void Write(string key, string value, string header = null)
        {
            D("Insert data Write .ini", LoggerName);
            D("Path : " + System.IO.Path.Combine(PathIniFile, FileName), LoggerName);
            D("Key : " + key + " Value : " + value + " Section : " + header, LoggerName);

            if (!FileExists(System.IO.Path.Combine(PathIniFile, FileName))) { E("File doesn't exists!", LoggerName); return; }

            WritePrivateProfileString(header ?? EXE, key, value, System.IO.Path.Combine(PathIniFile, FileName));
            D("Inserted", LoggerName);
        }

        // Delete Key
        /// <summary>
        /// DeleteKey(Key)
        /// DeleteKey(Key, Section = null)
        /// </summary>
        public static void DeleteKey(string Key, string Section = null)
        {
            // A null value makes WritePrivateProfileString remove the key rather than store an
            // empty one.
            Write(Key, null, Section ?? EXE);
        }

        // Delete Section
        /// <summary>
        /// DeleteSection()
        /// DeleteSection(Section = null)
        /// </summary>
        public static void DeleteSection(string Section = null)
        {
            // A null key makes WritePrivateProfileString remove the whole section with all its
            // keys.
            Write(null, null, Section ?? EXE);
        }

        // Check Key
        /// <summary>
        /// KeyExists(Key)
        /// KeyExists(Key, Section = null)
        /// </summary>
        public static bool KeyExists(string Key, string Section = null)
        {
            // Null from a missing file and "" from a missing key both count as absent; a key
            // stored with an empty value also reads as absent.
            return (Read(Key, Section) ?? "").Length > 0;
        }

        static bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
