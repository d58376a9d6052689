// Stand-in for the Outlook host: a plain in-memory Outlook application (accounts with their
// folders of mail, COM add-ins, UI language, one explorer, the shown inspector) that loads a
// COM add-in the way Outlook does, so the add-in's code runs without Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class OutlookHost : Outlook.Application
    {
        private readonly HostCOMAddIns comAddIns = new HostCOMAddIns();
        private readonly List<HostMailItem> displayedItems = new List<HostMailItem>();
        private readonly HostNameSpace session;
        private object loadedAddIn;

        public OutlookHost()
        {
            session = new HostNameSpace(this);
            Explorer = new HostExplorer();
            LanguageSettings = new HostLanguageSettings(this);
            TaskPaneFactory = new HostCTPFactory();
            UILanguageID = 1033;
        }

        public HostAccounts AccountList { get; } = new HostAccounts();
        public int UILanguageID { get; set; }
        public HostExplorer Explorer { get; }
        public HostInspector ShownInspector { get; private set; }
        public HostCTPFactory TaskPaneFactory { get; }
        public HostRibbon Ribbon { get; private set; }

        public COMAddIns COMAddIns => comAddIns;
        public LanguageSettings LanguageSettings { get; }

        // never raised: the stand-in sends no mail
        public event Outlook.ApplicationEvents_11_ItemSendEventHandler ItemSend { add { } remove { } }

        public object ActiveWindow()
        {
            return (object)ShownInspector ?? Explorer;
        }

        public Outlook.Explorer ActiveExplorer()
        {
            return Explorer;
        }

        public Outlook.NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI")
            {
                throw new ArgumentException("Unknown namespace type: " + Type);
            }
            return session;
        }

        public HostAccount AddAccount(string displayName, string smtpAddress)
        {
            var account = new HostAccount(this, displayName, smtpAddress);
            AccountList.Add(account);
            return account;
        }

        public void AddCOMAddIn(string progId, object addInObject)
        {
            comAddIns.Add(progId, addInObject);
        }

        public void CloseInspector()
        {
            ShownInspector = null;
        }

        internal void ShowInspector(HostInspector inspector)
        {
            if (!displayedItems.Contains(inspector.Mail))
            {
                displayedItems.Add(inspector.Mail);
            }
            ShownInspector = inspector;
        }

        internal HostMailItem FindItem(string entryId)
        {
            foreach (HostAccount account in AccountList)
            {
                foreach (HostFolder folder in account.Folders)
                {
                    foreach (object item in folder.Items)
                    {
                        if (item is HostMailItem mail && mail.EntryID == entryId)
                        {
                            return mail;
                        }
                    }
                }
            }
            return displayedItems.FirstOrDefault(m => m.EntryID == entryId);
        }

        // what Outlook does with a COM add-in at start
        public void LoadAddIn(object addIn, string progId)
        {
            var extensibility = addIn as IDTExtensibility2;
            if (extensibility == null)
            {
                throw new ArgumentException("A COM add-in must implement IDTExtensibility2.", nameof(addIn));
            }
            loadedAddIn = addIn;
            var entry = comAddIns.Add(progId, addIn);
            Array custom = new object[0];
            extensibility.OnConnection(this, ext_ConnectMode.ext_cm_Startup, entry, ref custom);
            if (addIn is ICustomTaskPaneConsumer consumer)
            {
                consumer.CTPFactoryAvailable(TaskPaneFactory);
            }
            if (addIn is IRibbonExtensibility ribbonExtensibility)
            {
                // Only the explorer ribbon is asked for, once; Outlook also calls GetCustomUI with
                // inspector ribbon IDs such as "Microsoft.Outlook.Mail.Read" when those windows
                // open.
                string customUI = ribbonExtensibility.GetCustomUI("Microsoft.Outlook.Explorer");
                if (!string.IsNullOrEmpty(customUI))
                {
                    Ribbon = new HostRibbon(addIn, customUI);
                }
            }
            extensibility.OnStartupComplete(ref custom);
        }

        public void UnloadAddIn()
        {
            var extensibility = loadedAddIn as IDTExtensibility2;
            if (extensibility == null)
            {
                return;
            }
            Array custom = new object[0];
            extensibility.OnBeginShutdown(ref custom);
            extensibility.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            loadedAddIn = null;
            Ribbon = null;
        }
    }

    public class HostNameSpace : Outlook.NameSpace
    {
        private readonly OutlookHost host;

        internal HostNameSpace(OutlookHost host)
        {
            this.host = host;
        }

        public Outlook.Accounts Accounts => host.AccountList;

        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var item = host.FindItem(EntryIDItem);
            if (item == null)
            {
                // Outlook raises a COMException for an unknown EntryID, not an ArgumentException,
                // and the EntryIDStore argument is ignored here. Unlike Outlook, an unsaved mail
                // (such as a reply) that has been displayed is found too.
                throw new ArgumentException("The item with EntryID " + EntryIDItem + " could not be found.");
            }
            return item;
        }
    }

    public class HostAccounts : Outlook.Accounts
    {
        private readonly List<HostAccount> accounts = new List<HostAccount>();

        internal void Add(HostAccount account)
        {
            accounts.Add(account);
        }

        public IEnumerator GetEnumerator()
        {
            return accounts.GetEnumerator();
        }
    }

    public class HostAccount : Outlook.Account
    {
        private readonly OutlookHost host;
        private readonly HostStore store = new HostStore();
        private readonly string displayName;

        internal HostAccount(OutlookHost host, string displayName, string smtpAddress)
        {
            this.host = host;
            this.displayName = displayName;
            SmtpAddress = smtpAddress;
        }

        public string SmtpAddress { get; }
        public Outlook.Store DeliveryStore => store;
        public IEnumerable<HostFolder> Folders => store.Folders;

        // a mail this account sent (SentOn = ReceivedTime = sentOn), put in its Sent Mail folder
        public HostMailItem AddSentMail(string subject, string body, DateTime sentOn, string toName)
        {
            return AddMail(store.Folder(Outlook.OlDefaultFolders.olFolderSentMail), subject, body, displayName, SmtpAddress, sentOn, toName);
        }

        // a mail this account received, put in its Inbox
        public HostMailItem AddInboxMail(string senderName, string senderAddress, string subject, string body, DateTime receivedTime)
        {
            return AddMail(store.Folder(Outlook.OlDefaultFolders.olFolderInbox), subject, body, senderName, senderAddress, receivedTime, displayName);
        }

        private HostMailItem AddMail(HostFolder folder, string subject, string body, string senderName, string senderAddress,
            DateTime time, string toName)
        {
            var mail = new HostMailItem(host)
            {
                Subject = subject,
                Body = body,
                SenderName = senderName,
                SenderEmailAddress = senderAddress,
                Sent = true,
                SentOn = time,
                ReceivedTime = time,
                SendUsingAccount = this
            };
            mail.AddRecipient(toName);
            folder.Add(mail);
            return mail;
        }
    }

    public class HostStore : Outlook.Store
    {
        private readonly Dictionary<Outlook.OlDefaultFolders, HostFolder> folders = new Dictionary<Outlook.OlDefaultFolders, HostFolder>();

        public IEnumerable<HostFolder> Folders => folders.Values;

        public Outlook.MAPIFolder GetDefaultFolder(Outlook.OlDefaultFolders FolderType)
        {
            return Folder(FolderType);
        }

        public HostFolder Folder(Outlook.OlDefaultFolders folderType)
        {
            HostFolder folder;
            if (!folders.TryGetValue(folderType, out folder))
            {
                folder = new HostFolder();
                folders[folderType] = folder;
            }
            return folder;
        }
    }

    public class HostFolder : Outlook.MAPIFolder
    {
        private readonly HostItems items = new HostItems();

        /// <summary>
        /// The same collection comes back on every call, so a Sort persists for later readers;
        /// Outlook returns a fresh Items object on each access, whose sort affects only that
        /// object.
        /// </summary>
        public Outlook.Items Items => items;

        public void Add(object item)
        {
            items.Add(item);
        }
    }

    public class HostItems : Outlook.Items
    {
        private List<object> items = new List<object>();

        public int Count => items.Count;

        public dynamic this[object Index] => ItemAt(items, Index);

        // the item at a 1-based index, as Outlook's collections count
        internal static object ItemAt(List<object> list, object index)
        {
            int position = Convert.ToInt32(index);
            if (position < 1 || position > list.Count)
            {
                // Outlook reports an out-of-range index as a COMException, not an
                // IndexOutOfRangeException.
                throw new IndexOutOfRangeException("Array index out of bounds.");
            }
            return list[position - 1];
        }

        internal void Add(object item)
        {
            items.Add(item);
        }

        // newest first: the add-in sorts only by "[ReceivedTime]", descending
        public void Sort(string Property, object Descending)
        {
            // Property and Descending are ignored: items are always ordered by ReceivedTime,
            // newest first, and any item that is not a mail item makes the cast throw. Outlook
            // sorts by the given property in the given direction.
            items = items.OrderByDescending(item => ((Outlook.MailItem)item).ReceivedTime).ToList();
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class HostLanguageSettings : LanguageSettings
    {
        private readonly OutlookHost host;

        internal HostLanguageSettings(OutlookHost host)
        {
            this.host = host;
        }

        public int get_LanguageID(MsoAppLanguageID Id)
        {
            // The Id argument is ignored, so every language kind gives the UI language; Office
            // returns a separate value for each kind, such as the install or help language.
            return host.UILanguageID;
        }
    }

    public class HostCOMAddIns : COMAddIns
    {
        private readonly List<HostCOMAddIn> addIns = new List<HostCOMAddIn>();

        internal HostCOMAddIn Add(string progId, object addInObject)
        {
            var entry = addIns.FirstOrDefault(a => a.ProgId == progId);
            if (entry == null)
            {
                entry = new HostCOMAddIn(progId);
                addIns.Add(entry);
            }
            entry.Object = addInObject;
            return entry;
        }

        public COMAddIn Item(object Index)
        {
            var entry = addIns.FirstOrDefault(a => a.ProgId == (string)Index);
            if (entry == null)
            {
                throw new ArgumentException("The COM add-in " + Index + " is not registered.");
            }
            return entry;
        }
    }

    public class HostCOMAddIn : COMAddIn
    {
        internal HostCOMAddIn(string progId)
        {
            ProgId = progId;
        }

        public string ProgId { get; }
        public object Object { get; set; }
    }
}
