using ZenveRo.Function;

namespace ZenveRo.Views
{
    /// <summary>
    /// The guide to the AI mail action pane, opened by its help button.
    /// </summary>
    partial class AIMailGuideView : BaseView
    {
        public AIMailGuideView()
        {
            InitializeComponent();
            Feature = RibbonHelper.RibbonFeature.tbtnAIMailAction;
            ShowWindow = true;
        }
    }
}
