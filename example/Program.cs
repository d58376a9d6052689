/*
 * Builds a sample mailbox, selects one inbox mail and loads Connect the way Outlook does, then
 * puts the add-in's task pane and one button per ribbon control into a Windows Forms window. The
 * pane is read from TaskPanes[0] only after LoadAddIn, because the add-in creates it while
 * loading.
 */
using System;
using System.Windows.Forms;
using OutlookStandIn;

namespace ZenveRo.Example
{
    /// <summary>
    /// The host's part: plays Outlook with the in-memory stand-in (two accounts with sent mail, a selected mail),
    /// loads the add-in through its start as Outlook does, and shows its task pane with the ribbon's actions above it.
    /// Runs where WPF runs (Windows).
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Matches the control ids in Connect.GetCustomUI; each id becomes a button that clicks
        /// that control on the host ribbon.
        /// </summary>
        private static readonly string[] RibbonControlIds = { "tbtnAIMailAction", "BtnKnowledgeUpload", "BtnKnowledge", "BtnAIConfiguration" };

        [STAThread]
        private static void Main()
        {
            var outlook = new OutlookHost();
            HostAccount work = outlook.AddAccount("Work", "me@work.example");
            work.AddSentMail("Budget meeting", "Hi Anna,\r\n\r\nFriday at 10 works for me. I will bring the figures.\r\n\r\nBest,\r\nMe",
                DateTime.Now.AddDays(-3), "Anna");
            work.AddSentMail("Offer", "Dear Mr. Lee,\r\n\r\nPlease find our offer attached.\r\n\r\nKind regards,\r\nMe",
                DateTime.Now.AddDays(-10), "Mr. Lee");
            HostAccount home = outlook.AddAccount("Home", "me@home.example");
            home.AddSentMail("Dinner", "See you at seven!", DateTime.Now.AddDays(-1), "Sam");
            HostMailItem question = work.AddInboxMail("Anna", "anna@work.example", "Budget figures",
                "Hi,\r\n\r\ncould you send me the budget figures before Friday?\r\n\r\nThanks,\r\nAnna", DateTime.Now);
            outlook.Explorer.SetSelection(question);

            outlook.LoadAddIn(new Connect(), Connect.ProgId);

            var form = new Form { Text = "Outlook (stand-in)", Width = 480, Height = 760 };
            var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            foreach (var controlId in RibbonControlIds)
            {
                var button = new Button { Text = outlook.Ribbon.GetLabel(controlId), AutoSize = true };
                // A C# foreach variable is fresh on each iteration, so each button's handler
                // captures its own controlId.
                button.Click += (sender, e) => outlook.Ribbon.Click(controlId);
                ribbon.Controls.Add(button);
            }
            var taskPane = outlook.TaskPaneFactory.TaskPanes[0];
            var paneContent = (Control)taskPane.ContentControl;
            paneContent.Dock = DockStyle.Fill;
            // Keeps the form's content in step when the toggle hides or shows the pane.
            taskPane.VisibleStateChange += pane => paneContent.Visible = pane.Visible;
            form.Controls.Add(paneContent);
            // In Windows Forms the control added last docks first, so the ribbon takes the top
            // edge and the pane fills the rest.
            form.Controls.Add(ribbon);
            // Presses the toggle so the window opens with the pane shown.
            outlook.Ribbon.Click("tbtnAIMailAction");
            // Unloading on close runs OnDisconnection, which unhooks the events and releases the
            // pane.
            form.FormClosed += (sender, e) => outlook.UnloadAddIn();
            Application.Run(form);
        }
    }
}
