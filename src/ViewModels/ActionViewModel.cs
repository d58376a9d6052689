using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using ZenveRo.Function;

namespace ZenveRo.ViewModels
{
    /// <summary>
    /// The AI actions of the mail action pane, with the role and command each one sends,
    /// which the user can change in the AI settings' options.
    /// </summary>
    internal class ActionViewModel : ViewModelBase, IRegistryBase
    {
        /// <summary>
        /// Registry and language keys are built as "Action" + member name + suffix, e.g.
        /// ActionReplyRole. Renaming a member loses its stored role and command and its texts.
        /// </summary>
        public enum AIActionType
        {
            Reply,
            Polish,
            Summary,
            Translate
        }

        public class AIAction
        {
            public string Name { get; set; }
            public AIActionType Type { get; set; }
            public string Role { get; set; }
            public string Command { get; set; }
            public string Tag { get; set; }
        }

        public readonly string ActionPrefix = "Action";

        public List<AIAction> ActionList { get; private set; }

        private int _ActionIndex;
        public int ActionIndex
        {
            get => _ActionIndex;
            set
            {
                // Set returns true only on a real change. Action is then raised too, so bindings
                // follow the index.
                if (Set(ref _ActionIndex, value))
                {
                    RaisePropertyChanged(nameof(Action));
                }
            }
        }

        /// <summary>
        /// ActionList holds one entry per AIActionType, so any index outside 0..3 throws here.
        /// </summary>
        public AIAction Action => ActionList[ActionIndex];

        public ActionViewModel()
        {
            try
            {
                ActionList = new List<AIAction>();
                // Enum.GetValues yields members in value order, so ActionList[(int)type] is that
                // type's action.
                foreach (AIActionType actionType in Enum.GetValues(typeof(AIActionType)))
                {
                    ActionList.Add(new AIAction { Type = actionType });
                }
                InitializeConfig();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Names and tags in the current language.
        /// </summary>
        public void InitializeActionText()
        {
            foreach (var action in ActionList)
            {
                action.Name = GlobalHelper.CurrentLang.GetXMLText(ActionPrefix + action.Type + "Name");
                action.Tag = GlobalHelper.CurrentLang.GetXMLText(ActionPrefix + action.Type + "Tag");
            }
        }

        #region IRegistryBase member
        public string RegConfigPath { get; set; }

        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryCommonPath;
            }
        }

        /// <summary>
        /// Stored values win. When nothing is stored, the current language's Role and Command text
        /// is used. SetRegConfigPath must run first because every read goes through RegConfigPath.
        /// </summary>
        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
                InitializeActionText();
                foreach (var action in ActionList)
                {
                    action.Role = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(RegConfigPath, ActionPrefix + action.Type + "Role",
                        GlobalHelper.CurrentLang.GetXMLText(ActionPrefix + action.Type + "Role"));
                    action.Command = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(RegConfigPath, ActionPrefix + action.Type + "Command",
                        GlobalHelper.CurrentLang.GetXMLText(ActionPrefix + action.Type + "Command"));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes under the RegConfigPath set by InitializeConfig, which the constructor already
        /// ran.
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                foreach (var action in ActionList)
                {
                    GlobalHelper.CurrentRegistry.WriteValueToRegistry(RegConfigPath, ActionPrefix + action.Type + "Role", action.Role);
                    GlobalHelper.CurrentRegistry.WriteValueToRegistry(RegConfigPath, ActionPrefix + action.Type + "Command", action.Command);
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
