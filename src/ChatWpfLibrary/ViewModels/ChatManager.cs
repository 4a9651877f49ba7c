/*
 * Holds the chat window's look and input settings in one lazily created shared instance that XAML
 * binds to through INotifyPropertyChanged. Most settings load on first get from the INI file
 * through IniConfigurator, under the chat_settings header, and stay cached in backing fields where
 * null or a negative number means not loaded. Setters change only memory, and updateSettings
 * writes a key back. Construction reads DarkMode and Background, applies palette row 2 through
 * ChangeStyle when dark, then builds MainBackground through UpdateBackground. ComboToSendMessage
 * turns a key event into a send decision using the stored mode.
 */
using NotificationLibrary;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using Languages;
using ChatWpfLibrary.Domain.Util;
using ChatWpfLibrary.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace ChatWpfLibrary.ViewModels
{
    /// <summary>
    /// Every value is a property so bindings refresh through PropertyChanged; the setters of
    /// ComboToSendMessageType, ComboToOpenChatType, Background and BackgroundImage raise nothing,
    /// and DarkMode notifies only the properties derived from it.
    /// </summary>
    public class ChatManager : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; the null-conditional call does nothing
        /// when no handler is attached. OnPropertyChangedName below does the same and is the one
        /// the setters use.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnPropertyChangedName(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Values stored under Dark_Mode; the constructor, SettingsBackColor and
        /// hyperLinkBrushColor compare the stored int against these casts.
        /// </summary>
        public enum ColorMode
        {
            DARK = 0,
            LIGHT = 1,
            AUTO = 2
        }
        /// <summary>
        /// Codes stored under Background and dispatched by UpdateBackground; the values are not
        /// contiguous, and code 0, which is not a member, is accepted by UpdateBackground and does
        /// nothing.
        /// </summary>
        public enum TypeBackground
        {
            PERSONAL_IMAGE = 10,
            DEAFULT_IMAGE = 1,
            SINGLE_COLOR = 2,
            GRADIENT_SINGLE_COLOR = 4,
            GRADIENT_DOUBLE_COLOR = 5,
            INTERNAL_IMAGE = 6
        }
        /// <summary>
        /// INI section header holding every key below except FONT_SIZE, which CustomFontSize reads
        /// from the CHAT_MESSAGES header.
        /// </summary>
        public const string CHAT = "chat_settings";
        public const string CHAT_MESSAGES = "chatmessages";
        public const string SENDING_COMBO = "Sending_Combo";
        public const string OPENING_COMBO = "opening_combo";
        public const string DARK_MODE = "Dark_Mode";
        public const string BACKGROUND = "Background";
        public const string BACKGROUND_COLOR = "Background_color";
        public const string BACKGROUND_IMAGE = "Background_image";
        public const string CORNICE_COLOR = "Cornice_color";
        public const string PERSONAL_COLOR = "Personal_color";
        public const string OTHER_COLOR = "Other_color";
        public const string FONT_SIZE = "value_text_size";
        public const string BUBBLE_TEXT_COLOR = "Bubble_text_color";



        /// <summary>
        /// Keyed by style ID; ChangeStyle reads the entry with the same key as in ColorsDictionary,
        /// so both tables must keep the same keys, 0 to 4. Entry 0 is also the BackgroundImage
        /// fallback.
        /// </summary>
        public static Dictionary<int, string> PathImagesDictionary = new Dictionary<int, string>
        {
            { 0, "pack://application:,,,/ChatWpfLibrary;component/images/back_light_white.jpg"},
            { 1, "pack://application:,,,/ChatWpfLibrary;component/images/back11.png"},
            { 2, "pack://application:,,,/ChatWpfLibrary;component/images/transparency.png"},
            { 3, "pack://application:,,,/ChatWpfLibrary;component/images/back_light.png" },
            { 4, "pack://application:,,,/ChatWpfLibrary;component/images/transparency.png" },

        };

        /// <summary>
        /// Each row holds 15 colors that ChangeStyle reads by position: 0 OtherColor, 1
        /// PersonalColor, 2 CorniceColor, 3 OtherColorLight, 4 PersonalColorLight, 5 TextColor and
        /// BubbleTextColor, 6 ImageTintColor, 7 TextColorLight, 8 OtherColorDark, 9
        /// PersonalColorDark, 10 GroupMessageBackground, 11 TextColorOpposite, 12
        /// CorniceColorLight, 13 CorniceColorDark, 14 CorniceColorAFewDark. Eight-digit entries put
        /// an alpha byte first, as ColorConverter reads them.
        /// </summary>
        public static Dictionary<int, List<string>> ColorsDictionary = new Dictionary<int, List<string>>
        {
            { 0, new List<string>{  "#cfeeff",
                                    "#d6f5d6",
                                    "#ffffff",
                                    "#fafdff",
                                    "#fcfff8",
                                    "#000000",
                                    "#000000", "#444444",
                                     "#ebfaeb",
                                    "#e6f7ff" ,
                                    "#4e4e4e",
                                    "#ffffff",
                                    "#f4f4f4",
                                    "#000000",
                                    "#f2f2f2" } },

            { 1, new List<string>{ "#ebfaeb", "#e6f7ff", "#ffffff", "#33ebfaeb", "#33e6f7ff",  "#000000",  "#000000",  "#444444",      "#ebfaeb", "#e6f7ff", "#4e4e4e",  "#ffffff", "#ffffff" , "#000000",   "#f2f2f2"} },

            { 2, new List<string>{ "#025c4c", "#455452", "#252527", "#04957b", "#677e7b", "#ffffff" ,"#ffffff" ,"#fefefe" ,     "#ebfaeb", "#e6f7ff", "#4e4e4e" , "#111111" , "#57575b" , "#e2e2e2", "#111111"} },

            { 3, new List<string>{ "#ebfaeb", "#e6f7ff", "#f7f2e2", "#33ebfaeb", "#33e6f7ff", "#000000" ,"#000000", "#444444" ,     "#ebfaeb", "#e6f7ff", "#4e4e4e" ,"#ffffff", "#ffffff", "#000000",  "#f2f2f2"} },

            { 4, new List<string>{ "#ebfaeb", "#e6f7ff", "#00000000", "#33ebfaeb", "#33e6f7ff", "#000000" ,"#000000", "#444444" ,     "#ebfaeb", "#e6f7ff", "#4e4e4e", "#ffffff", "#ffffff", "#000000", "#f2f2f2"} }
        };

        //PART with getter and setter for XAML
        private Language _lang = null;
        /// <summary>
        /// Set only as a side effect of the lang getter, so it stays false until lang has been read
        /// once.
        /// </summary>
        public bool _isArabic;

        /// <summary>
        /// Shared instance created by Instance under padlock; RemoveChatManager resets it to null.
        /// </summary>
        private static ChatManager instance = null;
        private static readonly object padlock = new object();
        /// <summary>
        /// Reading DarkMode and Background here loads both from the INI file, so a new instance
        /// starts from the persisted settings.
        /// </summary>
        private ChatManager()
        {
            // Dark mode applies palette row 2. Because ChangeStyle assigns OtherColor,
            // PersonalColor, CorniceColor and BubbleTextColor before their getters ever run, their
            // lazy INI reads are skipped for this instance.
            if (this.DarkMode == (int)ChatManager.ColorMode.DARK)
            {
                ChangeStyle(2);
            }
            else if (this.DarkMode == (int)ChatManager.ColorMode.AUTO && SystemParameters.WindowGlassBrush is LinearGradientBrush)
            {
                // In AUTO mode the dark palette is used only when the system WindowGlassBrush is a
                // LinearGradientBrush; any other brush type keeps the light defaults.
                ChangeStyle(2);
            }
            // Codes 2 and 4 take the stored color string and all other codes the stored image
            // path; for example, Background 4 with BackgroundColor "#f2f2f2" becomes a gradient
            // from that color. Running after ChangeStyle, UpdateBackground replaces the style's
            // image unless the code is 0 or unknown.
            string backgroundValue = this.Background == (int)ChatManager.TypeBackground.GRADIENT_SINGLE_COLOR
                           || this.Background == (int)ChatManager.TypeBackground.SINGLE_COLOR ? this.BackgroundColor : this.BackgroundImage;
            UpdateBackground(this.Background, backgroundValue);

        }

        public static ChatManager Instance
        {
            get
            {
                // The null check and the creation both run inside the lock, so concurrent first
                // calls build only one instance.
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new ChatManager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Drops the shared reference so that the next Instance call constructs a new object and
        /// rereads the settings; callers already holding the old object keep using it.
        /// </summary>
        public void RemoveChatManager()
        {
            instance = null;
        }

        public Language lang
        {
            get
            {
                // Any exception is caught. Since _lang is assigned last, it stays null on failure,
                // this call returns null and the next call tries again.
                try
                {
                    if (_lang == null)
                    {
                        // A missing or non-numeric "language" value in the "general" section falls
                        // back to ENGLISH; a number is cast to Culture directly.
                        Culture culture = Int32.TryParse(IniConfigurator.Read("language", "general"), out int language) ? (Culture)language : Culture.ENGLISH;
                        _isArabic = culture == Culture.ARABIC;
                        _lang = TranslationManager.GetLanguage(culture);
                    }
                }
                catch (Exception e)
                {

                }

                return _lang;
            }
        }

        /// <summary>
        /// Returns the flag the lang getter computes, so lang must have been read first for the
        /// answer to reflect the configured culture.
        /// </summary>
        public Boolean isArabic()
        {
            return _isArabic;
        }

        /// <summary>
        /// Persists one key under the chat_settings header. No property setter writes to the INI
        /// file, so callers pair a setter with this call to keep a value across restarts.
        /// </summary>
        public void updateSettings(string key, string value)
        {
            IniConfigurator.Write(key: key, value: value, header: ChatManager.CHAT);
        }

        /// <summary>
        /// Built from the stored color, or the default, on first get and then cached. darkLeft true
        /// puts the base color at the top-left and the lighter tint at the bottom-right.
        /// </summary>
        public Object OtherColor
        {
            get
            {
                if (_OtherColor == null)
                {
                    string read = IniConfigurator.Read(ChatManager.OTHER_COLOR, header: ChatManager.CHAT);
                    if (read != null && read.Length > 0)
                    {
                        _OtherColor = GetLinearGradientBrushColor(read, true);
                        // Records that the value came from the INI file rather than from the
                        // default.
                        OtherColorINI = true;
                    }
                    else
                    {
                        _OtherColor = GetLinearGradientBrushColor("#cfeeff", true);
                    }
                }
                return _OtherColor;
            }
            set
            {
                // Accepts any object and formats it with ToString, so it expects a color string
                // such as ChangeStyle passes.
                _OtherColor = GetLinearGradientBrushColor(value.ToString(), true);
                OnPropertyChangedName("OtherColor");
            }
        }

        /// <summary>
        /// Same lazy pattern as OtherColor but with darkLeft false, so the lighter tint sits at the
        /// top-left and the base color at the bottom-right.
        /// </summary>
        public Object PersonalColor
        {
            get
            {
                if (_PersonalColor == null)
                {
                    string read = IniConfigurator.Read(ChatManager.PERSONAL_COLOR, header: ChatManager.CHAT);
                    if (read != null && read.Length > 0)
                    {
                        _PersonalColor = GetLinearGradientBrushColor(read);
                        PersonalColorINI = true;
                    }
                    else
                    {
                        _PersonalColor = GetLinearGradientBrushColor("#d6f5d6");
                    }
                }
                return _PersonalColor;
            }
            set
            {
                _PersonalColor = GetLinearGradientBrushColor(value.ToString());
                OnPropertyChangedName("PersonalColor");
            }
        }

        /// <summary>
        /// Kept as a hex string; the matching frozen brush lives in BubbleTextColorBrush and is
        /// rebuilt by this setter.
        /// </summary>
        public string BubbleTextColor
        {
            get
            {
                if (_BubbleTextColor == null)
                {
                    string read = IniConfigurator.Read(ChatManager.BUBBLE_TEXT_COLOR, header: ChatManager.CHAT);
                    if (read != null && read.Length > 0)
                    {
                        _BubbleTextColor = read;
                        BubbleTextColorINI = true;
                    }
                    else
                    {
                        _BubbleTextColor = "#000000";
                    }
                }
                return _BubbleTextColor;
            }
            set
            {
                _BubbleTextColor = value;
                // Rebuilds the brush so bindings to BubbleTextColorBrush follow the new string;
                // that property's setter raises its own notification.
                BubbleTextColorBrush = getBrushForeground(value);
                OnPropertyChangedName("BubbleTextColor");
            }
        }

        /// <summary>
        /// Parses a color string into a SolidColorBrush and freezes it; a frozen brush cannot be
        /// modified and can be shared across threads.
        /// </summary>
        private System.Windows.Media.Brush getBrushForeground(string color)
        {
            System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush((Color)(ColorConverter.ConvertFromString(color)));
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }
            return brush;
        }

        public System.Windows.Media.Brush BubbleTextColorBrush
        {
            get
            {
                if (_BubbleTextColorBrush == null)
                {
                    // Calling BubbleTextColor here also triggers its own lazy INI read, so when it
                    // is not null, read is its value: either the stored color or "#000000".
                    string read = BubbleTextColor == null ? IniConfigurator.Read(ChatManager.BUBBLE_TEXT_COLOR, header: ChatManager.CHAT) : BubbleTextColor;
                    if (read != null && read.Length > 0)
                    {
                        SolidColorBrush solidColorBrush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString(read)));
                        if (solidColorBrush.CanFreeze)
                        {
                            solidColorBrush.Freeze();
                        }
                        _BubbleTextColorBrush = solidColorBrush;
                    }
                    else
                    {
                        SolidColorBrush solidColorBrush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#000000")));
                        if (solidColorBrush.CanFreeze)
                        {
                            solidColorBrush.Freeze();
                        }
                        _BubbleTextColorBrush = solidColorBrush;
                    }
                }
                return _BubbleTextColorBrush;
            }
            set
            {
                _BubbleTextColorBrush = value;
                OnPropertyChangedName("BubbleTextColorBrush");
            }
        }


        /// <summary>
        /// Defaults used until ChangeStyle or a setter replaces them; unlike the lazily loaded
        /// colors, these are never read from the INI file.
        /// </summary>
        private string _OtherColorLight = "#fafdff";
        private string _PersonalColorLight = "#fcfff8";
        private string _OtherColorDark = "#33c9ff";
        private string _PersonalColorDark = "#5bd75b";

        private string _ScrollBarColor = "#d9d9d9";
        private string _CorniceColorLight = "#f1f1f1";
        private string _CorniceColorDark = "#000000";
        private string _CorniceColorAFewDark = "#f2f2f2";

        private string _TextColor = "#000000";
        private string _TextColorLight = "#444444";
        private string _ImageTintColor = "#444444";

        /// <summary>
        /// -1 marks the size as not loaded; CustomFontSize reads the INI file on the next get while
        /// the field holds that value.
        /// </summary>
        private int _customFontSize = -1;

        private string _LastBackgroundColor = "#00ff00";


        /// <summary>
        /// Set by the matching lazy getters when the INI file held a non-empty value.
        /// </summary>
        private bool OtherColorINI = false;
        private bool PersonalColorINI = false;
        private Object _OtherColor;
        private Object _PersonalColor;
        private string _BubbleTextColor;
        private bool BubbleTextColorINI = false;
        private Brush _BubbleTextColorBrush;
        private string _CorniceColor;
        private bool CorniceFromINI = false;
        private string _GroupMessageBackground = "#884e4e4e";

        private string _TextColorOpposite = "#ffffff";

        /// <summary>
        /// Cached by hyperLinkBrushColor; the DarkMode setter clears it so the color is recomputed
        /// for the new mode.
        /// </summary>
        private Brush _hyperlinkBrushColor = null;

        public string OtherColorLight
        {
            get => _OtherColorLight;
            set
            {
                _OtherColorLight = value;
                OnPropertyChangedName("OtherColorLight");
            }
        }


        public string PersonalColorLight
        {
            get => _PersonalColorLight;
            set
            {
                _PersonalColorLight = value;
                OnPropertyChangedName("PersonalColorLight");
            }
        }


        public string OtherColorDark
        {
            get => _OtherColorDark;
            set
            {
                _OtherColorDark = value;
                OnPropertyChangedName("OtherColorDark");
            }
        }


        public string PersonalColorDark
        {
            get => _PersonalColorDark;
            set
            {
                _PersonalColorDark = value;
                OnPropertyChangedName("PersonalColorDark");
            }
        }

        /// <summary>
        /// Loaded lazily like the bubble colors, falling back to "#ffffff"; ChangeStyle overwrites
        /// it with column 2 of the chosen row.
        /// </summary>
        public string CorniceColor
        {
            get
            {
                if (_CorniceColor == null)
                {
                    string read = IniConfigurator.Read(ChatManager.CORNICE_COLOR, header: ChatManager.CHAT);
                    if (read != null && read.Length > 0)
                    {
                        _CorniceColor = read;
                        CorniceFromINI = true;
                    }
                    else
                    {
                        _CorniceColor = "#ffffff";
                    }
                }
                return _CorniceColor;
            }
            set
            {
                _CorniceColor = value;
                OnPropertyChangedName("CorniceColor");
            }
        }

        public string ScrollBarColor
        {
            get => _ScrollBarColor;
            set
            {
                _ScrollBarColor = value;
                OnPropertyChangedName("ScrollBarColor");
            }
        }

        /// <summary>
        /// Computed from DarkMode on every get: only DARK gives the dark color, while LIGHT and
        /// AUTO both give white. The setter ignores its value and only raises PropertyChanged,
        /// which the DarkMode setter relies on to make bindings read the getter again.
        /// </summary>
        public string SettingsBackColor
        {
            get
            {
                if (DarkMode == (int)ChatManager.ColorMode.DARK)
                {
                    return "#252527";
                }
                else
                {
                    return "#ffffff";
                }
            }
            set
            {
                OnPropertyChangedName("SettingsBackColor");
            }
        }

        public string CorniceColorLight
        {
            get => _CorniceColorLight;
            set
            {
                _CorniceColorLight = value;
                OnPropertyChangedName("CorniceColorLight");
            }
        }

        public string CorniceColorDark
        {
            get => _CorniceColorDark;
            set
            {
                _CorniceColorDark = value;
                OnPropertyChangedName("CorniceColorDark");
            }
        }

        public string CorniceColorAFewDark
        {
            get => _CorniceColorAFewDark;
            set
            {
                _CorniceColorAFewDark = value;
                OnPropertyChangedName("CorniceColorAFewDark");
            }
        }

        public string TextColor
        {
            get => _TextColor;
            set
            {
                _TextColor = value;
                OnPropertyChangedName("TextColor");
            }
        }
        public string TextColorLight
        {
            get => _TextColorLight;
            set
            {
                _TextColorLight = value;
                OnPropertyChangedName("TextColorLight");
            }
        }
        public string ImageTintColor
        {
            get => _ImageTintColor;
            set
            {
                _ImageTintColor = value;
                OnPropertyChangedName("ImageTintColor");
            }
        }
        public int CustomFontSize
        {
            get
            {
                // Stored values are offsets added to 15: "3" gives 18, a non-numeric value keeps
                // the default offset 2 and gives 17, and a missing key gives 18 directly.
                if (_customFontSize == -1)
                {
                    string read = IniConfigurator.Read(ChatManager.FONT_SIZE, header: ChatManager.CHAT_MESSAGES);
                    if (read != null && read.Length > 0)
                    {
                        int value = 2;
                        if (int.TryParse(read, out int parsed))
                            value = parsed;
                        _customFontSize = 15 + value;
                    }
                    else
                    {
                        _customFontSize = 18;
                    }
                }
                return _customFontSize;
            }
            // Stores the final size as given, not as an offset; assigning -1 makes the next get
            // reload from the INI file.
            set
            {
                _customFontSize = value;
                OnPropertyChangedName("CustomFontSize");
            }
        }

        /// <summary>
        /// Resets to the not-loaded marker without raising PropertyChanged, so the reloaded size
        /// appears only when something reads CustomFontSize again.
        /// </summary>
        public void ClearFontSize()
        {
            _customFontSize = -1;
        }

        /// <summary>
        /// Settings for the default-image style: no stretching, tiled, at 0.8 opacity.
        /// </summary>
        private System.Windows.Media.ImageBrush GetImageBrushFromPath(string path)
        {
            return GetImageBrushFromPath(path, System.Windows.Media.Stretch.None, 0.8);
        }

        /// <summary>
        /// Random.Next(1, 42) excludes its upper bound, so the file is one of 1.png to 41.png in
        /// Resource\backgrounds next to the running executable; a new Random is created on every
        /// call.
        /// </summary>
        private System.Windows.Media.ImageBrush GetImageBrushFromRandomPath(System.Windows.Media.Stretch stretch)
        {
            string mainPath = Process.GetCurrentProcess().MainModule.FileName;
            string dirPath = Path.GetDirectoryName(mainPath);
            string path = Path.Combine(dirPath, "Resource", "backgrounds");

            var imageRand = new Random().Next(1, 42);
            string imageBackName = $"{imageRand}.png";
            path = Path.Combine(path, imageBackName);

            return GetImageBrushFromPath(path, stretch, 1.0);
        }

        private System.Windows.Media.ImageBrush GetImageBrushFromPath(string path, System.Windows.Media.Stretch stretch, double opacity)
        {
            ImageBrush imageBrush;
            // Pack URIs under images/backgrounds/ are redirected to files on disk. For example,
            // ".../images/backgrounds/7.png" becomes "<exe folder>\Resource\backgrounds/7.png":
            // the replaced text omits the trailing slash that the Contains check requires, so the
            // slash stays in the path.
            if (path.Contains("pack://application:,,,/ChatWpfLibrary;component/images/backgrounds/"))
            {
                string mainPath = Process.GetCurrentProcess().MainModule.FileName;
                string dirPath = Path.GetDirectoryName(mainPath);

                var backgroundPath = Path.Combine(dirPath, "Resource", "backgrounds");


                path = path.Replace("pack://application:,,,/ChatWpfLibrary;component/images/backgrounds", backgroundPath);
            }
            // BeginInit and EndInit must bracket the UriSource assignment, as BitmapImage
            // requires. Other pack URIs and plain file paths load unchanged through
            // RelativeOrAbsolute.
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            bitmap.EndInit();
            imageBrush = new ImageBrush(bitmap);
            imageBrush.Stretch = stretch;
            imageBrush.TileMode = TileMode.Tile;
            imageBrush.Opacity = opacity;
            // Once frozen, the brush cannot be modified, so a different background means assigning
            // a new brush to MainBackground.
            if (imageBrush.CanFreeze)
            {
                imageBrush.Freeze();
            }
            return imageBrush;
        }

        private System.Windows.Media.SolidColorBrush GetSolidColorBrushFromColor(string color)
        {
            var brush = new System.Windows.Media.SolidColorBrush((Color)(ColorConverter.ConvertFromString(color)));
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }
            return brush;
        }

        /// <summary>
        /// Uses darkLeft false, which puts the lighter tint at the top-left and the base color at
        /// the bottom-right.
        /// </summary>
        private System.Windows.Media.LinearGradientBrush GetLinearGradientBrushColor(string color)
        {
            return GetLinearGradientBrushColor(color, false);
        }

        /// <summary>
        /// Fixed two-stop diagonal brush that does not depend on any stored setting.
        /// </summary>
        private System.Windows.Media.LinearGradientBrush GetLinearGradientBrushColorBackground()
        {
            System.Windows.Media.LinearGradientBrush brush = new System.Windows.Media.LinearGradientBrush();
            brush.StartPoint = new System.Windows.Point(0, 0);
            brush.EndPoint = new System.Windows.Point(1, 1);

            System.Windows.Media.GradientStop stop1 = new System.Windows.Media.GradientStop();
            stop1.Color = (Color)(ColorConverter.ConvertFromString("#ccccff"));
            stop1.Offset = 0.0;
            brush.GradientStops.Add(stop1);

            System.Windows.Media.GradientStop stop2 = new System.Windows.Media.GradientStop();
            stop2.Color = (Color)(ColorConverter.ConvertFromString("#cce6ff"));
            stop2.Offset = 1.0;
            brush.GradientStops.Add(stop2);

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;

        }
        private System.Windows.Media.LinearGradientBrush GetLinearGradientBrushColor(string color, bool darkLeft)
        {
            System.Windows.Media.LinearGradientBrush brush = new System.Windows.Media.LinearGradientBrush();
            brush.StartPoint = new System.Windows.Point(0, 0);
            brush.EndPoint = new System.Windows.Point(1, 1);

            // The lighter stop comes from GetLighterColor, which returns an opaque color, while
            // the base stop keeps any alpha in the string; with "#33ebfaeb", only the base end is
            // translucent.
            var colorGradientLighter = this.GetLighterColor((Color)(ColorConverter.ConvertFromString(color)));
            var colorBase = (Color)(ColorConverter.ConvertFromString(color));

            // darkLeft picks which end holds the base color: true puts it at offset 0, at
            // StartPoint (0, 0), and false puts the lighter tint there.
            brush.GradientStops.Add(new GradientStop(darkLeft ? colorBase : colorGradientLighter, 0.0));
            brush.GradientStops.Add(new GradientStop(darkLeft ? colorGradientLighter : colorBase, 1.0));

            if (brush.CanFreeze)
            {
                brush.Freeze();
            }

            return brush;
        }

        public Brush hyperLinkBrushColor
        {
            get
            {
                if (_hyperlinkBrushColor == null)
                {
                    // Chosen from the darkMode field on first get: DARK gives one color, and every
                    // other value, including LIGHT, AUTO and -1 before DarkMode is read, gives the
                    // other.
                    _hyperlinkBrushColor = (Brush)(new BrushConverter().ConvertFromString(this.darkMode == (int)ChatManager.ColorMode.DARK ? "#99ffff" : "#007acc"));
                }
                return _hyperlinkBrushColor;
            }
            set
            {
                _hyperlinkBrushColor = value;
                OnPropertyChangedName("hyperLinkBrushColor");
            }
        }

        /// <summary>
        /// Keeps the largest channel and scales the other two by 0.92, truncating: (200, 100, 50)
        /// has red largest and becomes (200, 92, 46). Ties go to the earlier branch, so when red
        /// equals green, green and blue are the ones scaled.
        /// </summary>
        private Color GetDarkerColor(Color startColor)
        {
            byte r = startColor.R, g = startColor.G, b = startColor.B;
            const double factor = 0.92;

            if (r >= g && r >= b) // red is max
            {
                g = (byte)(g * factor);
                b = (byte)(b * factor);
            }
            else if (g >= r && g >= b) // green is max
            {
                r = (byte)(r * factor);
                b = (byte)(b * factor);
            }
            else // blue is max
            {
                r = (byte)(r * factor);
                g = (byte)(g * factor);
            }
            return Color.FromRgb(r, g, b);
        }


        /// <summary>
        /// Scales every channel by 1.1, caps at 255 and truncates: (200, 100, 50) becomes (220,
        /// 110, 55), and a channel of 240 becomes 255. Alpha is not carried over, because FromRgb
        /// always builds an opaque color.
        /// </summary>
        private Color GetLighterColor(Color startColor)
        {
            byte r = startColor.R, g = startColor.G, b = startColor.B;
            const double factor = 1.1;
            r = (byte)Math.Min(255, r * factor);
            g = (byte)Math.Min(255, g * factor);
            b = (byte)Math.Min(255, b * factor);
            return Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Replaces MainBackground from a TypeBackground code and a value whose meaning depends on
        /// the code: a path for the image codes, a color string for SINGLE_COLOR and
        /// GRADIENT_SINGLE_COLOR, and ignored for GRADIENT_DOUBLE_COLOR. Code 0 and unknown codes
        /// leave MainBackground untouched.
        /// </summary>
        public void UpdateBackground(int style, string value)
        {
            switch (style)
            {
                case 0:

                    break;
                case (int)ChatManager.TypeBackground.PERSONAL_IMAGE:
                    this.MainBackground = GetImageBrushFromPath(value, stretch: System.Windows.Media.Stretch.UniformToFill, opacity: 1.0);
                    break;
                case (int)ChatManager.TypeBackground.DEAFULT_IMAGE:
                    this.MainBackground = GetImageBrushFromPath(value);
                    break;
                case (int)ChatManager.TypeBackground.SINGLE_COLOR:
                    this.MainBackground = GetSolidColorBrushFromColor(value);
                    break;
                case (int)ChatManager.TypeBackground.GRADIENT_SINGLE_COLOR:
                    this.MainBackground = GetLinearGradientBrushColor(value);
                    break;
                case (int)ChatManager.TypeBackground.GRADIENT_DOUBLE_COLOR:
                    // Ignores value and picks a random file from Resource\backgrounds.
                    this.MainBackground = GetImageBrushFromRandomPath(System.Windows.Media.Stretch.UniformToFill);
                    break;
                case (int)ChatManager.TypeBackground.INTERNAL_IMAGE:
                    this.MainBackground = GetImageBrushFromPath(value, stretch: System.Windows.Media.Stretch.UniformToFill, opacity: 1.0);
                    break;
                default:
                    break;
            }
        }

        private Object _MainBackground;

        public Object MainBackground
        {
            get
            {
                // Reads the background field directly, so once Background has been loaded or set
                // to 5, every read builds a new brush from a random file and any assigned brush is
                // ignored.
                if (this.background == (int)ChatManager.TypeBackground.GRADIENT_DOUBLE_COLOR)
                {
                    return GetImageBrushFromRandomPath(System.Windows.Media.Stretch.UniformToFill);
                }
                if(_MainBackground != null) {
                    return _MainBackground;
                } else
                {
                    // With nothing assigned, each get builds a new brush from the same image as
                    // PathImagesDictionary entry 0, without caching it.
                    return GetImageBrushFromPath("pack://application:,,,/ChatWpfLibrary;component/images/back_light_white.jpg");
                }
            }
            set
            {
                _MainBackground = value;
                OnPropertyChangedName("MainBackground");
            }
        }

        public string LastBackgroundColor
        {
            get => _LastBackgroundColor;
            set
            {
                _LastBackgroundColor = value;
                OnPropertyChangedName("LastBackgroundColor");
            }
        }

        public string GroupMessageBackground
        {
            get => _GroupMessageBackground;
            set
            {
                _GroupMessageBackground = value;
                OnPropertyChangedName("GroupMessageBackground");
            }
        }

        public string TextColorOpposite
        {
            get => _TextColorOpposite;
            set
            {
                _TextColorOpposite = value;
                OnPropertyChangedName("TextColorOpposite");
            }
        }

        /// <summary>
        /// Fixed palette entries for XAML binding; getter-only, so they never change or notify.
        /// </summary>
        public string pink
        {
            get
            {
                return "#FFE0E6"; //light pink
            }
        }
        public string purple
        {
            get
            {
                return "#E6C9E6"; //light purple
            }
        }
        public string blue
        {
            get
            {
                return "#D4E6F1"; //polvere flash
            }
        }
        public string green
        {
            get
            {
                return "#D9FAD9";// light green
            }
        }

        public string orange
        {
            get
            {
                return "#FFCFAA";// light orange
            }
        }
        public string yellow
        {
            get
            {
                return "#FDF5E6";// light yellow
            }
        }
        public string lavender
        {
            get
            {
                return "#F2F2FF"; // lavender
            }
        }
        public string brown
        {
            get
            {
                return "#FCE5B3"; //light brown

            }
        }
        public string gray
        {
            get
            {
                return "#D3DCE6";
            }
        }

        public string peach_dark
        {
            get
            {
                return "#FFE8CC";
            }
        }
        public string peach
        {
            get
            {
                return "#FFE8C4";
            }
        }

        public string turquoise
        {
            get
            {
                return "#E0FFFF";
            }
        }

        public string thistle
        {
            get
            {
                return "#E6D8E6";
            }
        }

        public string sky
        {
            get
            {
                return "#BFEFFF";
            }
        }

        public string medium
        {
            get
            {
                return "#7FFFBF";
            }
        }

        public string hot
        {
            get
            {
                return "#FFAEB9";
            }
        }

        public string cyan
        {
            get
            {
                return "#E0FFFF";
            }
        }

        public string aquamarine
        {
            get
            {
                return "#C1FFC1";
            }
        }

        public string coral
        {
            get
            {
                return "#F5B7B1";
            }
        }

        public string lemon
        {
            get
            {
                return "#FFFFE0";
            }
        }

        public string white
        {
            get
            {
                return "#FFFFFF";
            }
        }


        //PART with getter and setter for settings and mantain data after restarting
        private int comboSend = -1;
        /// <summary>
        /// A negative value in these four fields means not loaded, so a negative number stored in
        /// the INI file is read again on every get.
        /// </summary>
        private int comboOpenChat = -1;
        private int darkMode = -1;

        private int background = -1;


        public int ComboToSendMessageType
        {
            get
            {
                if (comboSend < 0)
                {
                    string read = IniConfigurator.Read(ChatManager.SENDING_COMBO, header: ChatManager.CHAT);
                    if (read != null && read.Length > 0)
                    {
                        // Int32.Parse throws on a non-numeric stored value, whereas
                        // ComboToOpenChatType falls back to 1.
                        comboSend = Int32.Parse(read);
                    }
                    else
                    {
                        comboSend = 0; //enter is send
                    }
                }
                return comboSend;
            }
            // Caches the mode without writing to the INI file or raising PropertyChanged;
            // ComboToSendMessage reads it on each key event.
            set
            {
                comboSend = value;
            }
        }

        public int ComboToOpenChatType
        {
            get
            {
                if (comboOpenChat < 0)
                {
                    string read = IniConfigurator.Read(ChatManager.OPENING_COMBO, header: ChatManager.CHAT);
                    if (read != null && read.Length > 0)
                    {
                        // TryParse writes 0 into comboOpenChat when it fails, so the fallback to 1
                        // has to come after it.
                        if (!Int32.TryParse(read, out comboOpenChat))
                        {
                            comboOpenChat = 1;
                        }
                    }
                    else
                    {
                        comboOpenChat = 1; //Popup default search and scroll
                    }
                }
                return comboOpenChat;
            }
            set
            {
                comboOpenChat = value;
            }
        }

        public int DarkMode
        {
            get
            {
                if (darkMode < 0)
                {
                    string read = IniConfigurator.Read(ChatManager.DARK_MODE, header: ChatManager.CHAT);
                    if (read != null && read.Length > 0)
                    {
                        darkMode = Int32.Parse(read);
                    }
                    else
                    {
                        darkMode = (int)ChatManager.ColorMode.LIGHT; //light mode by default
                    }
                }
                return darkMode;
            }
            set
            {
                // DarkMode itself raises no notification and the palette is not reapplied here.
                // Assigning SettingsBackColor makes bindings read it again, and clearing the
                // hyperlink cache before passing the getter's result back through the setter
                // recomputes the color for the new mode and notifies.
                darkMode = value;
                this.SettingsBackColor = "";
                this._hyperlinkBrushColor = null;
                this.hyperLinkBrushColor = this.hyperLinkBrushColor;
            }
        }

        public int Background
        {
            get
            {
                if (background < 0)
                {
                    string read = IniConfigurator.Read(ChatManager.BACKGROUND, header: ChatManager.CHAT);
                    if (read == null || read.Length == 0)
                    {
                        // A missing value becomes "1", which is DEAFULT_IMAGE; a non-numeric value
                        // makes Int32.Parse throw.
                        read = "1";
                    }
                    background = Int32.Parse(read);
                }
                return background;
            }
            set
            {
                background = value;
            }
        }

        /// <summary>
        /// null means not loaded; a missing value falls back to "#f2f2f2". This setter notifies,
        /// while the BackgroundImage setter does not.
        /// </summary>
        private string backgroundColor = null;
        public string BackgroundColor
        {
            get
            {
                if (backgroundColor == null)
                {
                    string read = IniConfigurator.Read(ChatManager.BACKGROUND_COLOR, header: ChatManager.CHAT);
                    if (read == null || read.Length == 0)
                    {
                        read = "#f2f2f2";
                    }
                    backgroundColor = read;
                }
                return backgroundColor;
            }
            set
            {
                backgroundColor = value;
                OnPropertyChangedName("BackgroundColor");
            }
        }

        private string backgroundImage = null;
        public string BackgroundImage
        {
            get
            {
                if (backgroundImage == null)
                {
                    string read = IniConfigurator.Read(ChatManager.BACKGROUND_IMAGE, header: ChatManager.CHAT);
                    // Stored paths containing "WpfLibrary2" are replaced with PathImagesDictionary
                    // entry 0, the same as an empty value.
                    if (read == null || read.Length == 0 || read.Contains("WpfLibrary2"))
                    {
                        read = ChatManager.PathImagesDictionary[0];
                    }
                    backgroundImage = read;
                }
                return backgroundImage;
            }
            set
            {
                backgroundImage = value;
            }
        }

        public bool ComboToSendMessage(System.Windows.Input.KeyEventArgs e)
        {
            // Modifiers come from the static Keyboard state, not from e. Any mode other than 0, 1
            // or 2 returns false for every key.
            switch (this.ComboToSendMessageType)
            {
                case 0: //enter is send
                    // Mode 0 sends on Enter only when neither Shift nor Control is held; Alt is
                    // not checked, so Alt+Enter also sends.
                    if (e.Key == Key.Enter && ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 && (Keyboard.Modifiers & ModifierKeys.Control) == 0))
                    {
                        return true;
                    }
                    break;
                case 1://control + enter is send
                    // Mode 1 needs Control; Shift is not checked, so Ctrl+Shift+Enter also sends.
                    if (e.Key == Key.Enter && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
                    {
                        return true;
                    }
                    break;
                case 2: //shift + enter is send
                    // Mode 2 needs Shift; Control is not checked, so Ctrl+Shift+Enter sends in
                    // this mode as well.
                    if (e.Key == Key.Enter && ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift))
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Applies one preset by index. styleID must be a key in both PathImagesDictionary and
        /// ColorsDictionary, 0 to 4, or the lookup throws KeyNotFoundException. Each assignment
        /// goes through a setter, so bound properties are notified, and values that came from the
        /// INI file are replaced in memory only.
        /// </summary>
        public void ChangeStyle(int styleID)
        {
            // Uses the default-image brush settings, no stretch and 0.8 opacity; in the
            // constructor, the UpdateBackground call that follows can replace it.
            this.MainBackground = GetImageBrushFromPath(ChatManager.PathImagesDictionary[styleID]);
            this.OtherColor = ChatManager.ColorsDictionary[styleID].ElementAt(0);
            this.PersonalColor = ChatManager.ColorsDictionary[styleID].ElementAt(1);
            this.CorniceColor = ChatManager.ColorsDictionary[styleID].ElementAt(2);
            this.OtherColorLight = ChatManager.ColorsDictionary[styleID].ElementAt(3);
            this.PersonalColorLight = ChatManager.ColorsDictionary[styleID].ElementAt(4);
            this.TextColor = ChatManager.ColorsDictionary[styleID].ElementAt(5);
            this.ImageTintColor = ChatManager.ColorsDictionary[styleID].ElementAt(6);
            this.TextColorLight = ChatManager.ColorsDictionary[styleID].ElementAt(7);
            this.OtherColorDark = ChatManager.ColorsDictionary[styleID].ElementAt(8);
            this.PersonalColorDark = ChatManager.ColorsDictionary[styleID].ElementAt(9);
            this.GroupMessageBackground = ChatManager.ColorsDictionary[styleID].ElementAt(10);
            this.TextColorOpposite = ChatManager.ColorsDictionary[styleID].ElementAt(11);
            this.CorniceColorLight = ChatManager.ColorsDictionary[styleID].ElementAt(12);
            this.CorniceColorDark = ChatManager.ColorsDictionary[styleID].ElementAt(13);
            this.CorniceColorAFewDark = ChatManager.ColorsDictionary[styleID].ElementAt(14);
            // Column 5 feeds both TextColor and BubbleTextColor; assigning BubbleTextColor also
            // rebuilds BubbleTextColorBrush.
            BubbleTextColor = ChatManager.ColorsDictionary[styleID].ElementAt(5);
        }
    }
}
