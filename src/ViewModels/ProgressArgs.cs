using System;

namespace ZenveRo.ViewModels
{
    /// <summary>
    /// What a progress dialog shows and how far its work has come.
    /// The tip and title fields hold text IDs until WindowHelper.NeedShowProgress turns them into text.
    /// </summary>
    internal class ProgressArgs
    {
        public bool IsMarquee { get; set; }
        public bool ShowProgress { get; set; }
        public bool AlreadyCancel { get; set; }
        public bool CanCancel { get; set; } = true;
        public bool HasAnimate { get; set; }
        public int DealCount { get; set; }
        public int RunCount { get; set; }
        public int CurrentProgress { get; set; }
        public int LastValue { get; set; }
        public double Minimum { get; set; } = 0;
        public double Maximum { get; set; } = 100;
        public string Title { get; set; } = "";
        public string TipProgress { get; set; } = "";
        public string TipProgressAction { get; set; } = "";
        public string TipProgressPreparing { get; set; } = "ProgressPreparing";
        public DateTime StartTime { get; set; } = DateTime.Now;
        public DateTime LastRefreshTime { get; set; } = DateTime.MinValue;
    }
}
