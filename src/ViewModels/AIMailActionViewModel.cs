/*
 * Drives an Outlook panel that sends the current mail, or a Word selection, to an AI service with
 * the selected action's instructions, streams the reply into AnswerValue, and can insert it or
 * open an Outlook reply with it. ChatCommandExecute gathers the inputs, ChatWithPython runs the
 * stream and updates the bound state, and StopChatDispose returns that state to idle, with
 * StopChat linking a running stream to the stop press. Finished answers are kept in memory under
 * action name and EntryID, written to a JSON-lines file capped at 500 entries, and reloaded at
 * construction. AutoFillEmailBody redisplays stored summary and translation answers.
 */
using AIService.Embedding;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ZenveRo.Function;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using static ZenveRo.Function.RibbonHelper;
namespace ZenveRo.ViewModels
{
    /// <summary>
    /// Also implements IRegistryBase; its registry path is set once at construction through
    /// InitializeConfig.
    /// </summary>
    class AIMailActionViewModel : FeatureViewModel, IRegistryBase
    {
        #region Definition
        public readonly string PythonConnect;
        public readonly string PythonChat;
        public readonly string SendMessage;
        public readonly string History;
        public readonly string HistoryAIMailActionName = "History_AIMailAction.txt";
        public readonly string OutlookReply = "Reply";

        public readonly string HintAIMailActionLoadPythonFail;
        public readonly string HintAIMailActionMailIsEmpty;
        public readonly string HintAIMailActionAnswerIsEmpty;
        public readonly string HintAIMailActionInsertError;
        public readonly string HintAIMailActionHistoryMailPrompt;
        public readonly string HintAIMailActionEmbeddingPrompt;
        public readonly string HintActionTagTip;
        public readonly string HintActionIncorrectTip;

        public readonly string BtnInsert;

        /// <summary>
        /// Full path of the history file, formed in the constructor by appending
        /// HistoryAIMailActionName to the Outlook application data path with plain string
        /// concatenation.
        /// </summary>
        private string HistoryAIMailActionFullName;
        /// <summary>
        /// Stored answers keyed by a compact JSON string that holds only the action name and the
        /// mail EntryID, in that property order. DisplayHistoryActionDetails builds its lookup
        /// string the same way, so both places must keep the same order.
        /// </summary>
        private Dictionary<string, ActionDetails> HistoryActionDetailsJSONDic;
        /// <summary>
        /// The same keys in the order they were last written, oldest first. ParseAndAddToDictionary
        /// moves a rewritten key to the end, and SaveHistoryActionDetailsInfo drops keys from the
        /// front to enforce the cap.
        /// </summary>
        private List<string> HistoryActionDetailsJSONList;
        /// <summary>
        /// Non-null only while a stream started by ChatWithPython is in flight; the stop branch of
        /// ChatCommandExecute cancels it and StopChatDispose clears it.
        /// </summary>
        private CancellationTokenSource StopChat;
        /// <summary>
        /// The stored details behind the answer on screen. SaveHistoryActionDetails sets it after a
        /// successful run, DisplayHistoryActionDetails sets it from history, and
        /// RegenerationCommandExecute replays it.
        /// </summary>
        public ActionDetails CurrentActionDetails;
        private bool _AllowSelected = true;
        private Visibility _ControlVisibility;
        private Visibility _ExpanderVisibility;
        private string _ArrowImageName = "LeftArrow";

        public bool IsExpanded => ControlVisibility == Visibility.Visible;

        public bool IsExpanderVisibility => ExpanderVisibility == Visibility.Visible;

        public string TitleText
        {
            get
            {
                return GlobalHelper.CurrentLang.GetXMLText(Feature.ToString(), true);
            }
        }

        public string HelpToolTip
        {
            get
            {
                return GlobalHelper.CurrentLang.FormatText("HelpToolTip", TitleText);
            }
        }

        /// <summary>
        /// Input controls are disabled for as long as a chat runs; the RunChat setter raises the
        /// change for this property.
        /// </summary>
        public bool ControlEnabled => !RunChat;

        public Visibility ControlVisibility
        {
            get => _ControlVisibility;
            set
            {
                Set(ref _ControlVisibility, value);
            }
        }

        public Visibility ExpanderVisibility
        {
            get => _ExpanderVisibility;
            set
            {
                Set(ref _ExpanderVisibility, value);
            }
        }

        public string ArrowImageName
        {
            get => _ArrowImageName;
            set
            {
                Set(ref _ArrowImageName, value);
            }
        }
        private bool _RunChat;
        private bool _ChatEnabled = true;
        private bool _IsAutoReplyEnabled = true;
        private string _AnswerValue;
        private string _RoundRightLabel = string.Empty;
        private bool _AnimationActive;
        private bool _ScrollToEnd;
        private SearchResult[] _EmbeddedMailList;
        private Visibility _HandleVisibility = Visibility.Collapsed;
        private string _CopyImageName = "Clipboard";

        /// <summary>
        /// Marks the whole running state. The setter raises the four properties computed from it
        /// only when the value actually changes, because Set returns false for an equal value.
        /// </summary>
        public bool RunChat
        {
            get => _RunChat;
            set
            {
                if (Set(ref _RunChat, value))
                {
                    RaisePropertyChanged("ChatImageName");
                    RaisePropertyChanged("ChatText");
                    RaisePropertyChanged("AnswerBorderBrush");
                    RaisePropertyChanged("ControlEnabled");
                }
            }
        }

