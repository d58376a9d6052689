// Stand-in for the Microsoft.Office.Interop.Outlook interop assembly: only the interfaces,
// delegates and enums the add-in calls, written from its callers.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);

    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();

    public enum OlDefaultFolders
    {
        olFolderSentMail = 5,
        olFolderInbox = 6
    }

    public interface Application
    {
        Microsoft.Office.Core.COMAddIns COMAddIns { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
        object ActiveWindow();
        Explorer ActiveExplorer();
        NameSpace GetNamespace(string Type);
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
    }

    public interface NameSpace
    {
        Accounts Accounts { get; }
        object GetItemFromID(string EntryIDItem, object EntryIDStore = null);
    }

    public interface Accounts : IEnumerable
    {
    }

    public interface Account
    {
        string SmtpAddress { get; }
        Store DeliveryStore { get; }
    }

    public interface Store
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface Items : IEnumerable
    {
        int Count { get; }
        // 1-based; dynamic as embedded interop types give a VARIANT result (callers write items[i].Body)
        dynamic this[object Index] { get; }
        void Sort(string Property, object Descending);
    }

    public interface MailItem
    {
        string Body { get; }
        string Subject { get; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        string EntryID { get; }
        DateTime SentOn { get; }
        DateTime ReceivedTime { get; }
        bool Sent { get; }
        Recipients Recipients { get; }
        Account SendUsingAccount { get; }
        Inspector GetInspector { get; }
        MailItem Reply();
        void Display(object Modal = null);
    }

    public interface Recipients : IEnumerable
    {
    }

    public interface Recipient
    {
        string Name { get; }
    }

    public interface Explorer
    {
        Selection Selection { get; }
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }

    public interface Selection
    {
        int Count { get; }
        // 1-based
        object this[object Index] { get; }
    }

    public interface Inspector
    {
        object WordEditor { get; }
        object CurrentItem { get; }
    }
}
