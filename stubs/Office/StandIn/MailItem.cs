// Stand-in for the Outlook host's mail items: a plain mail whose body lives in its Word
// document stand-in, with recipients, sender, dates, EntryID, reply and display.
using System;
using System.Collections;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class HostMailItem : Outlook.MailItem
    {
        private readonly OutlookHost host;
        private readonly HostRecipients recipients = new HostRecipients();
        private HostInspector inspector;

        public HostMailItem(OutlookHost host)
        {
            this.host = host;
            // An ID is given at construction, whereas Outlook leaves a new item's EntryID empty
            // until the item is saved.
            EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Document = new WordDocument();
        }

        public WordDocument Document { get; }

        public string Body
        {
            get { return Document.Text; }
            set { Document.Text = value ?? string.Empty; }
        }

        public string Subject { get; set; }
        public string SenderName { get; set; }
        public string SenderEmailAddress { get; set; }
        public string EntryID { get; }
        public DateTime SentOn { get; set; }
        public DateTime ReceivedTime { get; set; }
        public bool Sent { get; set; }
        public Outlook.Recipients Recipients => recipients;
        public Outlook.Account SendUsingAccount { get; set; }

        public Outlook.Inspector GetInspector
        {
            get
            {
                if (inspector == null)
                {
                    inspector = new HostInspector(this);
                }
                return inspector;
            }
        }

        public void AddRecipient(string name)
        {
            recipients.Add(new HostRecipient(name));
        }

        // a new unsent mail to this mail's sender, with an empty body
        public Outlook.MailItem Reply()
        {
            var reply = new HostMailItem(host)
            {
                Subject = "RE: " + Subject,
                SendUsingAccount = SendUsingAccount
            };
            reply.AddRecipient(SenderName);
            return reply;
        }

        // shows the mail in its inspector, which becomes the active window
        public void Display(object Modal = null)
        {
            // Modal is ignored; in Outlook, passing true shows the inspector modally.
            host.ShowInspector((HostInspector)GetInspector);
        }
    }

    public class HostRecipients : Outlook.Recipients
    {
        private readonly List<HostRecipient> recipients = new List<HostRecipient>();

        internal void Add(HostRecipient recipient)
        {
            recipients.Add(recipient);
        }

        public IEnumerator GetEnumerator()
        {
            return recipients.GetEnumerator();
        }
    }

    public class HostRecipient : Outlook.Recipient
    {
        public HostRecipient(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
