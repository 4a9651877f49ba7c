/*
 * Appearance settings panel with a light, dark and auto colour-mode row, background cards and
 * colour-picker buttons. Each card is a Border whose Tag holds a numeric background id. A hovered
 * card rises through an animated drop-shadow depth, and the selected card stays raised.
 * settings.background_id is the shared state that decides which card counts as selected: it is
 * read on load and hover and rewritten on click. Clicks on certain card ids also open a picker
 * through the ViewModel.
 */
using Emoji.Wpf;
using ChatWpfLibrary.objects;
using ChatWpfLibrary.ViewModels;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Path = System.IO.Path;

namespace ChatWpfLibrary.Settings
{
    /// <summary>
    /// Logica di interazione per UserControlLayout.xaml
    /// </summary>
    public partial class UserControlLayout : UserControl
    {
        /// <summary>
        /// Card ids match the Tag values. Only SINGLE_COLOR is read from this enum here; the
        /// personal and internal image cases are compared against ChatManager.TypeBackground.
        /// </summary>
        public enum TypeBackground
        {
            PERSONAL_IMAGE = -1,
            DEAFULT_IMAGE = 1,
            SINGLE_COLOR = 2,
            GRADIENT_SINGLE_COLOR = 4,
            GRADIENT_DOUBLE_COLOR = 5
        };

        private SettingsViewModel settings;
        /// <summary>
        /// The mode button currently highlighted, kept so the next selection can clear it.
        /// </summary>
        private Button LastButton;
        /// <summary>
        /// The card currently raised as selected, or null until one matches on load or is clicked.
        /// </summary>
        private Border lastSelectedBorder;
        public UserControlLayout(SettingsViewModel settings)
        {
            Domain.Util.Logger.D("> Init layout components");
            InitializeComponent();
            this.settings = settings;
            Domain.Util.Logger.D("> Set color buttons");
            
            // DarkMode is passed as a ChatManager.ColorMode number, not as a boolean.
            setColorButtonMode(settings.ChatManager.DarkMode);
        }

        private void Button_Dark_Mode(object sender, RoutedEventArgs e)
        {
            setColorButtonMode((int)ChatManager.ColorMode.DARK);
            settings.SetColorMode((int)ChatManager.ColorMode.DARK);
        }
        private void Button_Light_Mode(object sender, RoutedEventArgs e)
        {
            setColorButtonMode((int)ChatManager.ColorMode.LIGHT);
            settings.SetColorMode((int)ChatManager.ColorMode.LIGHT);
        }
        private void Button_Auto_Mode(object sender, RoutedEventArgs e)
        {
            setColorButtonMode((int)ChatManager.ColorMode.AUTO);
            settings.SetColorMode((int)ChatManager.ColorMode.AUTO);
        }
        private void setColorButtonMode(int mode)
        {
            // No button is highlighted on the first call, so the light button stands in as the
            // previous one and clearing it does no harm.
            if (LastButton == null)
                LastButton = ButtonLightMode;

            // A mode outside the three known values leaves every highlight unchanged.
            switch (mode)
            {
                case (int)ChatManager.ColorMode.LIGHT:
                    LastButton.Background = new SolidColorBrush(Colors.Transparent);
                    ButtonLightMode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#22666666"));
                    LastButton = ButtonLightMode;
                    break;

                case (int)ChatManager.ColorMode.DARK:
                    LastButton.Background = new SolidColorBrush(Colors.Transparent);
                    ButtonDarkMode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#22666666"));
                    LastButton = ButtonDarkMode;
                    break;

                case (int)ChatManager.ColorMode.AUTO:
                    LastButton.Background = new SolidColorBrush(Colors.Transparent);
                    ButtonAutoMode.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#22666666"));
                    LastButton = ButtonAutoMode;
                    break;
            }
        }

