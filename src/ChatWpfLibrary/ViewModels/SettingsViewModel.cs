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
        public static string IMAGE_PATH = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Easymeeting\" + "ConferenceOnCall\\Background";
        
        private UserControlLayout? userControlLayout;
        private UserControlLog? userControlLog;
        private UserControlFunctionality? userControlFunctionality;
        private List<string>? _listBackgroundImages;
        public string? BackgroundColor;

        private ContentControl? lastContainer;

        public event PropertyChangedEventHandler? PropertyChanged;

        public List<string> listBackgroundImages {
            get {
                if (_listBackgroundImages == null)
                {
                    _listBackgroundImages = new List<string>();
                    for (var i = 1; i < 42; i++)
                    {

                        var pathImage = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule!.FileName)!, "Resource","backgrounds", $"{i}.png");
                        _listBackgroundImages.Add(pathImage);
                    }
                }

                return _listBackgroundImages;
            }
        }

        public void OnPropertyChangedName(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        public ChatManager ChatManager => ChatManager.Instance;

        public void Button_Enter(object sender, RoutedEventArgs e)
        {
            ChatManager.updateSettings("Sending_Combo", "0");
            ChatManager.ComboToSendMessageType = 0;
        }

        public void Button_Enter_Ctrl(object sender, RoutedEventArgs e)
        {
            ChatManager.updateSettings("Sending_Combo", "1");
            ChatManager.ComboToSendMessageType = 1;
        }

        public void button_openchat_type(int type)
        {
            ChatManager.updateSettings("opening_combo", type + "");
            ChatManager.ComboToOpenChatType = (int) type;
        }


        public void SetColorMode(int mode)
        {
            if (mode == 0)
            {
                ChatManager.ChangeStyle(2);
                ChatManager.updateSettings("Dark_Mode", mode + "");
                this.ChatManager.DarkMode = 0;
            }
            else if (mode == 1)
            {
                ChatManager.ChangeStyle(0);
                ChatManager.updateSettings("Dark_Mode", mode + "");
                this.ChatManager.DarkMode = 1;
            }
            else
            {
                ChatManager.ChangeStyle(2);
                ChatManager.updateSettings("Dark_Mode", "2");
                this.ChatManager.DarkMode = 2;
            }
        }


        public UserControl? UserContainer { get; set;}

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

        public String GlobalNumOfError
        {
            get
            {
                var num = 0;
                if(LogList != null)
                    foreach (var log in LogList)
                    {
                        num += log.numError;
                    }

                return num.ToString();
            }
            set
            {
                OnPropertyChangedName("GlobalNumOfError");
            }
        }

        public String GlobalNumOfWarning
        {
            get
            {
                var num = 0;
                if (LogList != null)
                    foreach (var log in LogList)
                {
                    num += log.numWarning;
                }

                return num.ToString();
            }
            set
            {
                OnPropertyChangedName("GlobalNumOfWarning");
            }
        }

        public ObservableCollection<Logger.LogObject> LogList = new ObservableCollection<Logger.LogObject>();
        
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
        
        private async void GetSettingsData()
        {
            await Task.Run(() =>
            {
                var toSend = ChatManager.ComboToSendMessageType;
            });
        }

        private void updateLogLayout(List<Logger.LogObject> list)
        {
            var result = list.OrderBy(log => -log.numError);
            foreach (var log in result)
            {
                if (log.numError > 0 || log.numWarning > 0)
                {
                    LogList.Add(log);
                }
            }
            OnPropertyChangedName("GlobalNumOfError");
            OnPropertyChangedName("GlobalNumOfWarning");
        }

        public void ClearLog(object sender, RoutedEventArgs e)
        {
            LogList.Clear();
            GlobalNumOfError = "0";
            GlobalNumOfWarning = "0";
            Logger.ClearLog();
        }

        public int background_id
        {
            get
            {
                return ChatManager.Background;
            }
            set
            {
                ChatManager.Background = value;
                ChatManager.updateSettings("Background", value.ToString());
                switch (value)
                {
                    case 5:
                        ChatManager.UpdateBackground(value, "");
                        ChatManager.updateSettings("Background_image", "");
                        break;
                    case 4:
                        ChatManager.UpdateBackground(value, ChatManager.BackgroundColor);
                        break;
                    case 1:
                        ChatManager.UpdateBackground(value, ChatManager.PathImagesDictionary[0]);
                        ChatManager.updateSettings("Background_image", ChatManager.PathImagesDictionary[0]);
                        break;
                    case 2:
                        if (BackgroundColor != null)
                        {
                            ChatManager.BackgroundColor = BackgroundColor;
                            ChatManager.UpdateBackground(value, BackgroundColor);
                            ChatManager.updateSettings("Background_color", BackgroundColor);
                        }
                        break;
                }
            }
        }

        public void OpenColorPicker(ContentControl container, COLOR_PICKER_TYPE type )
        {

            var userControl = new ColorPickerUserControl(this, type);
            container.Content = userControl;        
            lastContainer = container;
        }


        public void OpenInternalImagePicker(ContentControl container)
        {
            var userControl = new InternalImagePicker(this);
            container.Content = userControl;
            lastContainer = container;
        }


        public void CloseContainer()
        {
            if (lastContainer != null)
                lastContainer.Content = null;
        }

        public void ColorPickerResult(COLOR_PICKER_TYPE type, string color)
        {
            switch (type)
            {
                case COLOR_PICKER_TYPE.BACKGROUND:
                    BackgroundColor = color;
                    background_id = 2;
                    break;
                case COLOR_PICKER_TYPE.PERSONAL_COLOR:
                    ChatManager.PersonalColor = color;
                    ChatManager.updateSettings("Personal_color",color);
                    break;
                case COLOR_PICKER_TYPE.OTHER_COLOR:
                    ChatManager.OtherColor = color;
                    ChatManager.updateSettings("Other_color",color);
                    break;
                case COLOR_PICKER_TYPE.CORNICE_COLOR:
                    ChatManager.CorniceColor = color;
                    ChatManager.updateSettings("Cornice_color",color);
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
            if (openFileDialog.ShowDialog() == true)
                foreach (var filename in openFileDialog.FileNames)
                {
                    CheckDirectory(IMAGE_PATH);
                    String internalFilename = IMAGE_PATH + "\\" + Path.GetFileName(filename);
                    File.Copy(filename, internalFilename , true);
                    
                    ChatManager.updateSettings("Background_image", internalFilename);
                    ChatManager.UpdateBackground(10, internalFilename);
                }

        }
        private static void CheckDirectory(String dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }


        public enum COLOR_PICKER_TYPE
        {
            BACKGROUND,
            PERSONAL_COLOR,
            OTHER_COLOR,
            CORNICE_COLOR
        }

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
