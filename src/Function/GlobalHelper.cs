/*
 * Gives every part one shared instance of each helper through lazily created static properties:
 * the first read constructs the helper and later reads return the same object. The helpers are
 * built in order of first use. A helper whose constructor reads another one, as
 * AIConfigurationHelper reads CurrentRegistry, makes that one be created first.
 */
using ZenveRo.ViewModels;

namespace ZenveRo.Function
{
    /// <summary>
    /// The helpers every part of the add-in shares.
    /// Each one is created when it is first asked for, so its constructor finds what it reads.
    /// </summary>
    internal static class GlobalHelper
    {
        private static RegistryHelper _CurrentRegistry;
        private static StringHelper _CurrentString;
        private static OutlookHelper _CurrentOutlook;
        private static LangHelper _CurrentLang;
        private static ThemeHelper _CurrentTheme;
        private static WindowHelper _CurrentWindow;
        private static DialogHelper _CurrentDialog;
        private static WordHelper _CurrentWord;
        private static AIConfigurationHelper _CurrentAIConfiguration;
        private static RibbonHelper _CurrentRibbon;
        private static ActionViewModel _CurrentAction;

        /// <summary>
        /// A constructor that throws leaves the field null, so the next read tries to create it
        /// again.
        /// </summary>
        public static RegistryHelper CurrentRegistry => _CurrentRegistry ?? (_CurrentRegistry = new RegistryHelper());
        public static StringHelper CurrentString => _CurrentString ?? (_CurrentString = new StringHelper());
        public static OutlookHelper CurrentOutlook => _CurrentOutlook ?? (_CurrentOutlook = new OutlookHelper());
        public static LangHelper CurrentLang => _CurrentLang ?? (_CurrentLang = new LangHelper());
        public static ThemeHelper CurrentTheme => _CurrentTheme ?? (_CurrentTheme = new ThemeHelper());
        public static WindowHelper CurrentWindow => _CurrentWindow ?? (_CurrentWindow = new WindowHelper());
        public static DialogHelper CurrentDialog => _CurrentDialog ?? (_CurrentDialog = new DialogHelper());
        public static WordHelper CurrentWord => _CurrentWord ?? (_CurrentWord = new WordHelper());
        public static AIConfigurationHelper CurrentAIConfiguration => _CurrentAIConfiguration ?? (_CurrentAIConfiguration = new AIConfigurationHelper());
        public static RibbonHelper CurrentRibbon => _CurrentRibbon ?? (_CurrentRibbon = new RibbonHelper());
        public static ActionViewModel CurrentAction => _CurrentAction ?? (_CurrentAction = new ActionViewModel());
        /// <summary>
        /// Unlike the others, this one is not cached here: it returns KnowledgeViewModel's own
        /// static context, whatever that holds at the time of the read.
        /// </summary>
        public static KnowledgeViewModel CurrentKnowledge => KnowledgeViewModel.KnowledgeDataContext;
    }
}