        private void GradientBackgroundBorder_Loaded(object sender, RoutedEventArgs e)
        {
            // Tag is parsed as an int on each event, so every card needs a numeric Tag or
            // int.Parse throws. The card matching the saved background is raised to depth 10 and
            // remembered.
            if (settings.background_id == int.Parse(((Border)sender).Tag.ToString()))
            {
                ElevationAnimation((Border)sender, true, true);
                lastSelectedBorder = (Border)sender;
            }
        }

        private void ElevationAnimation(Border border, bool up, bool selected)
        {
            DoubleAnimation a = new DoubleAnimation();
            a.From = up ? 0 : null; // lowered from the depth it has: a card selected on load stands at 10, one raised by the mouse at 8
            // Hovering an unselected card animates depth 0 to 8, a card selected on load goes 0 to
            // 10, and lowering always ends at 0.
            a.To = up? (selected ? 10 : 8) : 0; 
            a.Duration = TimeSpan.FromSeconds(0.2);

            Storyboard st = new Storyboard();
            st.Children.Add(a);
            Storyboard.SetTarget(a, border);
            // This path needs the Border to carry a DropShadowEffect as its Effect, whose depth is
            // what animates.
            Storyboard.SetTargetProperty(a, new PropertyPath(
                "(Border.Effect).(DropShadowEffect.ShadowDepth)"));
            st.Begin();
        }

        private void GradientBackgroundBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // The selected card is skipped here so hovering never lowers it.
            if (settings.background_id != int.Parse(((Border)sender).Tag.ToString()))
                ElevationAnimation((Border)sender, true, false);
        }
        private void GradientBackgroundBorder_MouseLeave(object sender, MouseEventArgs e)
        {   
            if (settings.background_id != int.Parse(((Border)sender).Tag.ToString()))
                ElevationAnimation((Border)sender, false, false);
        
        }

        /// <summary>
        /// The picker opens before the same-card check, so clicking the card that is already
        /// selected opens it again.
        /// </summary>
        private void GradientBackgroundBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (int.Parse(((Border)sender).Tag.ToString()) == (int)TypeBackground.SINGLE_COLOR)
            {
                settings.OpenColorPicker(Container, SettingsViewModel.COLOR_PICKER_TYPE.BACKGROUND);
            }
            else if (int.Parse(((Border)sender).Tag.ToString()) == (int)ChatManager.TypeBackground.PERSONAL_IMAGE)
            {
                settings.openImagePicker();
            }
            else if (int.Parse(((Border)sender).Tag.ToString()) == (int)ChatManager.TypeBackground.INTERNAL_IMAGE)
            {
                settings.OpenInternalImagePicker(Container);
            }
            // Clicking the selected card again ends here; it stays raised and background_id is
            // left as it is.
            if (lastSelectedBorder != null && lastSelectedBorder.Equals((Border)sender))
                return;

            // Only the previous card is lowered. The clicked card is not animated here, so it
            // keeps the depth 8 it reached on hover.
            if (lastSelectedBorder != null)
                ElevationAnimation(lastSelectedBorder, false, false);
            lastSelectedBorder = (Border)sender;
            // With background_id set after the lowering, the new card counts as selected, and
            // MouseLeave no longer lowers it.
            settings.background_id = int.Parse(lastSelectedBorder.Tag.ToString());
        }

        /// <summary>
        /// Each picker button opens the shared colour picker in Container; the buttons differ only
        /// in the COLOR_PICKER_TYPE they pass.
        /// </summary>
        private void PickColorPersonal_Click(object sender, RoutedEventArgs e)
        {
            settings.OpenColorPicker(Container, SettingsViewModel.COLOR_PICKER_TYPE.PERSONAL_COLOR);
        }

        private void PickColorOther_Click(object sender, RoutedEventArgs e)
        {
            settings.OpenColorPicker(Container, SettingsViewModel.COLOR_PICKER_TYPE.OTHER_COLOR);
        }

        private void PickColorCorcnice_Click(object sender, RoutedEventArgs e)
        {
            settings.OpenColorPicker(Container, SettingsViewModel.COLOR_PICKER_TYPE.CORNICE_COLOR);
        }
    }
}
