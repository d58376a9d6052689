/*
 * Gives the task pane's user controls a two-stage setup. The constructor merges the current
 * theme's resource dictionaries and the language texts, so resource lookups in XAML resolve. The
 * first Loaded event then builds the registry path from Feature, collects the content and config
 * controls, applies the texts and restores the saved settings. Release writes the settings back
 * under that same path, so it depends on Loaded having run. Each stage swallows its errors, and
 * the control keeps whatever was set before a failure.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using ZenveRo.Function;

namespace ZenveRo.Controls
{
    /// <summary>
    /// The base of the task pane's controls: as BaseView does for windows, it loads the theme,
    /// the texts of the current language and the controls' settings kept in the registry.
    /// </summary>
    internal class BaseControl : UserControl
    {
        public RibbonHelper.RibbonFeature Feature;
        public string RegConfigPath;
        public bool FirstInitialize;
        public List<Control> ContentControlList;
        public List<Control> ConfigControlList;
        public List<Control> ConfigControlSkipList;
        public List<string> AutoExtractList;
        /// <summary>
        /// When set false before loading, the texts are still applied but no saved settings are
        /// restored; Release still saves.
        /// </summary>
        public bool ConfigControls = true;

        public BaseControl()
        {
            try
            {
                ConfigControlSkipList = new List<Control>();
                AutoExtractList = new List<string>();
                LoadResources();
                this.Loaded += BaseControl_Loaded;
            }
            catch { }
        }

        /// <summary>
        /// The styles, images and texts that the XAML names as resources.
        /// </summary>
        private void LoadResources()
        {
            GlobalHelper.CurrentTheme.InitializeAllResource();
            this.Resources.MergedDictionaries.Add(GlobalHelper.CurrentTheme.GenericResource);
            this.Resources.MergedDictionaries.Add(GlobalHelper.CurrentTheme.ImageResource);
            foreach (XmlElement data in GlobalHelper.CurrentLang.CurrentLangNode.SelectNodes("data"))
            {
                // Each language data node becomes a string resource keyed by its name attribute; a
                // node without a value stores null.
                this.Resources[data.GetAttribute("name")] = data.SelectSingleNode("value")?.InnerXml;
            }
        }

        private void BaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unsubscribed first, so the setup runs on the first load only and later Loaded
                // events do nothing.
                this.Loaded -= BaseControl_Loaded;
                GlobalHelper.CurrentTheme.LoadCurrentTheme(this);
                // Feature must be set before loading. For example, BtnKnowledge gives the window
                // path followed by "BtnKnowledge", and Release saves under the same string.
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryWindowPath + Feature.ToString();
                FirstInitialize = GlobalHelper.CurrentWindow.WindowIsFirstInitialize(RegConfigPath);
                // Both lists are filled by ref, and controls added to ConfigControlSkipList before
                // loading are passed along with them.
                GlobalHelper.CurrentWindow.TraverseChildControls(this.Content as DependencyObject, ConfigControlSkipList, ref ContentControlList, ref ConfigControlList);
                GlobalHelper.CurrentWindow.UpdateControlText(Feature.ToString(), ContentControlList, AutoExtractList);
                if (!ConfigControls) return;
                GlobalHelper.CurrentWindow.InitializeControlConfig(FirstInitialize, RegConfigPath, ConfigControlList);
            }
            catch { }
        }

        public virtual void Release()
        {
            try
            {
                GlobalHelper.CurrentWindow.SaveControlConfig(RegConfigPath, ConfigControlList);
            }
            catch { }
        }
    }
}