        public string ChatImageName
        {
            get
            {
                if (RunChat)
                {
                    return "Stop";
                }

                return "Start";
            }
        }

        public string ChatText
        {
            get
            {
                if (RunChat)
                {
                    return GlobalHelper.CurrentLang.GetXMLText(Feature.ToString() + "Stop");
                }
                return GlobalHelper.CurrentLang.GetXMLText(Feature.ToString() + "Start");
            }
        }

        public bool ChatEnabled
        {
            get => _ChatEnabled;
            set
            {
                Set(ref _ChatEnabled, value);
            }
        }

        public bool IsAutoReplyEnabled
        {
            get => _IsAutoReplyEnabled;
            set
            {
                Set(ref _IsAutoReplyEnabled, value);
            }
        }

        public string AnswerValue
        {
            get => _AnswerValue;
            set
            {
                Set(ref _AnswerValue, value);
            }
        }

        /// <summary>
        /// Answer prepared for insertion. Carriage returns and line feeds are trimmed from both
        /// ends only, so "\r\nHi\r\nBye\r\n" becomes "Hi\r\nBye" and the inner break is kept.
        /// </summary>
        public string InsertAnswerValue => AnswerValue?.Trim(GlobalHelper.CurrentString.CharCarriageReturn, GlobalHelper.CurrentString.CharNewLine);

        public Brush AnswerBorderBrush
        {
            get
            {
                if (!RunChat)
                {
                    return Brushes.Gray;
                }

                return GlobalHelper.CurrentTheme.ThemeAccent;
            }
        }

        public string RoundLeftLabel => GlobalHelper.CurrentAIConfiguration.ModelName;

        /// <summary>
        /// Status text shown beside the model name. Setting it also updates
        /// RoundRightLabelVisibility, which hides the label whenever the text is null or empty.
        /// </summary>
        public string RoundRightLabel
        {
            get => _RoundRightLabel;
            set
            {
                if (Set(ref _RoundRightLabel, value))
                {
                    RaisePropertyChanged("RoundRightLabelVisibility");
                }
            }
        }

