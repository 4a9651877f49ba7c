/*
 * Backs the chat settings pages: each user choice is applied to the ChatManager singleton and
 * persisted through its updateSettings under a settings key. setUserControl swaps the page shown
 * in a host ContentControl, creating each page once and reusing it afterwards. The log page fills
 * LogList from Logger and exposes error and warning totals. These totals are recomputed on every
 * read and refreshed by raising PropertyChanged. Colour and image pickers open in a remembered
 * container that CloseContainer can empty, and picker results come back through ColorPickerResult.
 */
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.Settings;
using ChatWpfLibrary.UserControlPage;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ChatWpfLibrary.ViewModels
{
#nullable enable
    public class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Folder for user-chosen background images, a fixed subfolder of local application data;
        /// openImagePicker creates it on demand and copies picked files into it.
        /// </summary>
        public static string IMAGE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Easymeeting\" + "ConferenceOnCall\\Background";
        
        private UserControlLayout? userControlLayout;
        private UserControlLog? userControlLog;
        private UserControlFunctionality? userControlFunctionality;
        private List<string>? _listBackgroundImages;
        /// <summary>
        /// Background colour last returned by the picker. It stays null until a background colour
        /// is picked, and the single-colour case of background_id reads it.
        /// </summary>
        public string? BackgroundColor;

        /// <summary>
        /// Only the most recently opened picker host is kept; opening another picker replaces it.
        /// </summary>
        private ContentControl? lastContainer;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Built on first read and then cached: 41 paths, 1.png through 41.png, in
        /// Resource\backgrounds next to the running executable.
        /// </summary>
        public List<string> listBackgroundImages {
            get {
                if (_listBackgroundImages == null)
                {
                    _listBackgroundImages = new List<string>();
                    for (var i = 1; i < 42; i++)
                    {

                        _listBackgroundImages.Add(Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule!.FileName)!, "Resource","backgrounds", $"{i}.png"));
                    }
                }

                return _listBackgroundImages;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given property name; the count properties and the log
        /// refresh rely on it.
        /// </summary>
        public void OnPropertyChangedName(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        public ChatManager ChatManager => ChatManager.Instance;

        /// <summary>
        /// Send-key choice, persisted as "0" and then applied to ChatManager; Button_Enter_Ctrl
        /// does the same with 1.
        /// </summary>
        public void Button_Enter(object sender, RoutedEventArgs e)
        {
            ChatManager.updateSettings(ChatManager.SENDING_COMBO, "0");
            ChatManager.ComboToSendMessageType = 0;
        }

        public void Button_Enter_Ctrl(object sender, RoutedEventArgs e)
        {
            ChatManager.updateSettings(ChatManager.SENDING_COMBO, "1");
            ChatManager.ComboToSendMessageType = 1;
        }

        public void button_openchat_type(int type)
        {
            // type + "" turns the number into decimal text for storage, so 3 becomes "3".
            ChatManager.updateSettings(ChatManager.OPENING_COMBO, type + "");
            ChatManager.ComboToOpenChatType = type;
        }


        /// <summary>
        /// Applies a colour mode by changing the style, persisting the choice and updating
        /// ChatManager.DarkMode. Any value that is neither DARK nor LIGHT is handled as AUTO: it
        /// gets the same style argument as dark mode and is persisted as "2" whatever was passed
        /// in.
        /// </summary>
        public void SetColorMode(int mode)
        {
            if (mode == (int)ChatManager.ColorMode.DARK)
            {
                ChatManager.ChangeStyle(2);
                ChatManager.updateSettings(ChatManager.DARK_MODE, mode + "");
                this.ChatManager.DarkMode = (int)ChatManager.ColorMode.DARK;
            }
            else if (mode == (int)ChatManager.ColorMode.LIGHT)
            {
                ChatManager.ChangeStyle(0);
                ChatManager.updateSettings(ChatManager.DARK_MODE, mode + "");
                this.ChatManager.DarkMode = (int)ChatManager.ColorMode.LIGHT;
            }
            else
            {
                ChatManager.ChangeStyle(2);
                ChatManager.updateSettings(ChatManager.DARK_MODE, "2");
                this.ChatManager.DarkMode = (int)ChatManager.ColorMode.AUTO;
            }
        }


        public UserControl? UserContainer { get; set;}

        /// <summary>
        /// Ids 0, 1 and 2 select the layout, log and functionality pages; any other id leaves the
        /// container unchanged. Each page is created once with this view model, and the same
        /// instance is shown on later calls.
        /// </summary>
        public void setUserControl(int idUserControl, ContentControl container)
        {
            switch(idUserControl)
            {
                case 0:
                {
                    if (userControlLayout == null)
                    {
                        userControlLayout = new UserControlLayout(this);
                    }

                    container.Content = userControlLayout;

                    break;
                }
                case 1:
                {
                    if (userControlLog == null)
                    {
                        userControlLog = new UserControlLog(this);
                        // Runs only when the log page is first created, so Logger.ReadLog is
                        // called once, with updateLogLayout as the callback and the container's
                        // dispatcher.
                        Logger.ReadLog(updateLogLayout, container.Dispatcher);
                    }

                    container.Content = userControlLog;

                    break;
                }

                case 2:
                    {
                        if (userControlFunctionality == null)
                        {
                            userControlFunctionality = new UserControlFunctionality(this);
                        }

                        container.Content = userControlFunctionality;

                        break;
                    }

            }
        }

        /// <summary>
        /// Recomputed on each read as the sum of numError over LogList. The setter ignores the
        /// assigned value and only raises the change notification, so assigning anything makes
        /// bindings re-read the sum.
        /// </summary>
        public String GlobalNumOfError
        {
            get
            {
                var errorCount = 0;
                if(LogList != null)
                    foreach (var log in LogList)
                    {
                        errorCount += log.numError;
                    }

                return errorCount.ToString();
            }
            set
            {
                OnPropertyChangedName("GlobalNumOfError");
            }
        }

        /// <summary>
        /// Same pattern as GlobalNumOfError, summing numWarning instead.
        /// </summary>
        public String GlobalNumOfWarning
        {
            get
            {
                var warningCount = 0;
                if (LogList != null)
                    foreach (var log in LogList)
                {
                    warningCount += log.numWarning;
                }

                return warningCount.ToString();
            }
            set
            {
                OnPropertyChangedName("GlobalNumOfWarning");
            }
        }

        public ObservableCollection<Logger.LogObject> LogList = new ObservableCollection<Logger.LogObject>();
        
        /// <summary>
        /// Exceptions thrown synchronously while loading settings are logged instead of escaping
        /// the constructor.
        /// </summary>
        public SettingsViewModel()
        {
            try
            {
                GetSettingsData();
            }
            catch (Exception ex)
            {
                Logger.E(ex.Message);
                Logger.E(ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Reads ComboToSendMessageType on a thread-pool thread and discards the value.
        /// </summary>
        private async void GetSettingsData()
        {
            await Task.Run(() =>
            {
                var toSend = ChatManager.ComboToSendMessageType;
            });
        }

        /// <summary>
        /// Appends entries that have at least one error or warning, most errors first: ordering by
        /// -numError sorts in descending order. Entries with 3, 0 and 1 errors are added as 3, 1,
        /// 0, and the 0-error entry is kept only if it has warnings. Existing items are not
        /// removed, so each call adds to the list. Both totals are re-announced afterwards.
        /// </summary>
        private void updateLogLayout(List<Logger.LogObject> list)
        {
            foreach (var log in list.OrderBy(log => -log.numError))
            {
                if (log.numError > 0 || log.numWarning > 0)
                {
                    LogList.Add(log);
                }
            }
            OnPropertyChangedName("GlobalNumOfError");
            OnPropertyChangedName("GlobalNumOfWarning");
        }

        /// <summary>
        /// Empties the shown list and re-announces both totals, which now sum to 0. It then clears
        /// the log through Logger.
        /// </summary>
        public void ClearLog(object sender, RoutedEventArgs e)
        {
            LogList.Clear();
            GlobalNumOfError = "0";
            GlobalNumOfWarning = "0";
            Logger.ClearLog();
        }

        /// <summary>
        /// Selected background type, kept in ChatManager. The setter first stores and persists the
        /// id, then applies the background for the types handled below; other ids are only stored
        /// and persisted.
        /// </summary>
        public int background_id
        {
            get
            {
                return ChatManager.Background;
            }
            set
            {
                ChatManager.Background = value;
                ChatManager.updateSettings(ChatManager.BACKGROUND, value.ToString());
                switch (value)
                {
                    // A double gradient uses no colour or image, so the stored image path is
                    // cleared.
                    case (int)ChatManager.TypeBackground.GRADIENT_DOUBLE_COLOR:
                        ChatManager.UpdateBackground(value, "");
                        ChatManager.updateSettings(ChatManager.BACKGROUND_IMAGE, "");
                        break;
                    case (int)ChatManager.TypeBackground.GRADIENT_SINGLE_COLOR:
                        // Uses ChatManager's saved colour, not the local BackgroundColor.
                        ChatManager.UpdateBackground(value, ChatManager.BackgroundColor);
                        break;
                    case (int)ChatManager.TypeBackground.DEAFULT_IMAGE:
                        // The first entry of PathImagesDictionary is applied and persisted as the
                        // image.
                        ChatManager.UpdateBackground(value, ChatManager.PathImagesDictionary[0]);
                        ChatManager.updateSettings(ChatManager.BACKGROUND_IMAGE, ChatManager.PathImagesDictionary[0]);
                        break;
                    case (int)ChatManager.TypeBackground.SINGLE_COLOR:
                        // If no colour has been picked in this view model, the single-colour case
                        // does nothing beyond the id already stored above.
                        if (BackgroundColor != null)
                        {
                            ChatManager.BackgroundColor = BackgroundColor;
                            ChatManager.UpdateBackground(value, BackgroundColor);
                            ChatManager.updateSettings(ChatManager.BACKGROUND_COLOR, BackgroundColor);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Shows a colour picker for the given target in container and remembers container for
        /// CloseContainer.
        /// </summary>
        public void OpenColorPicker(ContentControl container, COLOR_PICKER_TYPE type )
        {

            container.Content = new ColorPickerUserControl(this, type);
            lastContainer = container;
        }


        public void OpenInternalImagePicker(ContentControl container)
        {
            container.Content = new InternalImagePicker(this);
            lastContainer = container;
        }


        public void CloseContainer()
        {
            if (lastContainer != null)
                lastContainer.Content = null;
        }

        /// <summary>
        /// Applies a colour returned by a picker. For BACKGROUND, the colour must be stored before
        /// background_id is assigned, because the setter's single-colour case reads
        /// BackgroundColor. The other targets each set and persist one ChatManager colour.
        /// </summary>
        public void ColorPickerResult(COLOR_PICKER_TYPE type, string color)
        {
            switch (type)
            {
                case COLOR_PICKER_TYPE.BACKGROUND:
                    BackgroundColor = color;
                    background_id = (int)ChatManager.TypeBackground.SINGLE_COLOR;
                    break;
                case COLOR_PICKER_TYPE.PERSONAL_COLOR:
                    ChatManager.PersonalColor = color;
                    ChatManager.updateSettings(ChatManager.PERSONAL_COLOR,color);
                    break;
                case COLOR_PICKER_TYPE.OTHER_COLOR:
                    ChatManager.OtherColor = color;
                    ChatManager.updateSettings(ChatManager.OTHER_COLOR,color);
                    break;
                case COLOR_PICKER_TYPE.CORNICE_COLOR:
                    ChatManager.CorniceColor = color;
                    ChatManager.updateSettings(ChatManager.CORNICE_COLOR,color);
                    break;
            }
        }

        public void openImagePicker()
        {
            var openFileDialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "All Images Files (*.png;*.jpeg;*.gif;*.jpg;*.bmp;*.tiff;*.tif)|" +
                          "*.png;*.jpeg;*.gif;*.jpg;*.bmp;*.tiff;*.tif" +
                          "|PNG Portable Network Graphics (*.png)|*.png" +
                          "|JPEG File Interchange Format (*.jpg *.jpeg *jfif)|*.jpg;*.jpeg;*.jfif" +
                          "|BMP Windows Bitmap (*.bmp)|*.bmp" +
                          "|TIF Tagged Imaged File Format (*.tif *.tiff)|*.tif;*.tiff" +
                          "|GIF Graphics Interchange Format (*.gif)|*.gif",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };
            // Multiselect is false, so at most one file is processed.
            if (openFileDialog.ShowDialog() == true)
                foreach (var filename in openFileDialog.FileNames)
                {
                    CheckDirectory(IMAGE_PATH);
                    String internalFilename = IMAGE_PATH + "\\" + Path.GetFileName(filename);
                    // The file is copied into IMAGE_PATH under its own name, overwriting any file
                    // with that name. The copy is skipped when the chosen file already is that
                    // internal file, compared by full path ignoring case, since a file cannot be
                    // copied onto itself.
                    if (!Path.GetFullPath(filename).Equals(Path.GetFullPath(internalFilename), StringComparison.OrdinalIgnoreCase))
                        File.Copy(filename, internalFilename , true);
                    
                    // The path of the internal copy, not the original, is persisted and applied as
                    // a personal image.
                    ChatManager.updateSettings(ChatManager.BACKGROUND_IMAGE, internalFilename);
                    ChatManager.UpdateBackground((int)ChatManager.TypeBackground.PERSONAL_IMAGE, internalFilename);
                }

        }
        /// <summary>
        /// Creates the folder, including any missing parent folders, when it does not exist.
        /// </summary>
        private static void CheckDirectory(String dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }


        /// <summary>
        /// Selects which setting ColorPickerResult updates with the picked colour.
        /// </summary>
        public enum COLOR_PICKER_TYPE
        {
            BACKGROUND,
            PERSONAL_COLOR,
            OTHER_COLOR,
            CORNICE_COLOR
        }

        /// <summary>
        /// Localised labels, looked up through ChatManager.lang on every read; no change
        /// notification is raised for them.
        /// </summary>
        public string back_title => ChatManager.lang.GetString("change_background");
        public string back_des => ChatManager.lang.GetString("change_background_des");
        public string change_bubble => ChatManager.lang.GetString("change_bubble");
        public string change_bubble_des => ChatManager.lang.GetString("change_bubble_des");
        public string change_header => ChatManager.lang.GetString("change_header");
        public string chat_settings => ChatManager.lang.GetString("chat_settings");
        public string send_buttons => ChatManager.lang.GetString("send_buttons");
        public string send_buttons_des => ChatManager.lang.GetString("send_buttons_des");
    }


}
