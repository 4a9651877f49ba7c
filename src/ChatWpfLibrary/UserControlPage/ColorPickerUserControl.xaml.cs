/*
 * A pop-up for choosing a colour. The user can click a swatch Border, whose Tag holds the colour
 * string, or drag a marker across one of two palette Borders, where the pixel under the marker is
 * read from the screen. Pressing a palette starts a drag: the marker is added to CanvasColor and
 * the mouse is captured. Each move then clamps the marker, samples a pixel and updates the marker
 * fill, Preview and ColorPicked. Mouse-up ends the drag. A left click on the grid or a swatch
 * reports ColorPicked to settings for Type, then closes the container unless a drag is still
 * running.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ChatWpfLibrary.ViewModels;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace ChatWpfLibrary.UserControlPage
{
        public partial class ColorPickerUserControl
    {
        private readonly SettingsViewModel settings;
        private readonly SettingsViewModel.COLOR_PICKER_TYPE Type;
        /// <summary>
        /// Set on a palette press and cleared on mouse-up. CloseAll reads it to keep the pop-up
        /// open during a drag.
        /// </summary>
        private bool startDrag;

        /// <summary>
        /// Stays null until a colour is chosen, so CloseAll reports nothing before then. Holds
        /// either a "#RRGGBB" string from a palette or a swatch's Tag text as it stands.
        /// </summary>
        private string ColorPicked;
        private Rectangle _circleFull;
        /// <summary>
        /// Created once and reused for every drag. The same instance is added to CanvasColor on
        /// each press and removed on release.
        /// </summary>
        private Rectangle CircleFull
        {
            get
            {
                if (_circleFull == null)
                {
                    _circleFull = new Rectangle()
                    {
                        Fill = Brushes.White,
                        Stroke = Brushes.WhiteSmoke,
                        StrokeThickness = 0,
                        Width = 20,
                        Height = 20,
                        Name = "Choose"
                    };
                }
                return _circleFull;
            }
        }

        /// <summary>
        /// 0 selects Rectangle0. Any other value selects Rectangle1.
        /// </summary>
        private int palette;
        
        private Point LastValidePoint;
        public ColorPickerUserControl(SettingsViewModel settings, SettingsViewModel.COLOR_PICKER_TYPE type)
        {
            this.settings = settings;
            this.Type = type;
            InitializeComponent();

        }
        
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseAll();
        }

        private void CloseAll()
        {

            if (ColorPicked != null)
            {
                settings.ColorPickerResult(Type, ColorPicked);
            }

            // While a drag is in progress the result is still reported, but the container stays
            // open.
            if (!startDrag)
            {
                settings.CloseContainer();
            }

        }
        
        private void Rectangle0_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startDrag = true;
            // The palette's Tag must parse as an integer, or int.Parse throws.
            palette = int.Parse(((Border)sender).Tag.ToString());
            CanvasColor.Children.Add(CircleFull);
            // Capturing the mouse keeps MouseMove and MouseUp arriving here even when the pointer
            // leaves the palette.
            Mouse.Capture(this);
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (startDrag)
            {
                Point position = e.GetPosition(this);

                Border border;
                if (palette == 0)
                {
                    border = Rectangle0;

                }
                else
                {
                    border = Rectangle1;
                }
                var locationFromScreen = border.TranslatePoint(new Point(0,0), this);
                // Keeps the marker inside the palette. For example, a border at X=10 that is 200
                // wide, with a 20-wide marker, allows x from 10 to 190, so a pointer at 250 gives
                // 190.
                var x = Math.Max(locationFromScreen.X, Math.Min(position.X, locationFromScreen.X + border.ActualWidth - CircleFull.ActualWidth));
                var y = Math.Max(locationFromScreen.Y, Math.Min(position.Y, locationFromScreen.Y + border.ActualHeight - CircleFull.Height - 2));
                Canvas.SetLeft(CircleFull, x);
                Canvas.SetTop(CircleFull, y);


                // the palettes change colour only from left to right: the colour is read on their bottom row, which the marker never covers
                LastValidePoint = new Point(x, locationFromScreen.Y + border.ActualHeight - 1);
                getScrColor(LastValidePoint, palette);
            }
        }

        public System.Drawing.Color getScrColor(Point location, int palette)
        {
            using System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(1, 1);
            using System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bmp);
            // Converts control coordinates to screen coordinates so CopyFromScreen can copy that
            // single pixel. The colour is whatever is currently drawn there.
            var locationScreen = PointToScreen(location);
            graphics.CopyFromScreen((int)locationScreen.X, (int)locationScreen.Y, 0, 0, new System.Drawing.Size(1, 1));
            System.Drawing.Color color = bmp.GetPixel(0, 0);


            ChooseColor(color, palette);
            return color;
        }

        private void ChooseColor(System.Drawing.Color col, int palette)
        {
            System.Windows.Media.Color paintcolor = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
            CircleFull.Fill = new SolidColorBrush(paintcolor);
            Preview.Background = new SolidColorBrush(paintcolor);
            // Alpha is dropped. For example, R=255, G=128, B=0 gives "#FF8000".
            this.ColorPicked = "#" + paintcolor.R.ToString("X2") + paintcolor.G.ToString("X2") + paintcolor.B.ToString("X2");

            // A colour picked on the second palette is also stored as ChatManager's
            // LastBackgroundColor.
            if (palette == 1)
            {
                ChatManager.Instance.LastBackgroundColor = this.ColorPicked;
            }
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (startDrag)
            {
                Mouse.Capture(null);
                // WPF throws if an element that already has a parent is added again, so the marker
                // must be removed before the next press adds it back.
                CanvasColor.Children.Remove(CircleFull);
            }
            startDrag = false;
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The swatch's Tag is used unchanged as the chosen colour.
            ColorPicked = ((Border)sender).Tag.ToString();
            CloseAll();
        }
    }
}