        public Visibility RoundRightLabelVisibility
        {
            get
            {
                if (!string.IsNullOrEmpty(RoundRightLabel))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public bool AnimationActive
        {
            get => _AnimationActive;
            set
            {
                Set(ref _AnimationActive, value);
            }
        }

        public bool ScrollToEnd
        {
            get => _ScrollToEnd;
            set
            {
                Set(ref _ScrollToEnd, value);
            }
        }

        public SearchResult[] EmbeddedMailList
        {
            get => _EmbeddedMailList;
            set
            {
                if (Set(ref _EmbeddedMailList, value))
                {
                    RaisePropertyChanged("EmbeddedMailListVisibility");
                }
            }
        }

        public Visibility EmbeddedMailListVisibility => Visibility.Collapsed;

        /// <summary>
        /// Becomes Visible once an answer exists, either after a successful run or when a stored
        /// answer is shown. The change also switches ActionTagTip from the action's tag hint to the
        /// incorrect-answer hint.
        /// </summary>
        public Visibility HandleVisibility
        {
            get => _HandleVisibility;
            set
            {
                if (Set(ref _HandleVisibility, value))
                {
                    RaisePropertyChanged("ActionTagTip");
                }
            }
        }

        public string CopyImageName
        {
            get => _CopyImageName;
            set
            {
                Set(ref _CopyImageName, value);
            }
        }

        public string CopyToolTip
        {
            get
            {
                return GlobalHelper.CurrentLang.GetXMLText(Feature.ToString() + "CopyToolTip");
            }
        }

        public string RegenerationToolTip
        {
            get
            {
                return GlobalHelper.CurrentLang.GetXMLText(Feature.ToString() + "RegenerationToolTip");
            }
        }

        public string OptionToolTip
        {
            get
            {
                return GlobalHelper.CurrentLang.GetXMLText(Feature.ToString() + "OptionToolTip");
            }
        }

        public string InsertText => GlobalHelper.CurrentLang.GetXMLText("BtnInsert");

        public event Action<int> TabSelectionChanged;

        private int _ActionIndex;

        /// <summary>
        /// Index of the selected action in the shared action list. A change refreshes every
        /// property derived from Action, then calls AutoFillEmailBody so that the stored answer for
        /// the new action and the current mail replaces the old one.
        /// </summary>
        public int ActionIndex
        {
            get => _ActionIndex;
            set
            {
                if (Set(ref _ActionIndex, value))
                {
                    RaisePropertyChanged("KnowledgeVisibility");
                    RaisePropertyChanged("InsertVisibility");
                    RaisePropertyChanged("ChatImageName");
                    RaisePropertyChanged("ChatText");
                    RaisePropertyChanged("ActionTagTip");
                    RaisePropertyChanged("ActionTitle");
                    AutoFillEmailBody();
                }
            }
        }

        public string ActionTitle => Action.Name;

        private string _TitleSelectedText = "";
        public string TitleSelectedText
        {
            get => _TitleSelectedText;
            set
            {
                Set(ref _TitleSelectedText, value);
            }
        }

        /// <summary>
        /// Knowledge controls show only for reply actions, the only type whose request gets the
        /// embedding database fields in GetCurrentActionDetail.
        /// </summary>
        public Visibility KnowledgeVisibility
        {
            get
            {
                if (!ReplyAction)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Insert is offered only for polish actions. Reply actions insert on their own in
        /// ChatWithPython when auto reply is on.
        /// </summary>
        public Visibility InsertVisibility
        {
            get
            {
                if (Action.Type != ActionViewModel.AIActionType.Polish)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Looks up the selected action on every read, so ActionIndex must lie within ActionList
        /// for this getter to succeed.
        /// </summary>
        public ActionViewModel.AIAction Action => GlobalHelper.CurrentAction.ActionList[ActionIndex];

        public bool ReplyAction => Action.Type == ActionViewModel.AIActionType.Reply;

        /// <summary>
        /// Builds the embedding database file name from the reply action type and the configured
        /// service type, both lower-cased. A service type named Local would give
        /// reply_local_embedding.db.
        /// </summary>
        public static string AIMailActionEmbeddingDBName
        {
            get
            {
                string replyActionType = ActionViewModel.AIActionType.Reply.ToString().ToLower();
                string aiServiceTypeName = GlobalHelper.CurrentAIConfiguration.AIServiceType.ToString().ToLower();
                return replyActionType + "_" + aiServiceTypeName + "_embedding.db";
            }
        }

        /// <summary>
        /// Returns a new collection on every read, holding the action names in list order so their
        /// positions match ActionIndex. Returns null when no action list is loaded.
        /// </summary>
        public ObservableCollection<string> TitleList
        {
            get
            {
                if (GlobalHelper.CurrentAction.ActionList == null)
                {
                    return null;
                }

                var titleList = GlobalHelper.CurrentAction.ActionList.Select(action => action.Name);
                return new ObservableCollection<string>(titleList);
            }
        }

        public string ActionTagTip
        {
            get
            {
                if (HandleVisibility != Visibility.Visible)
                {
                    return GlobalHelper.CurrentLang.FormatText("HintActionTagTip", Action.Tag);
                }

                return GlobalHelper.CurrentLang.GetXMLText("HintActionIncorrectTip");
            }
        }

        #endregion
        #region Command

        public ICommand AISettingCommand
        {
            get;
            private set;
        }

        public ICommand KnowledgeCommand
        {
            get;
            private set;
        }

        public ICommand ChatCommand
        {
            get;
            private set;
        }

        public ICommand InsertCommand
        {
            get;
            private set;
        }

        public ICommand CopyCommand
        {
            get;
            private set;
        }

        public ICommand RegenerationCommand
        {
            get;
            private set;
        }

        public ICommand OptionCommand
        {
            get;
            private set;
        }

        #endregion
        /// <summary>
        /// Wires the commands, loads the stored history from disk, then sets the registry path. All
        /// of this runs in one try block with an empty catch, so an exception in an early step
        /// leaves the later steps undone and shows no error.
        /// </summary>
        public AIMailActionViewModel()
        {
            try
            {
                Feature = RibbonFeature.tbtnAIMailAction;
                // 初始化命令
                this.AISettingCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.AISettingCommandExecute);
                this.KnowledgeCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.KnowledgeCommandExecute);
                this.InsertCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.InsertCommandExecute);
                this.ChatCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.ChatCommandExecute);
                this.CopyCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.CopyCommandExecute);
                this.RegenerationCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.RegenerationCommandExecute);
                this.OptionCommand = new GalaSoft.MvvmLight.Command.RelayCommand(this.OptionCommandExecute);

                // The history path must be formed, and both collections must exist, before
                // SetHistoryActionDetailsInfo reads the file into them.
                HistoryAIMailActionFullName = GlobalHelper.CurrentOutlook.ApplicationDataPath + HistoryAIMailActionName;
                HistoryActionDetailsJSONDic = new Dictionary<string, ActionDetails>();
                HistoryActionDetailsJSONList = new List<string>();
                SetHistoryActionDetailsInfo();
                InitializeConfig();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Refreshes the localized texts after a language change. ActionIndex is saved before
        /// TitleList is raised and written back afterwards. If rebinding the new title list moved
        /// the selection, it returns to the same action, and the Set call then refreshes the
        /// action-derived texts.
        /// </summary>
        public void UpdateText()
        {
            RaisePropertyChanged("ChatText");
            RaisePropertyChanged("ActionTagTip");
            RaisePropertyChanged("CopyToolTip");
            RaisePropertyChanged("RegenerationToolTip");
            RaisePropertyChanged("OptionToolTip");
            RaisePropertyChanged("InsertText");
            GlobalHelper.CurrentAction.InitializeActionText();
            int actionIndex = ActionIndex;
            RaisePropertyChanged("TitleList");
            ActionIndex = actionIndex;
            RaisePropertyChanged("ActionTitle");
        }

        /// <summary>
        /// Called after each settings dialog so that RoundLeftLabel shows the model name from a
        /// changed configuration.
        /// </summary>
        public void RunAISettingAfter()
        {
            RaisePropertyChanged("RoundLeftLabel");
        }

        #region Command Executions

        // The command's execute method.
        public void AISettingCommandExecute()
        {
            AISettingViewModel.RunAISetting(-1);
            RunAISettingAfter();
        }

        // The command's execute method.
        public async void KnowledgeCommandExecute()
        {
            // Returns early when the configuration check fails; the settings open with argument 2
            // only when the check passes.
            if (!await AISettingViewModel.CheckAIConfigurationInitialize())
            {
                return;
            }
            AISettingViewModel.RunAISetting(2);
            RunAISettingAfter();
        }

        /// <summary>
        /// Reads the Word selection as HTML, replaces its body content with the trimmed answer, and
        /// inserts the result back at the selection. Each step awaits the one before it because it
        /// needs that step's result.
        /// </summary>
        public async void ReplyHtmlCommandExecute()
        {
            string selectionHtmlText = await GlobalHelper.CurrentWord.GetSelectionHtmlText();
            string insertHtmlText = GlobalHelper.CurrentWord.ReplaceHtmlBodyContent(selectionHtmlText, InsertAnswerValue);
            await GlobalHelper.CurrentWord.SelectionInsertHtmlText(insertHtmlText);
        }

        /// <summary>
        /// Acts as start or stop depending on RunChat. On start it reads the current Outlook mail,
        /// builds the text to send, an optional text to append to the action command and an
        /// optional history list, and passes them to ChatWithPython. On stop it cancels the running
        /// stream, waits briefly and resets the panel itself, because ChatWithPython skips its own
        /// reset once cancellation is requested.
        /// </summary>
        public async void ChatCommandExecute()
        {
            try
            {
                if (!await AISettingViewModel.CheckAIConfigurationInitialize())
                {
                    return;
                }

                if (!RunChat)
                {
                    MailItem outlookMailItem = GlobalHelper.CurrentOutlook.GetCurrentMailItem();
                    string currentMessage = outlookMailItem?.Body;
                    // A missing mail, or a body that is only whitespace, shows the empty-mail hint
                    // and sends nothing.
                    if (outlookMailItem == null || string.IsNullOrWhiteSpace(currentMessage))
                    {
                        await GlobalHelper.CurrentDialog.ShowMessage("HintAIMailActionMailIsEmpty", null, TitleText);
                        return;
                    }

                    string entryID = outlookMailItem?.EntryID;
                    string prefixMessage = string.Empty;
                    string simulationSendMessage = string.Empty;
                    List<string> historyMessageList = null;

                    // For a reply, the body is split into the newest message and the quoted
                    // earlier ones. The newest becomes the text to send and the earlier ones
                    // become the history. A localized line built from the sender, the recipient
                    // names and the subject becomes the text appended to the action command.
                    if (Action.Type == ActionViewModel.AIActionType.Reply)
                    {
                        string subject = outlookMailItem.Subject;
                        string sender = outlookMailItem.SenderName;
                        string to = string.Join(", ", outlookMailItem.Recipients.Cast<Recipient>().Select(r => r.Name));
                        List<string> messageList = GetMessageListFromMail(currentMessage, false);
                        simulationSendMessage = GlobalHelper.CurrentLang.FormatText(Feature.ToString() + "SendMessage", sender, to, subject);
                        prefixMessage = messageList[0];
                        historyMessageList = GetHistoryMessagesList(messageList);
                    }
                    else if (Action.Type == ActionViewModel.AIActionType.Polish || Action.Type == ActionViewModel.AIActionType.Summary || Action.Type == ActionViewModel.AIActionType.Translate)
                    {
                        // Polish, summary and translation use the Word selection only when it is
                        // longer than five characters. With no selection, or a selection of
                        // exactly five characters such as Hello, they fall back to the whole mail
                        // body.
                        prefixMessage = GlobalHelper.CurrentWord.GetSelectionText();
                        if (string.IsNullOrEmpty(prefixMessage) || prefixMessage.Length <= 5)
                        {
                            prefixMessage = currentMessage;
                        }
                    }

                    // Note the argument order: prefixMessage goes in as the message to send, and
                    // simulationSendMessage goes in as the text ChatWithPython appends to the
                    // action command. For action types not handled above, both are empty.
                    await ChatWithPython(entryID, prefixMessage, simulationSendMessage, historyMessageList);
                }
                else
                {
                    if (StopChat != null)
                    {
                        // ChatEnabled stays false from the cancel until StopChatDispose restores
                        // it. The 100 ms pause gives the stream time to see the cancellation
                        // through the callback it polls.
                        ChatEnabled = false;
                        StopChat.Cancel();
                        await Task.Delay(100);
                        StopChatDispose();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns every piece of running state to idle. After StopChat is cleared, the stop branch
        /// of ChatCommandExecute has nothing to cancel until ChatWithPython creates a new source.
        /// </summary>
        public void StopChatDispose()
        {
            RoundRightLabel = string.Empty;
            AnimationActive = false;
            ScrollToEnd = false;
            ChatEnabled = true;
            RunChat = false;
            StopChat = null;
        }

        /// <summary>
        /// Splits a mail body at each header marker, which is a line break followed by a From label
        /// in English or Chinese. Piece 0 is then the newest text and later pieces are quoted
        /// earlier mails. RemoveEmptyEntries drops empty pieces. An exception returns whatever was
        /// collected up to that point.
        /// </summary>
        public static List<string> GetMessageListFromMail(string aMessage, bool aUsedEmbedding)
        {
            List<string> messageList = new List<string>();
            try
            {
                string[] comparisonSymbol = new string[] { "\r\nFrom:", "\r\n发件人:" };
                string[] messages = aMessage.Split(comparisonSymbol, StringSplitOptions.RemoveEmptyEntries);

                string historyMailPrompt = GlobalHelper.CurrentLang.GetXMLText("HintAIMailActionHistoryMailPrompt");
                string replyPrompt = string.Empty;
                string assistantContent = string.Empty;

                // With embedding, pieces are paired two at a time starting from the oldest end:
                // the older piece goes under the prompt key and the newer under the completion
                // key. With pieces m0, m1, m2, i=2 makes prompt m2 with completion m1, then i=0
                // has no partner, so m0 is appended to that completion after a double line break.
                // A single piece m0 becomes one entry with an empty completion.
                if (aUsedEmbedding)
                {
                    for (int i = messages.Length - 1; i >= 0; i -= 2)
                    {
                        assistantContent = ClearEmbeddingMessages(messages[i], i);
                        replyPrompt = string.Empty;
                        if ((i - 1) >= 0)
                        {
                            replyPrompt = ClearEmbeddingMessages(messages[i - 1], i - 1);
                            // Each entry is stored as JSON text whose key names come from the
                            // configuration; the combine flag is the string True, as produced by
                            // bool.ToString.
                            var messageItems = new JObject
                            {
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingPrompt] = assistantContent,
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingCompletion] = replyPrompt,
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingCombine] = true.ToString()
                            };
                            messageList.Add(messageItems.ToString());
                        }
                        else if (messageList.Count > 0)
                        {
                            int index = messageList.Count - 1;
                            var messageItems = JObject.Parse(messageList[index]);
                            messageItems[GlobalHelper.CurrentAIConfiguration.EmbeddingCompletion] = messageItems[GlobalHelper.CurrentAIConfiguration.EmbeddingCompletion]?.ToString() + GlobalHelper.CurrentString.DoubleNewLineBreak + assistantContent;
                            messageList[index] = messageItems.ToString();
                        }
                        else
                        {
                            var messageItems = new JObject
                            {
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingPrompt] = assistantContent,
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingCompletion] = string.Empty,
                                [GlobalHelper.CurrentAIConfiguration.EmbeddingCombine] = true.ToString()
                            };
                            messageList.Add(messageItems.ToString());
                        }
                    }
                }
                else
                {
                    // Without embedding, each piece is trimmed, and every piece after the first
                    // gets the localized history prompt and the English marker put back in front.
                    // A body of Hi, marker A, marker B gives Hi, prompt plus A-part, prompt plus
                    // B-part.
                    for (int i = 0; i < messages.Length; i++)
                    {
                        string replyMessage = GlobalHelper.CurrentString.TrimInvisibleChars(messages[i]);
                        if (i > 0)
                        {
                            replyMessage = historyMailPrompt + comparisonSymbol[0] + replyMessage;
                        }
                        messageList.Add(replyMessage);
                    }
                }
            }
            catch
            {
            }
            return messageList;
        }

        /// <summary>
        /// Pieces after index 0 first pass through GetIndexString with the double line break and
        /// index 0. Every non-empty piece then has its invisible characters trimmed. Null or empty
        /// input comes back unchanged, and after an exception the text is returned in whatever
        /// state it reached.
        /// </summary>
        public static string ClearEmbeddingMessages(string aMessages, int aIndex)
        {
            string messages = aMessages;
            try
            {
                if (!string.IsNullOrEmpty(messages))
                {
                    if (aIndex > 0) messages = GlobalHelper.CurrentString.GetIndexString(messages, GlobalHelper.CurrentString.DoubleNewLineBreak, string.Empty, 0);
                    messages = GlobalHelper.CurrentString.TrimInvisibleChars(messages);
                }
            }
            catch
            {
            }
            return messages;
        }

        /// <summary>
        /// Returns every entry after the first as a new list. With null or fewer than two entries
        /// it returns null, and ChatWithPython then gets no history.
        /// </summary>
        public List<string> GetHistoryMessagesList(List<string> aMessages)
        {
            try
            {
                if (aMessages != null && aMessages.Count > 1)
                {
                    return aMessages.GetRange(1, aMessages.Count - 1);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Inserts the trimmed answer at the Word selection. An empty answer and a failed insert
        /// each show their own hint instead.
        /// </summary>
        public async void InsertCommandExecute()
        {
            try
            {
                string insertValue = InsertAnswerValue;

                if (string.IsNullOrEmpty(insertValue))
                {
                    await GlobalHelper.CurrentDialog.ShowMessage("HintAIMailActionAnswerIsEmpty", null, TitleText);
                    return;
                }

                var insertResult = GlobalHelper.CurrentWord.SelectionInsertText(insertValue);
                if (!insertResult)
                {
                    await GlobalHelper.CurrentDialog.ShowMessage("HintAIMailActionInsertError", null, TitleText);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies the untrimmed answer, then switches CopyImageName to OkLine for 2.5 seconds
        /// before restoring Clipboard.
        /// </summary>
        public async void CopyCommandExecute()
        {
            try
            {
                GlobalHelper.CurrentString.CopyText(AnswerValue);
                CopyImageName = "OkLine";
                await Task.Delay(2500);
                CopyImageName = "Clipboard";
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the last request again with the EntryID, message, appended text and history stored
        /// in CurrentActionDetails. When CurrentActionDetails is null, the resulting exception is
        /// caught and nothing runs.
        /// </summary>
        public async void RegenerationCommandExecute()
        {
            try
            {
                var currentActionDetails = CurrentActionDetails;
                await ChatWithPython(currentActionDetails.EntryID, currentActionDetails.Message, currentActionDetails.PrefixMessage, currentActionDetails.HistoryMessageList);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies this panel's ActionIndex into the shared action state before the settings open
        /// with argument 1, so both hold the same index while the dialog is shown.
        /// </summary>
        public async void OptionCommandExecute()
        {
            try
            {
                if (!await AISettingViewModel.CheckAIConfigurationInitialize())
                {
                    return;
                }
                GlobalHelper.CurrentAction.ActionIndex = ActionIndex;
                AISettingViewModel.RunAISetting(1);
                RunAISettingAfter();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs one streamed request and owns the panel's running state for its length. Each call
        /// creates a fresh token source and captures its token as stopToken, so cancelling through
        /// StopChat reaches this stream. The finally block resets state and reports errors only
        /// when no cancellation was requested; after a cancel, the stop branch of
        /// ChatCommandExecute does that reset instead.
        /// </summary>
        public async Task ChatWithPython(string aEntryID, string aCurrentMessage, string aPrefixMessage, List<string> aHistoryMessageList)
        {
            StopChat = new CancellationTokenSource();
            CancellationToken stopToken = StopChat.Token;
            var aiStatusType = AIService.StatusType.Normal;
            string interactErrorHint = string.Empty;

            try
            {
                RunChat = true;
                AnimationActive = true;
                RoundRightLabel = GlobalHelper.CurrentLang.GetXMLText(Feature.ToString() + "PythonChat");
                AnswerValue = string.Empty;
                EmbeddedMailList = null;
                HandleVisibility = Visibility.Collapsed;

                // The request JSON is the AI configuration merged with this action's role, its
                // command plus the appended text, the temperature and the stream flag from
                // GetCurrentActionDetail.
                var actionDetailsJson = GlobalHelper.CurrentString.MergeJsonObjects(GlobalHelper.CurrentAIConfiguration.AIConfigurationJSON, GetCurrentActionDetail(aPrefixMessage));
                var aiAction = new AIService.Action.AIActionFun(actionDetailsJson);
                string errorCode = (await aiAction.ActionChatStream(aCurrentMessage, aHistoryMessageList,
                (string receivedString) =>
                {
                    // Each streamed chunk is appended to the answer. The first time non-whitespace
                    // text exists, the waiting animation and status label are cleared and
                    // auto-scroll is turned on. Once AnimationActive is false, later chunks skip
                    // this block.
                    AnswerValue += receivedString;
                    if (AnimationActive && !string.IsNullOrWhiteSpace(AnswerValue))
                    {
                        AnimationActive = false;
                        RoundRightLabel = string.Empty;
                        ScrollToEnd = true;
                    }
                }, () => { return stopToken.IsCancellationRequested; })).ErrorCode;
                // A cancelled stream returns without reporting an error or saving history; the
                // finally block then skips its reset as well.
                if (stopToken.IsCancellationRequested)
                {
                    return;
                }

                // A non-empty error code replaces the answer with an error text. The raw code is
                // used when GetOpenAIDetailsType maps it to Normal; otherwise the localized text
                // for the mapped status is used. The dialog text gets a localized header and a
                // double line break in front, and the status is kept so finally can reopen the
                // settings.
                if (!string.IsNullOrEmpty(errorCode))
                {
                    aiStatusType = aiAction.GetOpenAIDetailsType(errorCode);
                    if (aiStatusType == AIService.StatusType.Normal)
                    {
                        interactErrorHint = errorCode;
                    }
                    else
                    {
                        interactErrorHint = GlobalHelper.CurrentLang.GetXMLText(aiAction.GetOpenAIDetailID(aiStatusType));
                    }
                    AnswerValue = interactErrorHint;
                    interactErrorHint = GlobalHelper.CurrentLang.GetXMLText("HintOpenAIErrorView") + GlobalHelper.CurrentString.DoubleNewLineBreak + interactErrorHint;
                    return;
                }
                // Only a successful run reaches this point: the embedded mails are published,
                // HandleVisibility marks that an answer is present, and the answer is saved under
                // the current action name and mail.
                EmbeddedMailList = aiAction.Configuration.EmbeddedMailList;
                HandleVisibility = Visibility.Visible;

                var actionNameJson = GetCurrentActionName();
                SaveHistoryActionDetails(actionNameJson, aEntryID, aCurrentMessage, aPrefixMessage, aHistoryMessageList);

                // With auto reply on, a reply is opened for the mail that was answered. If the
                // selected mail is now a different one, the answered mail is fetched by EntryID
                // and its Reply is displayed; if it is the same mail, the Reply ribbon command
                // runs on the active window. The trimmed answer is then inserted at the Word
                // selection of whichever editor is current. Failures in the ribbon command or in
                // the insert are ignored.
                if (Action.Type == ActionViewModel.AIActionType.Reply && IsAutoReplyEnabled)
                {
                    var outlookMailItem = GlobalHelper.CurrentOutlook.GetCurrentMailItem();
                    dynamic outlookItem = GlobalHelper.CurrentOutlook.OutlookNamespace.GetItemFromID(aEntryID);

                    if (outlookMailItem?.EntryID != aEntryID)
                    {
                        dynamic mailItem = outlookItem.Reply();
                        mailItem.Display();
                    }
                    else
                    {
                        try
                        {
                            dynamic activeWindow = GlobalHelper.CurrentOutlook.OutlookApplication.ActiveWindow();
                            activeWindow.CommandBars.ExecuteMso(OutlookReply);
                        }
                        catch { }
                    }

                    try
                    {
                        GlobalHelper.CurrentWord.SelectionInsertText(InsertAnswerValue);
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                // Any other exception becomes a dialog text made of the localized error header and
                // the exception message.
                interactErrorHint = GlobalHelper.CurrentLang.GetXMLText("HintOpenAIErrorView") + GlobalHelper.CurrentString.DoubleNewLineBreak + ex.Message;
            }
            finally
            {
                // All of this is skipped when cancellation was requested. Otherwise the panel
                // returns to idle, a non-empty error text is shown in a dialog, and an
                // Unauthorized or NotBalance status opens the settings with argument 0.
                if(!stopToken.IsCancellationRequested)
                {
                    StopChatDispose();

                    if (interactErrorHint != string.Empty)
                    {
                        GlobalHelper.CurrentDialog.ShowMessageText(interactErrorHint, null, TitleText);
                    }
                    if (aiStatusType == AIService.StatusType.Unauthorized || aiStatusType == AIService.StatusType.NotBalance)
                    {
                        AISettingViewModel.RunAISetting(0);
                        RunAISettingAfter();
                    }
                }
            }
        }

        /// <summary>
        /// Builds this action's request fields under key names from the configuration. The command
        /// gets aPrefix appended after a double line break when aPrefix is not empty. The
        /// temperature is the string 0.2 and the stream flag is the string True. Reply actions also
        /// get the embedding database fields from KnowledgeViewModel merged in.
        /// </summary>
        public JObject GetCurrentActionDetail(string aPrefix)
        {
            JObject actionDetailsJson = new JObject
            {
                [GlobalHelper.CurrentAIConfiguration.AIMessageRole] = Action.Role,
                [GlobalHelper.CurrentAIConfiguration.AIMessageCommand] = Action.Command + (string.IsNullOrEmpty(aPrefix) ? string.Empty : GlobalHelper.CurrentString.DoubleNewLineBreak + aPrefix),
                [GlobalHelper.CurrentAIConfiguration.AITemperature] = "0.2",
                [GlobalHelper.CurrentAIConfiguration.AIStream] = true.ToString(),
            };
            if (ReplyAction)
            {
                actionDetailsJson = GlobalHelper.CurrentString.MergeJsonObjects(actionDetailsJson, KnowledgeViewModel.GetEmbeddingDBNameJSON());
            }

            return actionDetailsJson;
        }

        /// <summary>
        /// Starts a JSON object holding only the action name. DisplayHistoryActionDetails adds the
        /// EntryID after it, which gives the same property order as the keys built in
        /// ParseAndAddToDictionary.
        /// </summary>
        public JObject GetCurrentActionName()
        {
            return new JObject
            {
                [GlobalHelper.CurrentAIConfiguration.AIAction] = Action.Name
            };
        }

        /// <summary>
        /// Reads the history file as UTF-8, one JSON object per line. ParseAndAddToDictionary skips
        /// lines that fail to parse or lack an answer. A missing file leaves the history empty.
        /// </summary>
        public void SetHistoryActionDetailsInfo()
        {
            try
            {
                if (File.Exists(HistoryAIMailActionFullName))
                {
                    // 读取每一行数据并尝试解析为JSON
                    var lines = File.ReadAllLines(HistoryAIMailActionFullName, System.Text.Encoding.UTF8);
                    foreach (var line in lines)
                    {
                        ParseAndAddToDictionary(line);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Adds or replaces one history entry and reports whether it did. The key is the action
        /// name and EntryID written as compact JSON; with key names action and id it would look
        /// like {"action":"Summary","id":"X"}. A repeated key overwrites the dictionary value and
        /// moves the key to the end of the list, so the list holds no duplicates. Invalid JSON, or
        /// a line without an answer field, returns false.
        /// </summary>
        private bool ParseAndAddToDictionary(string aJsonData)
        {
            try
            {
                JObject jsonData = JObject.Parse(aJsonData);
                if (jsonData.ContainsKey(GlobalHelper.CurrentAIConfiguration.AIAnswer))
                {
                    string keyJsonData = new JObject
                    {
                        [GlobalHelper.CurrentAIConfiguration.AIAction] = jsonData[GlobalHelper.CurrentAIConfiguration.AIAction],
                        [GlobalHelper.CurrentAIConfiguration.AIEntryID] = jsonData[GlobalHelper.CurrentAIConfiguration.AIEntryID]
                    }.ToString(Formatting.None);

                    HistoryActionDetailsJSONDic[keyJsonData] = new ActionDetails(jsonData);
                    if (HistoryActionDetailsJSONList.Contains(keyJsonData))
                    {
                        HistoryActionDetailsJSONList.Remove(keyJsonData);
                    }
                    HistoryActionDetailsJSONList.Add(keyJsonData);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Removes the oldest keys until at most aMaxHistoryCount remain (500 by default), then
        /// writes one compact JSON line per key, oldest first. Each line is rebuilt from its key
        /// plus the answer, message, appended text and history list. With 502 keys and the default
        /// cap, the first two are dropped from both collections before writing.
        /// </summary>
        public void SaveHistoryActionDetailsInfo(int aMaxHistoryCount = 500)
        {
            try
            {
                while (HistoryActionDetailsJSONList.Count > aMaxHistoryCount)
                {
                    var firstKey = HistoryActionDetailsJSONList[0];
                    HistoryActionDetailsJSONList.RemoveAt(0);
                    HistoryActionDetailsJSONDic.Remove(firstKey);
                }

                var lines = new List<string>();
                foreach (var key in HistoryActionDetailsJSONList)
                {
                    if (HistoryActionDetailsJSONDic.TryGetValue(key, out ActionDetails actionDetails))
                    {
                        JObject jsonData = JObject.Parse(key);
                        jsonData[GlobalHelper.CurrentAIConfiguration.AIAnswer] = actionDetails.Answer;
                        jsonData[GlobalHelper.CurrentAIConfiguration.AIMessage] = actionDetails.Message;
                        jsonData[GlobalHelper.CurrentAIConfiguration.AIPrefixMessage] = actionDetails.PrefixMessage;
                        jsonData[GlobalHelper.CurrentAIConfiguration.AIHistoryMessageList] = JToken.FromObject(actionDetails.HistoryMessageList);
                        lines.Add(jsonData.ToString(Formatting.None));
                    }
                }

                GlobalHelper.CurrentRegistry.SaveListToFile(HistoryAIMailActionFullName, lines);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds the EntryID, message, appended text, optional history and current answer to the
        /// action-name JSON. The result becomes CurrentActionDetails, is added to the history
        /// through the same parser used at load, and the whole file is rewritten. A null history
        /// list leaves its field out, and ActionDetails then reads it as an empty list.
        /// </summary>
        public void SaveHistoryActionDetails(JObject actionDetailsJson, string aEntryID, string aCurrentMessage, string aPrefixMessage, List<string> aHistoryMessageList)
        {
            try
            {
                if (actionDetailsJson == null) { return; }
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIEntryID] = aEntryID;
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIMessage] = aCurrentMessage;
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIPrefixMessage] = aPrefixMessage;
                if (aHistoryMessageList != null)
                    actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIHistoryMessageList] = JToken.FromObject(aHistoryMessageList);
                actionDetailsJson[GlobalHelper.CurrentAIConfiguration.AIAnswer] = AnswerValue;
                CurrentActionDetails = new ActionDetails(actionDetailsJson);

                ParseAndAddToDictionary(actionDetailsJson.ToString(Formatting.None));
                SaveHistoryActionDetailsInfo();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the stored answer for the current action and the given mail, but only for summary
        /// and translation actions. For any other action, or when nothing is stored, the answer,
        /// the status label and CurrentActionDetails are cleared. The key must match
        /// ParseAndAddToDictionary exactly: action name then EntryID, as compact JSON.
        /// </summary>
        public void DisplayHistoryActionDetails(string aEntryID)
        {
            try
            {
                var actionNameJson = GetCurrentActionName();
                actionNameJson[GlobalHelper.CurrentAIConfiguration.AIEntryID] = aEntryID;
                string keyActionJsonString = actionNameJson.ToString(Formatting.None);

                // 检查是否存在JSON串，并设置AnswerValue
                bool summaryOrTranslationAction = Action.Type == ActionViewModel.AIActionType.Summary || Action.Type == ActionViewModel.AIActionType.Translate;
                // TryGetValue writes CurrentActionDetails even when the action type then fails the
                // check, so the else branch sets it back to null.
                if (HistoryActionDetailsJSONDic.TryGetValue(keyActionJsonString, out CurrentActionDetails) && summaryOrTranslationAction)
                {
                    AnswerValue = CurrentActionDetails.Answer;
                    RoundRightLabel = GlobalHelper.CurrentLang.GetXMLText(Feature.ToString() + "History");
                    HandleVisibility = Visibility.Visible;
                }
                else
                {
                    CurrentActionDetails = null;
                    AnswerValue = string.Empty;
                    RoundRightLabel = string.Empty;
                    HandleVisibility = Visibility.Collapsed;
                }
                EmbeddedMailList = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Does nothing while a chat runs, so a streaming answer is not replaced. Without an
        /// argument it uses the mail currently selected in Outlook, and it returns when there is
        /// none.
        /// </summary>
        public void AutoFillEmailBody(MailItem aMailItem = null)
        {
            try
            {
                if (RunChat)
                {
                    return;
                }

                if (aMailItem == null)
                {
                    aMailItem = GlobalHelper.CurrentOutlook.GetCurrentMailItem();
                }

                if (aMailItem == null)
                {
                    return;
                }

                DisplayHistoryActionDetails(aMailItem.EntryID);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Snapshot of one stored request and its answer, read from JSON by the configured key
        /// names. A missing history key gives an empty list. Any other missing key makes ToString
        /// throw; the catch ends reading there, and the fields not yet read stay null.
        /// </summary>
        public class ActionDetails
        {
            public string Message;
            public string PrefixMessage;
            public List<string> HistoryMessageList;
            public string Answer;
            public string EntryID;
            public ActionDetails(JObject aJsonObject)
            {
                try
                {
                    Message = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIMessage].ToString();
                    PrefixMessage = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIPrefixMessage].ToString();
                    HistoryMessageList = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIHistoryMessageList] != null ? aJsonObject[GlobalHelper.CurrentAIConfiguration.AIHistoryMessageList].ToObject<List<string>>() : new List<string>();
                    Answer = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIAnswer].ToString();
                    EntryID = aJsonObject[GlobalHelper.CurrentAIConfiguration.AIEntryID].ToString();
                }
                catch
                {
                }
            }
        }

        #endregion

        #region IRegistryBase member
        public string RegConfigPath { get; set; }
        /// <summary>
        /// The registry path is the window path with the feature name appended. When no registry
        /// helper exists, RegConfigPath stays unset.
        /// </summary>
        public void SetRegConfigPath()
        {
            if (GlobalHelper.CurrentRegistry != null)
            {
                RegConfigPath = GlobalHelper.CurrentRegistry.RegistryWindowPath + this.Feature;
            }
        }

        public void InitializeConfig()
        {
            try
            {
                SetRegConfigPath();
            }
            catch
            {
            }
        }
        public void SaveConfig()
        {
        }
        #endregion
    }
}
