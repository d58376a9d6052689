/*
 * Backs the AI settings dialog. It copies the account from AIConfigurationHelper into its own
 * properties, so edits stay local until OK. RunAISetting builds the view model, control and
 * window, selects a tab, refreshes the knowledge upload count and shows the dialog modally. On OK,
 * the account is trimmed and saved together with the action and knowledge settings; on Cancel, the
 * action and knowledge options are reloaded from their stored values.
 * CheckAIConfigurationInitialize gates AI features on a complete account.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenveRo.Controls;
using ZenveRo.Function;
using ZenveRo.Views;

namespace ZenveRo.ViewModels
{
    /// <summary>
    /// The AI settings window: tab 0 the AI account, 1 the actions' options, 2 the knowledge base.
    /// </summary>
    internal class AISettingViewModel : AppViewModel
    {
        public List<string> ServiceTypeList { get; } = new List<string> { "OpenAI" };
        public string AIServiceType { get; set; }
        public string AIKey { get; set; }
        public string AIAddress { get; set; }
        public string AIModel { get; set; }

        public ActionViewModel Actions => GlobalHelper.CurrentAction;
        public KnowledgeViewModel Knowledge => GlobalHelper.CurrentKnowledge;

        public AISettingViewModel()
        {
            Feature = RibbonHelper.RibbonFeature.BtnAIConfiguration;
            AIConfigurationHelper configuration = GlobalHelper.CurrentAIConfiguration;
            AIServiceType = configuration.AIServiceType;
            AIKey = configuration.AIKey;
            AIAddress = configuration.AIAddress;
            AIModel = configuration.AIModel;
            Knowledge.LoadMainDataContext(this);
        }

        public void SaveConfig()
        {
            AIConfigurationHelper configuration = GlobalHelper.CurrentAIConfiguration;
            configuration.AIServiceType = AIServiceType;
            // Spaces are trimmed before saving, and a trailing slash is dropped from the address,
            // as ActionConfiguration also does.
            configuration.AIKey = AIKey?.Trim();
            configuration.AIAddress = AIAddress?.Trim().TrimEnd('/');
            configuration.AIModel = AIModel?.Trim();
            configuration.SaveConfig();
            Actions.SaveConfig();
            // Saved in order: account, then actions, then knowledge, each to its own registry
            // values.
            Knowledge.SaveConfig();
        }

        /// <summary>
        /// Opens the AI settings at a tab (-1: the first); saved on OK, left as they were on Cancel.
        /// </summary>
        public static void RunAISetting(int aTabIndex)
        {
            try
            {
                var viewModel = new AISettingViewModel();
                var control = new AISettingControl();
                var window = new BaseView()
                {
                    Feature = viewModel.Feature,
                    Content = control,
                    DataContext = viewModel,
                    Width = 560,
                    Height = 480,
                    ShowWindow = true
                };
                // Any negative index becomes 0, the account tab.
                control.SettingTabControl.SelectedIndex = aTabIndex < 0 ? 0 : aTabIndex;
                viewModel.Knowledge.UpdateUploadMailCountWithPython();
                if (window.ShowDialog() == true)
                {
                    viewModel.SaveConfig();
                }
                else
                {
                    // Cancel reloads only actions and knowledge: the account edits live in this
                    // view model and are dropped with it.
                    viewModel.Actions.InitializeConfig();
                    viewModel.Knowledge.InitializeConfig();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// True when the AI account is set; otherwise asks for it first.
        /// </summary>
        public static async Task<bool> CheckAIConfigurationInitialize()
        {
            if (GlobalHelper.CurrentAIConfiguration.IsInitialized)
            {
                return true;
            }
            // Waits for the hint, which names the AI configuration feature in the current
            // language, before opening the account tab.
            await GlobalHelper.CurrentDialog.ShowMessage("HintAIConfigurationInitialize", null,
                GlobalHelper.CurrentLang.GetXMLText(RibbonHelper.RibbonFeature.BtnAIConfiguration.ToString(), true));
            RunAISetting(0);
            // Read again after the dialog closes, so this is true only if OK saved a key, address
            // and model that are all non-empty.
            return GlobalHelper.CurrentAIConfiguration.IsInitialized;
        }
    }
}
