/*
 * Decides whether the running assembly's major version is below a number passed in and, if so,
 * downloads an installer into a per-user folder and starts it with elevation. The constructor
 * prepares the folder and sets to_update. download_and_install starts an asynchronous download,
 * whose progress reaches UpdateDownload as whole percentages. The completion handler runs install
 * only when the download reports no error.
 */
using System.IO;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Net;
using System.Windows;

namespace ChatWpfLibrary.Domain.Util
{
    class UpdateClient
    {
        public Action<int> UpdateDownload;
        private bool to_update;
        private int last_progress_value;

        /// <summary>
        /// A folder under the user's LocalApplicationData; the constructor creates it if it is
        /// missing.
        /// </summary>
        private string localPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Easymeeting\\ConferenceOnCall\\Installer\\";
        private string file_name = "easymeeting.exe";

        private int version = -1;
        public UpdateClient(int version_message)
        {
            try
            {
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }
                else
                {
                    // An installer left in the folder is deleted before any new download, so
                    // install does not start that leftover file.
                    if (File.Exists(localPath + file_name))
                    {
                        File.Delete(localPath + file_name);
                    }
                }
            }
            catch(Exception e)
            {
                Logger.E(e.Message);
            }

            try
            {
                int.TryParse(getVersion().Split(".")[0],out version);
                if (version < version_message)
                {
                    to_update = true;
                }
            }
            catch (Exception e)
            {
                Logger.E(e.Message);
            }
        }

        public bool is_updatable()
        {
            return to_update;
        }

        public void download_and_install()
        {
            if (to_update)
            {
                download();
            }
        }

        private void download()
        {
            string url = "https://share.example/index.php/s/SHARE_TOKEN/download/easymeeting.exe";

            string localFilePath = localPath + file_name;

            // DownloadFileAsync returns at once; the result arrives through the two handlers
            // attached above.
            using (WebClient client = new WebClient())
            {
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressCallback);
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(DownloadCompletedCallback);
                client.DownloadFileAsync(new Uri(url), localFilePath);
            }
        }

        private void install()
        {
            string dowloadPath = localPath + file_name;

            if (File.Exists(dowloadPath))
            {
                try
                {
                    ProcessStartInfo si = new ProcessStartInfo();
                    si.UseShellExecute = true;
                    // The runas verb with UseShellExecute asks Windows to start the installer
                    // elevated.
                    si.Verb = "runas";
                    si.WorkingDirectory = Environment.CurrentDirectory;
                    si.FileName = dowloadPath;
                    si.Arguments = "\\D -FF";
                    try
                    {
                        // A Win32Exception from the start is shown to the user; native code 1223
                        // gets the permission message.
                        Process.Start(si);
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        // source of the exception above
                        if (ex.NativeErrorCode == 1223)
                        {
                            MessageBox.Show("Permission denied. Application requires elevated privileges.");
                        }
                        else
                        {
                            MessageBox.Show("Error: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.E(ex.Message);
                }
            }
            else
            {
                Logger.E("File doesn't exist");
            }

        }

        /// <summary>
        /// Install runs only when the async download completed without an error.
        /// </summary>
        private void DownloadCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.E("Error downloading from samba, easymeeting.exe");
                return;
            }
            install();
        }

        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            // Whole percent from the byte counts: 512 of 2048 bytes gives 25. UpdateDownload fires
            // only when the value changes.
            var progressValue = (int)((e.BytesReceived * 100) / e.TotalBytesToReceive);
            if(last_progress_value != progressValue)
            {
                Logger.D("Progress : "+ progressValue);
                last_progress_value = progressValue;
                UpdateDownload?.Invoke(progressValue);
            }
        }

        /// <summary>
        /// Returns "0" when no assembly or version is available, which parses to major version 0.
        /// </summary>
        private string getVersion()
        {
            Version assemblyVersion;
            System.Reflection.Assembly asmExecuting = System.Reflection.Assembly.GetExecutingAssembly();
            if (asmExecuting != null)
            {
                assemblyVersion = asmExecuting.GetName().Version;
                if(assemblyVersion == null)
                {
                    return "0";
                }
                return assemblyVersion.ToString();
            }
            return "0";
        }

    }
}
