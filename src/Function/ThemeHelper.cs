/*
 * Supplies the WPF look: it chooses a MahApps.Metro theme dictionary, Dark.Cyan or Light.Blue,
 * from whether Outlook is in dark mode, and loads the add-in's own style and image dictionaries
 * lazily. Brush, style, template and image getters call InitializeAllResource first, swallow
 * lookup errors and return null or a fixed fallback brush. LoadCurrentTheme swaps the theme
 * dictionary into an element's merged dictionaries. The static ThemeName and AccentName are shared
 * by all instances; they are read from the registry in the constructor and written back on each
 * change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Data;
using System.Windows.Interop;
using ZenveRo.Converters;
using ZenveRo.ViewModels;
using Application = System.Windows.Application;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Icon = System.Drawing.Icon;
using Image = System.Windows.Controls.Image;

namespace ZenveRo.Function
{
    internal class ThemeHelper : IRegistryBase
    {
        /// <summary>
        /// Pack URIs of the add-in's own XAML dictionaries, loaded into GenericResource and
        /// ImageResource.
        /// </summary>
        public static readonly Uri GenericUri = new Uri("/ZenveRo;component/Themes/Generic.xaml", UriKind.RelativeOrAbsolute);
        public static readonly Uri ImageUri = new Uri("/ZenveRo;component/Themes/Image.xaml", UriKind.RelativeOrAbsolute);

        /// <summary>
        /// A merged dictionary whose Source starts with this prefix counts as a theme dictionary,
        /// and RemoveThemeFromDictionaries strips those out.
        /// </summary>
        public static readonly string ThemesPrefix = @"pack://application:,,,/MahApps.Metro;component/Styles/Themes/";
        public static readonly string ThemeLight = "Light";
        public static readonly string ThemeDark = "Dark";

        public static readonly string AccentLightDefault = "Blue";
        public static readonly string AccentDarkDefault = "Cyan";

        public static readonly string TgbTheme;
        public static readonly string TgbAccent;

        /// <summary>
        /// Each dictionary stays null until InitializeAllResource loads it; RefreshThemeResource
        /// also rebuilds ThemeResource.
        /// </summary>
        public System.Windows.ResourceDictionary ThemeResource;
        public System.Windows.ResourceDictionary GenericResource;
        public System.Windows.ResourceDictionary ImageResource;

        /// <summary>
        /// These are static, so a change through one instance is seen by all. They hold names with
        /// the TgbTheme or TgbAccent prefix removed, and SaveConfig persists them.
        /// </summary>
        public static string ThemeName = null;
        public static string AccentName = null;

        public string ThemeStylesName
        {
            get
            {
                return (GlobalHelper.CurrentOutlook.IsOutlookDarkTheme()? ThemeDark : ThemeLight);
            }
        }

        public string FixAccentName
        {
            get
            {
                return (GlobalHelper.CurrentOutlook.IsOutlookDarkTheme()? AccentDarkDefault : AccentLightDefault);
            }
        }
        public Uri ThemeUri
        {
            get
            {
                // The URI depends only on Outlook's dark-mode state, not on ThemeName or
                // AccentName: dark mode gives ".../Themes/Dark.Cyan.xaml", otherwise
                // ".../Themes/Light.Blue.xaml".
                return new Uri($"{ThemesPrefix}{ThemeStylesName}.{FixAccentName}.xaml", UriKind.Absolute);
            }
        }

        public Brush ThemeBackground
        {
            get
            {
                try
                {
                    // GetThemeBrush returns null when the dictionary or the key is missing, so ??
                    // covers that case and the catch covers anything else; the next three
                    // properties follow the same pattern.
                    return GetThemeBrush("MahApps.Brushes.ThemeBackground") ?? Brushes.White;
                }
                catch
                {
                    return Brushes.White;
                }
            }
        }
        public Brush ThemeForeground
        {
            get
            {
                try
                {
                    return GetThemeBrush("MahApps.Brushes.ThemeForeground") ?? Brushes.Black;
                }
                catch
                {
                    return Brushes.Black;
                }
            }
        }
        public Brush ThemeAccent
        {
            get
            {
                try
                {
                    return GetThemeBrush("MahApps.Brushes.Accent") ?? Brushes.DarkGreen;
                }
                catch
                {
                    return Brushes.DarkGreen;
                }
            }
        }
        public Brush ThemeLightAccent
        {
            get
            {
                try
                {
                    // Dark mode uses the Accent brush and light mode the Accent4 brush, with
                    // OrangeRed when the chosen key yields nothing.
                    return ((GlobalHelper.CurrentOutlook.IsOutlookDarkTheme())? GetThemeBrush("MahApps.Brushes.Accent") : GetThemeBrush("MahApps.Brushes.Accent4")) ?? Brushes.OrangeRed;
                }
                catch
                {
                    return Brushes.OrangeRed;
                }
            }
        }
        public Brush White
        {
            get
            {
                return Brushes.White;
            }
        }
        public Brush Black
        {
            get
            {
                return Brushes.Black;
            }
        }
        public Brush LightGray
        {
            get
            {
                return Brushes.LightGray;
            }
        }
        public Brush Gray
        {
            get
            {
                return Brushes.Gray;
            }
        }

        public Brush Transparent
        {
            get
            {
                return Brushes.Transparent;
            }
        }

        public System.Drawing.Color ConvertWPFColorToDrawingColor(Brush aWPFBrush)
        {
            // The cast needs a SolidColorBrush: any other brush type throws InvalidCastException
            // and null throws NullReferenceException, and neither is caught here. Alpha is copied
            // along with RGB.
            Color wpfColor = ((SolidColorBrush)aWPFBrush).Color;
            return System.Drawing.Color.FromArgb(wpfColor.A, wpfColor.R, wpfColor.G, wpfColor.B);
        }
        
        public ThemeHelper()
        {
            try
            {
                ThemeResource = null;
                GenericResource = null;
                // Loads the saved theme and accent names, and any failure is swallowed so
                // construction still succeeds.
                InitializeConfig();
            }
            catch
            {
            }
        }

        public void InitializeAllResource()
        {
            try
            {
                if (ThemeResource == null)
                {
                    // The theme load has its own catch, so a missing theme leaves ThemeResource
                    // null while the generic and image dictionaries still load. A failure on
                    // GenericResource reaches the outer catch and skips ImageResource until the
                    // next call.
                    try
                    {
                        ThemeResource = new ResourceDictionary() { Source = ThemeUri };
                    }
                    catch
                    {
                    }
                }
                if (GenericResource == null)
                {
                    GenericResource = new ResourceDictionary { Source = GenericUri };
                }
                if (ImageResource == null)
                {
                    ImageResource = new ResourceDictionary { Source = ImageUri };
                }
            }
            catch
            {
            }
        }

        public void ChangeThemeName(string aName)
        {
            // The prefix is stripped, so "TgbThemeDark" stores "Dark"; a null name throws out of
            // this method.
            ThemeName = aName.Replace("TgbTheme", "");
            RefreshThemeResource();
        }

        public bool IsThemeName(string aName)
        {
            // Compares after the same stripping, so both "TgbThemeLight" and "Light" match a
            // stored "Light".
            aName = aName.Replace("TgbTheme", "");
            return (ThemeName == aName);
        }

        public void ChangeAccentName(string aName)
        {
            AccentName = aName.Replace("TgbAccent", "");
            RefreshThemeResource();
        }
        public bool IsAccentName(string aName)
        {
            aName = aName.Replace("TgbAccent", "");
            return (AccentName == aName);
        }

        public void RefreshThemeResource()
        {
            try
            {
                // The names are persisted first, then the ribbon is refreshed and a new
                // ThemeResource is built; a ribbon failure skips the rebuild. Elements that
                // already merged the old dictionary keep it until LoadCurrentTheme runs on them
                // again.
                SaveConfig();
                GlobalHelper.CurrentRibbon.UpdateRibbonUI();
                ThemeResource = new ResourceDictionary() { Source = ThemeUri };
            }
            catch
            {
            }
        }

        public void RemoveExistingTheme(FrameworkElement aElement)
        {
            try
            {
                RemoveThemeFromDictionaries(aElement.Resources.MergedDictionaries);
            }
            catch
            {
            }
        }

        private void RemoveThemeFromDictionaries(Collection<ResourceDictionary> dictionaries)
        {
            ResourceDictionary toRemove = null;
            foreach (var dictionary in dictionaries)
            {
                if (dictionary.Source != null && dictionary.Source.ToString().StartsWith(ThemesPrefix))
                {
                    // Only the last match at each level is remembered. It is removed after the
                    // loop, because changing a collection during foreach throws.
                    toRemove = dictionary;
                }
                else
                {
                    // Non-theme dictionaries are searched recursively, but the nested dictionaries
                    // of a matching one are not.
                    RemoveThemeFromDictionaries(dictionary.MergedDictionaries);
                }
            }
            if (toRemove != null)
            {
                dictionaries.Remove(toRemove);
            }
        }

        public void LoadCurrentTheme(FrameworkElement aElement)
        {
            try
            {
                InitializeAllResource();
                // Without a theme dictionary, the element keeps whatever theme it already has.
                if (ThemeResource == null)
                {
                    return;
                }
                // Removing the old theme first keeps repeated calls from stacking theme
                // dictionaries on the element.
                RemoveExistingTheme(aElement);
                aElement.Resources.MergedDictionaries.Add(ThemeResource);
            }
            catch
            {
            }
        }

        public Brush GetThemeBrush(string aBrushName)
        {
            try
            {
                InitializeAllResource();
                // The indexer yields null for a missing key; a null ThemeResource or a value that
                // is not a Brush throws, and the catch returns null.
                return (Brush)ThemeResource[aBrushName];
            }
            catch
            {
            }

            return null;
        }

        public Style GetGenericStyle(string aStyleName)
        {
            try
            {
                InitializeAllResource();
                return (Style)GenericResource[aStyleName];
            }
            catch
            {
            }

            return null;
        }

        public DataTemplate GetImageTemplate(string aResourceName, bool aBigSize = false)
        {
            try
            {
                if (string.IsNullOrEmpty(aResourceName))
                {
                    return null;
                }
                InitializeAllResource();
                // Large variants use the name with 32 appended, so "Mail" becomes "Mail32".
                string name = (aBigSize ? (aResourceName + "32") : aResourceName);
                return (DataTemplate)ImageResource[name];
            }
            catch
            {
            }

            return null;
        }

        public ContentControl GetContentControl(string aResourceName)
        {
            // No binding here: the template is looked up once and is null if the resource is
            // missing.
            return new ContentControl
            {
                ContentTemplate = GetImageTemplate(aResourceName)
            };
        }

        public ContentControl GetContentControl(string aResourceName, string aBindingPath)
        {
            ContentControl control = new ContentControl();
            try
            {
                // When the binding updates, the bound value goes through this converter, which
                // also holds aResourceName, and its result becomes the ContentTemplate; a setup
                // failure returns a control with no template.
                ImageContentConverterSize converter = new ImageContentConverterSize
                {
                    ResourceName = aResourceName
                };

                Binding binding = new Binding(aBindingPath)
                {
                    Converter = converter
                };

                control.SetBinding(ContentControl.ContentTemplateProperty, binding);
            }
            catch
            {
            }
            return control;
        }

        public ImageSource GetImageSource(string aResourceName, bool aBigSize = false)
        {
            try
            {
                InitializeAllResource();
                string name = (aBigSize ? (aResourceName + "32") : aResourceName);
                return (ImageSource)ImageResource[name];
            }
            catch
            {
            }

            return null;
        }

        public Image GetImageControl(string aResourceName, string aBindingPath)
        {
            Image image = new Image();
            try
            {
                // Image.Source follows the bound value through this converter, which holds
                // aResourceName; a setup failure returns an Image with no source.
                BooleanToImageConverter converter = new BooleanToImageConverter
                {
                    ResourceName = aResourceName
                };
                var binding = new Binding(aBindingPath)
                {
                    Converter = converter
                };
                image.SetBinding(Image.SourceProperty, binding);
            }
            catch
            {
            }
            return image;
        }

        public ImageSource ConvertIconToImageSource(Icon aIcon)
        {
            try
            {
                using (Bitmap bitmap = aIcon.ToBitmap())
                using (MemoryStream ms = new MemoryStream())
                {
                    // Encoding to PNG keeps the icon's alpha channel in the stream the BitmapImage
                    // reads.
                    bitmap.Save(ms, ImageFormat.Png);
                    ms.Position = 0;

                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // OnLoad makes EndInit read the whole stream at once, so disposing the stream
                    // at the end of the using block does not affect the image.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = ms;
                    bitmapImage.EndInit();
                    // Freezing makes the image read-only and usable from other threads.
                    bitmapImage.Freeze();
                    return bitmapImage;
                }
            }
            catch
            {
            }
            return null;
        }

        public System.Windows.Controls.Image GetViewImageControl(string aResourceName)
        {
            try
            {
                int dpi = GlobalHelper.CurrentRibbon.GetDpiFromWindow(GlobalHelper.CurrentOutlook.Hwnd);
                int viewSize = GlobalHelper.CurrentRibbon.GetViewImageSizeByDpi(96, dpi);
                // The name carries a DPI-dependent size suffix: "Send" with a view size of 24
                // looks up "Send_24". A missing resource, or one that is not a Bitmap, returns
                // null.
                string resourceName = $@"{aResourceName}_{viewSize}";

                var resource = ZenveRo.Properties.Resources.ResourceManager.GetObject(resourceName);
                if (resource == null)
                {
                    return null;
                }
                if (resource is System.Drawing.Bitmap bitmap)
                {
                    // The bitmap goes through an HICON so ConvertIconToImageSource can be reused.
                    // The finally destroys the handle, which Icon.FromHandle does not own, only
                    // after the image has copied the pixels.
                    IntPtr hIcon = bitmap.GetHicon();
                    try
                    {
                        // 将 System.Drawing.Icon 转换为 System.Windows.Media.ImageSource
                        ImageSource imageSource = ConvertIconToImageSource(System.Drawing.Icon.FromHandle(hIcon));
                        // Stretch.None shows the bitmap at its own pixel size instead of scaling
                        // it to the layout slot.
                        return new Image
                        {
                            Source = imageSource,
                            Stretch = System.Windows.Media.Stretch.None
                        };
                    }
                    finally
                    {
                        WinAPI.DestroyIcon(hIcon);
                        bitmap.Dispose();
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public string RegConfigPath { get; set; }

        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                // When no registry helper exists, RegConfigPath keeps its previous value.
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryCommonPath;
            }
        }

        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
                // ThemeLight and AccentLightDefault are passed as the defaults for missing values.
                // If the registry helper is null, the exception is swallowed and the static names
                // keep their previous values.
                ThemeName = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, "ThemeName", ThemeLight, false);
                AccentName = GlobalHelper.CurrentRegistry.ReadValueFromRegistry<string>(RegConfigPath, "AccentName", AccentLightDefault, false);
            }
            catch
            {
            }
        }

        public void SaveConfig()
        {
            try
            {
                // Writes the stripped names to the same path InitializeConfig reads, and swallows
                // errors.
                GlobalHelper.CurrentRegistry.WriteValueToRegistry(RegConfigPath, "ThemeName", ThemeName, false);
                GlobalHelper.CurrentRegistry.WriteValueToRegistry(RegConfigPath, "AccentName", AccentName, false);
            }
            catch
            {
            }
        }

    }
}
