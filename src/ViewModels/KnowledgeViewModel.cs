/*
 * Keeps a knowledge store built from sent Outlook mail, along with the auto-upload switch and the
 * chosen sender accounts, which are saved to the registry. Mail bodies become knowledge rows
 * through AIActionFun. Batch uploads come from two paths: a dialog that lists each account's Sent
 * Mail, and the current Explorer selection. Each path resets the shared counters, ProcessedPrompts
 * and CancelSource, starts one UploadMailWithPython task per mail without awaiting it, then waits
 * for all tasks and reports the counts. Single mails arrive through UploadWithPython and are gated
 * by CheckAccountAllowUpload. LoadMainDataContext must be called before the commands run, because
 * they show dialogs and progress through MainDataContext.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ZenveRo.Controls.MultiSelectComboBox;
using ZenveRo.Function;
using ZenveRo.Models;
using ZenveRo.Views;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;

namespace ZenveRo.ViewModels
{
    /// <summary>
    /// There is a single instance, exposed through KnowledgeDataContext; the private constructor is
    /// only reached through the Lazy field.
    /// </summary>
    class KnowledgeViewModel : FeatureViewModel, IRegistryBase
    {
        private static readonly Lazy<KnowledgeViewModel> _KnowledgeDataContext = new Lazy<KnowledgeViewModel>(() => new KnowledgeViewModel());
        public readonly string RolePrompt;
        public readonly string CommandPrompt;
        public readonly string UploadMailISuccess;
        public readonly string HintClearKnowledgeConfirmation;
        public readonly string HintKnowledgeCleared;
        /// <summary>
        /// Holds the prompt texts already handled in the current batch. It is cleared at the start
        /// of each batch and consulted only when UploadMailWithPython receives a progress target.
        /// </summary>
        public static ConcurrentDictionary<string, bool> ProcessedPrompts;
        public bool SkipAccountText;
        /// <summary>
        /// Counts mails that produced at least one knowledge row; UploadConversation counts the
        /// rows themselves. Both are reset at batch start and updated under UploadLock from
        /// concurrent tasks, and single uploads also add to them.
        /// </summary>
        public static int UploadMailI;
        public static int UploadConversation;
        private readonly object UploadLock = new object();
        private readonly object AddMessageLock = new object();
        /// <summary>
        /// Replaced at the start of each batch; UploadMailWithPython also cancels it when the
        /// progress display reports a cancel.
        /// </summary>
        private CancellationTokenSource CancelSource;
        /// <summary>
        /// Stops UploadSelectMailList from starting a second run while one is in progress; its
        /// finally block resets the flag.
        /// </summary>
        private bool ManualThreadIsRun;

        public AISettingViewModel MainDataContext { get; private set; }
        
        public static KnowledgeViewModel KnowledgeDataContext => _KnowledgeDataContext.Value;

        /// <summary>
        /// Localized text built from UploadMailCount; it has no backing field, so the
        /// UploadMailCount setter raises its change notice.
        /// </summary>
        public string DisplayUploadMailCount =>
            GlobalHelper.CurrentLang.FormatText(Feature + "UploadMailCount", UploadMailCount);

         private int _UploadMailCount;
        public int UploadMailCount
        {
            get => _UploadMailCount;
            set
            {
                if (Set(ref _UploadMailCount, value))
                {
                    RaisePropertyChanged(nameof(DisplayUploadMailCount));
                }
            }
        }

        private bool _AutoUpload;
        public bool AutoUpload
        {
            get => _AutoUpload;
            set
            {
                // Reacts only to a real change: turning the switch on while AccountText is the
                // all-accounts text opens the account drop-down, and turning it off closes the
                // drop-down.
                if (Set(ref _AutoUpload, value))
                {
                    if (value)
                    {
                        if (AccountText == GlobalHelper.CurrentLang.AllAccount)
                        {
                            AccountDropDownOpen = true;
                        }
                    }
                    else
                    {
                        AccountDropDownOpen = false;
                    }
                }
            }
        }

        private ObservableCollection<MultiItem> _AccountList;
        public ObservableCollection<MultiItem> AccountList
        {
            get => _AccountList;
            set => Set(ref _AccountList, value);
        }

        private MultiItem _AccountItem;
        public MultiItem AccountItem 
        {
            get => _AccountItem;
            set => Set(ref _AccountItem, value);
        }

        private bool _AccountDropDownOpen;
        public bool AccountDropDownOpen
        {
            get => _AccountDropDownOpen;
            set => Set(ref _AccountDropDownOpen, value);
        }

        private string _AccountText;
        public string AccountText
        {
            get => _AccountText;
            set
            {
                // Raised while AccountItem is being cleared below, so any write to AccountText
                // made during that step returns here and the last valid text stays.
                if (SkipAccountText)
                {
                    return;
                }
                // The text is accepted only if every account it lists is in AccountList. An empty
                // parsed list passes, because All is true on an empty sequence, and is then stored
                // as the all-accounts text.
                if (MultiSelectComboBox.GetSelectedItemList(value).All(account => AccountList.Any(a => a.Content == account)))
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        value = GlobalHelper.CurrentLang.AllAccount;
                    }
                    Set(ref _AccountText, value);
                }
                else
                {
                    // Rejected text leaves _AccountText unchanged and clears AccountItem while the
                    // guard flag is raised.
                    SkipAccountText = true;
                    AccountItem = null;
                    SkipAccountText = false;    
                }
            }
        }

        public ICommand UploadCommand { get; }
        public ICommand ClearCommand { get; }

        /// <summary>
        /// InitializeAccountList runs before InitializeConfig because the AccountText setter checks
        /// names against AccountList. Any exception leaves the instance partly set up instead of
        /// failing the Lazy value.
        /// </summary>
        private KnowledgeViewModel()
        {
            try
            {
                Feature = RibbonHelper.RibbonFeature.BtnKnowledge;
                ProcessedPrompts = new ConcurrentDictionary<string, bool>();
                UploadCommand = new RelayCommand(UploadCommandExecute);
                ClearCommand = new RelayCommand(ClearCommandExecute);
                InitializeAccountList();
                InitializeConfig();
            }
            catch
            {
            }
        }

        public void LoadMainDataContext(AISettingViewModel aMainDataContext)
        {
            MainDataContext = aMainDataContext;
        }

        private void InitializeAccountList()
        {
            AccountList = new ObservableCollection<MultiItem>();
            // Each account is wrapped separately, so one whose SmtpAddress can't be read is
            // skipped and the rest still appear. Every item's selection change feeds
            // AccountEmail_PropertyChanged.
            foreach (Account account in GlobalHelper.CurrentOutlook.OutlookNamespace.Accounts)
            {
                try
                {
                    MultiItem item = new MultiItem() { Content = account.SmtpAddress, Selected = false };
                    item.PropertyChanged += AccountEmail_PropertyChanged;
                    AccountList.Add(item);
                }
                catch 
                {
                }
            }
        }

        private void AccountEmail_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // The combo box raises this flag while it changes selections in bulk; otherwise
                // each checked or unchecked item rebuilds AccountText from the selected items.
                if (MultiSelectComboBox.SkipPropertyChanged)
                {
                    return;
                }

                AccountText = MultiSelectComboBox.GetSelectedItemText(AccountList);
            }
            catch 
            { 
            }
        }

        public string RegConfigPath { get; set; }
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryWindowPath + Feature.ToString();
            }
        }
        public void InitializeConfig()
        {
            try
            {
                // When no registry helper exists, RegConfigPath stays null and the reads below
                // throw on GlobalHelper.CurrentRegistry; the exception is swallowed and the
                // defaults remain.
                SetRegConfigPath();

                // AutoUpload is read before AccountText, so its setter sees the previous
                // AccountText. A stored empty string goes through the AccountText setter and
                // becomes the all-accounts text, and UpdateItemSelections then checks the matching
                // items.
                AutoUpload = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(RegConfigPath,
                    Feature + "AutoUpload", GlobalHelper.CurrentRegistry.DefaultBoolFalse, false);
                AccountText = GlobalHelper.CurrentRegistry.ReadValueFromRegistry(RegConfigPath, Feature + "AccountText",
                    string.Empty, false);
                MultiSelectComboBox.UpdateItemSelections(AccountText, AccountList);
            }
            catch
            {
            }
        }

        public void SaveConfig()
        {
            try
            {
                RegistryHelper registry = GlobalHelper.CurrentRegistry;
                registry.WriteValueToRegistry(RegConfigPath, Feature + "AutoUpload", AutoUpload, false);
                // The all-accounts text is saved as an empty string; on load, the AccountText
                // setter turns empty back into the current language's all-accounts text.
                registry.WriteValueToRegistry(RegConfigPath, Feature + "AccountText", AccountText == GlobalHelper.CurrentLang.AllAccount ? "" : AccountText, false);
            }
            catch 
            { 
            }
        }

        /// <summary>
        /// Asks for confirmation, then clears the knowledge table on a worker thread. The cleared
        /// notice appears only when clearing returned true, and the count is refreshed either way.
        /// </summary>
        public async void ClearCommandExecute()
        {
            if (!await MainDataContext.ShowAgreeMessageAsync(nameof(HintClearKnowledgeConfirmation),
                    false, MessageBoxButton.YesNo))
            {
                return;
            }
            if (await Task.Run(() => ClearEmbeddingsTableWithPython()))
            {
                await MainDataContext.ShowMessageAsync(nameof(HintKnowledgeCleared), false);
            }
            UpdateUploadMailCountWithPython();
        }

        public async void UploadCommandExecute()
        {
            try
            {
                KnowledgeUploadView uploadWindow = new KnowledgeUploadView();
                KnowledgeUploadViewModel viewModel = uploadWindow.DataContextViewModel;
                // Building the list shows its own progress; a cancel there returns before the
                // dialog opens.
                if (!await LoadUploadMailList(viewModel))
                {
                    return;
                }

                // ShowDialog returns null or false when the dialog isn't accepted; both end the
                // command.
                if (uploadWindow.ShowDialog() != true)
                {
                    return;
                }

                try
                {
                    // DealCount is twice the number of checked mails: this loop advances progress
                    // once per mail before starting its task, and each task advances it once more
                    // when it finishes. For 5 checked mails, DealCount is 10.
                    var selectedCount = viewModel.UploadMailList.SelectMany(account => account.CheckedChildrenIndexList).Count();
                    await MainDataContext.OnShowProgressAsync(new ProgressArgs()
                    {
                        DealCount = selectedCount * 2,
                        RunCount = 1,
                        TipProgressAction = "ProgressUploadMail"
                    });
                    UploadMailI = 0;
                    UploadConversation = 0;
                    var uploadTasks = new List<Task>();
                    CancelSource = new CancellationTokenSource();
                    ProcessedPrompts.Clear();

                    foreach (UploadMailModel account in viewModel.UploadMailList)
                    {
                        // This is the same sorted Items collection that LoadUploadMailList walked
                        // by position, so each index picks the same mail; Outlook indexes from 1.
                        Items itemList = viewModel.AccountMailItemList[account.SmtpAddress];
                        foreach (int index in account.CheckedChildrenIndexList)
                        {
                            // A cancel here stops new tasks from starting and cancels the token
                            // that started tasks check between messages. It then jumps past
                            // WhenAll, so started tasks aren't awaited.
                            if (await MainDataContext.OnUpdateProgressAsync())
                            {
                                CancelSource.Cancel();
                                goto FunEnd;
                            }
                            dynamic currentBody = itemList[index].Body;
                            // Tasks are collected without awaiting, so mails upload concurrently.
                            // Passing MainDataContext turns on prompt de-duplication and the
                            // per-mail progress step.
                            var task = UploadMailWithPython(currentBody, CancelSource.Token, MainDataContext);
                            uploadTasks.Add(task);
                        }
                    }
                    await Task.WhenAll(uploadTasks);
                }
                catch
                {
                    // ignored
                }

                // Reached after completion, after a cancel, and after an exception in the block
                // above, so the progress display opened there is closed in each case.
                FunEnd:
                await MainDataContext.OnCloseProgress();
                // The summary is skipped when the batch was cancelled, either here or by a task's
                // progress step.
                if (!CancelSource.Token.IsCancellationRequested)
                {
                    await MainDataContext.ShowMessageAsync(Feature + "UploadMailISuccess", true, 
                        UploadMailI, UploadConversation);
                }

                UpdateUploadMailCountWithPython();
            }
            catch
            {
                // ignored
            }
        }

        public async Task UploadMailWithPython(string aCurrentBody, CancellationToken aCancelToken, AppViewModel aViewModel = null
            , WindowHelper aWindow = null)
        {
            try
            {
                // Each call builds its own AIActionFun from the AI settings merged with the
                // embedding database path and prompt.
                JObject json = GlobalHelper.CurrentString.MergeJsonObjects(
                    GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, GetEmbeddingDBNameJSON());
                AIService.Action.AIActionFun aiAction = new AIService.Action.AIActionFun(json);
                

                // Split conversation into lines
                List<String> messageList = AIMailActionViewModel.GetMessageListFromMail(aCurrentBody, true);
                
                // Marks whether any message of this mail was stored, so UploadMailI grows at most
                // once per mail. For a body split into 3 messages of which 2 are stored,
                // UploadConversation grows by 2 and UploadMailI by 1.
                bool hasUploadConversation = false;
                foreach (string message in messageList)
                {
                    // Cancellation is checked before each message, so a message already being
                    // added finishes. Returning here also skips the progress step below.
                    if (aCancelToken.IsCancellationRequested)
                    {
                        return;
                    }

                    // De-duplication by prompt runs only in batch uploads, which are recognised by
                    // a progress target; single uploads from UploadWithPython add every message.
                    // Each message is JSON carrying the prompt under the configured
                    // EmbeddingPrompt key.
                    if (aViewModel != null || aWindow != null)
                    {
                        var currentPrompt = JObject.Parse(message)[GlobalHelper.CurrentAIConfiguration.EmbeddingPrompt].ToString();
                        
                        // A prompt already recorded in this batch is skipped; otherwise it is
                        // recorded under AddMessageLock before the row is added.
                        if (ProcessedPrompts.ContainsKey(currentPrompt))
                        {
                            continue;
                        }
                        lock (AddMessageLock)
                        {
                            if (!ProcessedPrompts.ContainsKey(currentPrompt))
                            {
                                ProcessedPrompts[currentPrompt] = true;
                            }
                        }
                    }
                    
                    var addKnowledgeRowResult = await aiAction.AddKnowledgeRow(message);
                    if (addKnowledgeRowResult.Response)
                    {
                        lock (UploadLock)
                        {
                            UploadConversation++;
                        }

                        hasUploadConversation = true;
                    }
                }

                if (hasUploadConversation)
                {
                    lock (UploadLock)
                    {
                        UploadMailI++;
                    }
                }
                // Batch uploads advance progress once per finished mail. A cancel reported there
                // cancels the shared CancelSource, so other tasks stop before their next message.
                if (aViewModel != null)
                {
                    if (await aViewModel.OnUpdateProgressAsync())
                    {
                        CancelSource?.Cancel();
                        await aViewModel.OnCloseProgress();
                        return;
                    }
                }
                else if (aWindow != null)
                {
                    if (await aWindow.UpdateProgress())
                    {
                        CancelSource?.Cancel();
                        aWindow.CloseProgressHandler();
                    }
                }
            }
            catch
            {
            }
        }
        
        public async Task<bool> LoadUploadMailList(KnowledgeUploadViewModel aViewModel)
        {
            // doCancel tells the caller whether the user cancelled while the list was built.
            // totalProgressCount sums every Sent Mail item across accounts, mail or not, matching
            // the one progress step per item below.
            bool doCancel = false; 
            int totalProgressCount = 0;
            aViewModel.PreviewText = string.Empty;
            aViewModel.UploadMailList = new ObservableCollection<UploadMailModel>();
            aViewModel.AccountMailItemList = new Dictionary<string, Items>();
            foreach (Account account in GlobalHelper.CurrentOutlook.OutlookNamespace.Accounts)
            {
                try
                {
                    // Accounts whose delivery store or Sent Mail folder can't be read are left
                    // out. The items are sorted by ReceivedTime in descending order, newest first,
                    // and that sorted collection is kept for the upload step.
                    Items itemList = account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items;
                    totalProgressCount += itemList.Count;
                    itemList.Sort("[ReceivedTime]", true);
                    aViewModel.AccountMailItemList[account.SmtpAddress] = itemList;
                }
                catch
                {
                }
            }
            // For two accounts with 40 and 10 sent items, DealCount is 50.
            await MainDataContext.OnShowProgressAsync(new ProgressArgs()
            {
                DealCount = totalProgressCount,
                RunCount = GlobalHelper.CurrentWindow.RunProgressLevel2,
                TipProgressAction = "ProgressLoadMail"
            });
            
            foreach (var accountItemList in aViewModel.AccountMailItemList)
            {
                string account = accountItemList.Key;
                Items itemList = accountItemList.Value;
                try
                {
                    UploadMailModel uploadAccount = new UploadMailModel(account, UploadMailType.Account, itemList);
                    // Outlook collections index from 1, so the loop runs from 1 to Count; only
                    // MailItem entries become children, and each stores its position i.
                    for (var i = 1; i <= itemList.Count; i++)
                    {
                        dynamic item = itemList[i];

                        if (await MainDataContext.OnUpdateProgressAsync())
                        {
                            doCancel = true;
                            goto FunEnd;
                        }
                        
                        if (item is MailItem)
                        {
                            UploadMailModel uploadMail = new UploadMailModel(UploadMailType.MailItem, uploadAccount, i);
                            uploadAccount.Children.Add(uploadMail);
                        }
                    }

                    // Accounts with no mail in Sent Mail aren't listed.
                    if (uploadAccount.Children.Count > 0)
                    {
                        aViewModel.UploadMailList.Add(uploadAccount);
                    }
                }
                catch 
                {

                }
            }

            // Reached on cancel or after all accounts are done; the progress display is closed in
            // both cases.
            FunEnd:
            await MainDataContext.OnCloseProgress();
            return !doCancel;
        }
        
        /// <summary>
        /// Decides whether a mail from the given sender may be auto-uploaded. It returns false when
        /// AutoUpload is off and true for the all-accounts text; otherwise it returns true only if
        /// the address is among the selected accounts. Any exception returns false.
        /// </summary>
        public bool CheckAccountAllowUpload(string aSenderAddress)
        {
            try
            {
                if (!AutoUpload)
                {
                    return false;
                }

                if (AccountText == GlobalHelper.CurrentLang.AllAccount)
                {
                    return true;
                }
                return MultiSelectComboBox.GetSelectedItemList(AccountText).Contains(aSenderAddress);
            }
            catch
            {
                
            }

            return false;
        }
        
        /// <summary>
        /// Uploads a single mail's body with a fresh token that nothing cancels and with no
        /// progress target, so its prompts aren't de-duplicated. The sender check goes through
        /// GlobalHelper.CurrentKnowledge.
        /// </summary>
        public async void UploadWithPython(MailItem aMailItem)
        {
            if (!GlobalHelper.CurrentKnowledge.CheckAccountAllowUpload(GlobalHelper.CurrentOutlook.GetSenderSmtpAddress(aMailItem)))
            {
                return;
            }
            var uploadBody = aMailItem.Body;
            CancellationTokenSource cancelSource = new CancellationTokenSource();
            await UploadMailWithPython(uploadBody, cancelSource.Token);
        }
        
        /// <summary>
        /// Reads the number of stored knowledge rows, not mails, on the calling thread; a failure
        /// sets the count to 0.
        /// </summary>
        public void UpdateUploadMailCountWithPython()
        {
            var itemCount = 0;
            try
            {
                JObject json = GlobalHelper.CurrentString.MergeJsonObjects(
                    GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, GetEmbeddingDBNameJSON());
                AIService.Action.AIActionFun aiAction = new AIService.Action.AIActionFun(json);

                // Retrieve knowledge row count
                itemCount = aiAction.GetKnowledgeRowCount();
                
            }
            catch
            {
            }
            UploadMailCount = itemCount;
        }

        /// <summary>
        /// Returns the clearing result, or false when building the action or clearing throws.
        /// </summary>
        public bool ClearEmbeddingsTableWithPython()
        {
            try
            {
                JObject json = GlobalHelper.CurrentString.MergeJsonObjects(
                    GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, GetEmbeddingDBNameJSON());
                AIService.Action.AIActionFun aiAction = new AIService.Action.AIActionFun(json);
                // Delete knowledge table
                return aiAction.ClearKnowledgeTable();
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Maps the configured key names to the embedding database path under the Outlook
        /// application data folder and to the localized embedding prompt. Every knowledge call
        /// above merges this object into the AI settings.
        /// </summary>
        public static JObject GetEmbeddingDBNameJSON()
        {
            return new JObject
            {
                [GlobalHelper.CurrentAIConfiguration.AIEmbeddingDBName] =  GlobalHelper.CurrentOutlook.ApplicationDataPath + AIMailActionViewModel.AIMailActionEmbeddingDBName,
                [GlobalHelper.CurrentAIConfiguration.AIEmbeddingPrompt] =  GlobalHelper.CurrentLang.GetXMLText(nameof(AIMailActionViewModel.HintAIMailActionEmbeddingPrompt)),
            };
        }

        public async Task UploadSelectMailList(string aFeatureName)
        {
            string featureText = GlobalHelper.CurrentLang.GetXMLText(aFeatureName);
            // A second call while one is running returns at once; returns inside the try still
            // reach finally, which resets the flag.
            if (ManualThreadIsRun)
            {
                return;
            }
            try
            {
                ManualThreadIsRun = true;

                Explorer objActiveExplorer = GlobalHelper.CurrentOutlook.OutlookApplication.ActiveExplorer();
                Selection objSel = objActiveExplorer.Selection;
                int selectionCount = objSel.Count;
                // Explorer selections index from 1; an empty selection only shows a hint.
                if (selectionCount == 0)
                {
                    await GlobalHelper.CurrentDialog.ShowMessage("HintUploadMailINotSelect", null, featureText);
                    return;
                }

                if (!await GlobalHelper.CurrentDialog.ShowAgreeMessage("HintUploadMailIConfirmation", null, 
                    featureText, false, MessageBoxButton.YesNo, selectionCount))
                {
                    return;
                }
                

                // Progress here goes through GlobalHelper.CurrentWindow, which
                // UploadMailWithPython also receives, instead of MainDataContext. DealCount is
                // twice the selection size: one step per entry below and one per finished mail
                // task. For 3 selected mails, DealCount is 6.
                GlobalHelper.CurrentWindow.ShowProgress(new ProgressArgs()
                {
                    DealCount = selectionCount * 2,
                    RunCount = 1,
                    TipProgressAction = "ProgressUploadMail",
                    Title = aFeatureName,
                });
                UploadMailI = 0;
                UploadConversation = 0;
                var uploadTasks = new List<Task>();
                CancelSource = new CancellationTokenSource();
                ProcessedPrompts.Clear();

                for (int i = 1; i <= selectionCount; i++)
                {
                    if (await GlobalHelper.CurrentWindow.UpdateProgress())
                    {
                        CancelSource.Cancel();
                        goto FunEnd;
                    }
                    try
                    {
                        // Non-mail entries are skipped but still advance progress once; an entry
                        // that throws is skipped on its own.
                        if (objSel[i] is MailItem item)
                        {
                            string currentBody = item.Body;
                            var task = UploadMailWithPython(currentBody, CancelSource.Token, 
                                null, GlobalHelper.CurrentWindow);
                            uploadTasks.Add(task);
                        }
                    }
                    catch 
                    {
                    }
                }
                
                await Task.WhenAll(uploadTasks);

                // Reached on completion or cancel; the summary appears only when nothing cancelled
                // the batch.
                FunEnd:
                GlobalHelper.CurrentWindow.CloseProgressHandler();
                if (!CancelSource.Token.IsCancellationRequested)
                {
                    await GlobalHelper.CurrentDialog.ShowMessage(Feature + "UploadMailISuccess",
                        null, featureText, false, UploadMailI, UploadConversation);
                }
            }
            catch 
            {
                // ignored
            }
            finally
            {
                ManualThreadIsRun = false;
            }
        }
    }
}
