// Stand-in for the Outlook host's windows: the explorer (selection of mail) and the inspector
// (one mail with its Word editor), each with the Class number and CommandBars that callers
// reach through dynamic.
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class HostExplorer : Outlook.Explorer
    {
        private readonly HostSelection selection = new HostSelection();

        internal HostExplorer()
        {
            CommandBars = new HostCommandBars(() => selection.Count > 0 ? selection[1] : null);
        }

        // olExplorer
        public int Class => 34;
        public HostCommandBars CommandBars { get; }
        public Outlook.Selection Selection => selection;

        public event Outlook.ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        // selects the given items (in order) and raises SelectionChange
        public void SetSelection(params object[] items)
        {
            selection.Set(items);
            SelectionChange?.Invoke();
        }
    }

    public class HostSelection : Outlook.Selection
    {
        private readonly List<object> items = new List<object>();

        public int Count => items.Count;

        public object this[object Index] => HostItems.ItemAt(items, Index);

        internal void Set(IEnumerable<object> newItems)
        {
            items.Clear();
            items.AddRange(newItems);
        }
    }

    public class HostInspector : Outlook.Inspector
    {
        internal HostInspector(HostMailItem mail)
        {
            Mail = mail;
            CommandBars = new HostCommandBars(() => Mail);
        }

        // olInspector
        public int Class => 35;
        public HostCommandBars CommandBars { get; }
        public HostMailItem Mail { get; }
        public object CurrentItem => Mail;
        public object WordEditor => Mail.Document;
    }

    public class HostCommandBars
    {
        private readonly Func<object> currentItem;

        internal HostCommandBars(Func<object> currentItem)
        {
            this.currentItem = currentItem;
        }

        // "Reply" replies to the window's mail (the explorer's first selected one) and shows it
        public void ExecuteMso(string idMso)
        {
            if (idMso != "Reply")
            {
                throw new ArgumentException("The command " + idMso + " is not available.");
            }
            var mail = currentItem() as Outlook.MailItem;
            if (mail == null)
            {
                throw new InvalidOperationException("There is no mail to reply to.");
            }
            mail.Reply().Display();
        }
    }
}
