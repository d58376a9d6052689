/*
 * Reads from and writes to the Word editor behind Outlook's active window. GetInspectorDoc finds
 * the Word document of either the selected mail in an explorer or the item open in an inspector.
 * GetSelection and the text readers build on that document. HTML moves in and out through the
 * system clipboard: a selection is copied to the clipboard and read back, and markup is placed on
 * the clipboard and pasted. Inserts then reselect the new content. The body helpers cut or replace
 * the section running from the first "<body" to the first "</body>". Most methods swallow
 * exceptions and return null, empty, false or the input.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace ZenveRo.Function
{
    internal class WordHelper
    {
        public enum EWinType
        {
            eExplorer,
            eInspector
        }

        /// <summary>
        /// Reads the active window through dynamic binding. Class 34 maps to eExplorer and 35 to
        /// eInspector. A null window, any other class, or any exception falls back to eExplorer.
        /// </summary>
        public EWinType ActiveWindowType()
        {
            try
            {
                dynamic obj = GlobalHelper.CurrentOutlook.OutlookApplication.ActiveWindow();
                if (obj != null)
                {
                    if (obj.Class == 34)
                    {
                        return EWinType.eExplorer;
                    }
                    if (obj.Class == 35)
                    {
                        return EWinType.eInspector;
                    }
                }
            }
            catch
            {
            }
            return EWinType.eExplorer;
        }
        /// <summary>
        /// With aEditState false, it returns the Word editor of the first selected mail in an
        /// explorer, or of the item open in an inspector. With aEditState true, an explorer always
        /// yields null, and an inspector yields its editor only while its current item is an unsent
        /// MailItem. Any COM failure yields null.
        /// </summary>
        public Microsoft.Office.Interop.Word.Document GetInspectorDoc(bool aEditState)
        {
            try
            {
                object obj = GlobalHelper.CurrentOutlook.OutlookApplication.ActiveWindow();
                Microsoft.Office.Interop.Outlook.Explorer explorer = obj as Microsoft.Office.Interop.Outlook.Explorer;
                if (explorer != null)
                {
                    if (!aEditState)
                    {
                        // Outlook selections are 1-based. An empty selection throws here, and the
                        // catch turns that into null.
                        Microsoft.Office.Interop.Outlook.MailItem mailItem = explorer.Selection[1] as Microsoft.Office.Interop.Outlook.MailItem;
                        if (mailItem != null)
                        {
                            return mailItem.GetInspector.WordEditor as Microsoft.Office.Interop.Word.Document;
                        }
                    }
                }
                else
                {
                    Microsoft.Office.Interop.Outlook.Inspector inspector = obj as Microsoft.Office.Interop.Outlook.Inspector;
                    if (inspector != null)
                    {
                        if (!aEditState)
                        {
                            return inspector.WordEditor as Microsoft.Office.Interop.Word.Document;
                        }
                        // Reached only in edit mode. Non-mail items and already sent mails both
                        // fall through to null.
                        Microsoft.Office.Interop.Outlook.MailItem mailItem = inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                        if (mailItem != null && !mailItem.Sent)
                        {
                            return inspector.WordEditor as Microsoft.Office.Interop.Word.Document;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public Microsoft.Office.Interop.Word.Selection GetSelection()
        {
            try
            {
                // Looks up the document in read mode, then returns the Word application's
                // Selection reached through that document. It returns null if no document is found
                // or a call throws.
                Microsoft.Office.Interop.Word.Document inspectorDoc = this.GetInspectorDoc(false);
                if (inspectorDoc != null)
                {
                    return inspectorDoc.Application.Selection;
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Returns null when there is no selection, but an empty string when reading the text
        /// throws. Callers must handle both cases.
        /// </summary>
        public string GetSelectionText()
        {
            try
            {
                Microsoft.Office.Interop.Word.Selection selection = this.GetSelection();
                if (selection != null)
                {
                    return selection.Text;
                }
                return null;
            }
            catch
            {
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the whole body text of the document found in read mode, or an empty string when
        /// there is no document or reading fails.
        /// </summary>
        public string GetDocumentText()
        {
            try
            {
                Microsoft.Office.Interop.Word.Document inspectorDoc = this.GetInspectorDoc(false);
                if (inspectorDoc != null)
                {
                    return inspectorDoc.Content.Text;
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Clears the clipboard, copies the selection and waits 100 ms before reading the HTML
        /// format. This replaces whatever the user had on the clipboard. A throw starts another
        /// attempt after a further 100 ms, up to 5 tries. The first attempt that does not throw
        /// returns, even if it returns null because no HTML format was present.
        /// </summary>
        public async Task<string> GetSelectionHtmlText()
        {
            Microsoft.Office.Interop.Word.Selection selection = this.GetSelection();
            if (selection == null)
            {
                return string.Empty;
            }
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    Clipboard.Clear();
                    selection.Copy();
                    await Task.Delay(100);
                    return Clipboard.GetData(DataFormats.Html) as string;
                }
                catch
                {
                    await Task.Delay(100);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Wraps the result of GetIndexString in the StartBody and EndBody markers. Any exception
        /// gives an empty string.
        /// </summary>
        public string GetHtmlBodyContent(string aHtmlText)
        {
            try
            {
                return this.StartBody + GlobalHelper.CurrentString.GetIndexString(aHtmlText, this.StartBody, this.EndBody, 0) + this.EndBody;
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces everything from the first "&lt;body" through the end of the first
        /// "&lt;/body&gt;", tags included. For example, "&lt;html&gt;&lt;body
        /// x&gt;hi&lt;/body&gt;&lt;/html&gt;" with new content "N" becomes
        /// "&lt;html&gt;N&lt;/html&gt;", so aNewContent must carry its own body tags. If either
        /// marker is missing, or an exception occurs, the input is returned unchanged.
        /// </summary>
        public string ReplaceHtmlBodyContent(string aHtmlText, string aNewContent)
        {
            try
            {
                int startIndex = aHtmlText.IndexOf(this.StartBody);
                int endIndex = aHtmlText.IndexOf(this.EndBody);
                if (startIndex != -1 && endIndex != -1)
                {
                    return aHtmlText.Substring(0, startIndex) + aNewContent + aHtmlText.Substring(endIndex + this.EndBody.Length);
                }
            }
            catch
            {
            }
            return aHtmlText;
        }

        /// <summary>
        /// Puts the markup on the clipboard and pastes it into the selection as HTML, retrying up
        /// to 5 times with 100 ms waits. It returns false when there is no selection or every
        /// attempt throws.
        /// </summary>
        public async Task<bool> SelectionInsertHtmlText(string aHtmlText)
        {
            Microsoft.Office.Interop.Word.Selection selection = this.GetSelection();
            if (selection == null)
            {
                return false;
            }
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    Clipboard.Clear();
                    Clipboard.SetData(DataFormats.Html, aHtmlText);
                    await Task.Delay(100);
                    // After pasting, the selection is collapsed at the end of the inserted
                    // content. SetRange from the saved start reselects exactly what was pasted.
                    int start = selection.Start;
                    selection.PasteSpecial(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Microsoft.Office.Interop.Word.WdPasteDataType.wdPasteHTML, Type.Missing, Type.Missing);
                    selection.SetRange(start, selection.Start);
                    return true;
                }
                catch
                {
                    await Task.Delay(100);
                }
            }
            return false;
        }

        /// <summary>
        /// Types plain text over the selection and then reselects the typed range, using the same
        /// start-then-SetRange steps as the HTML insert. It returns false when there is no
        /// selection or a call throws.
        /// </summary>
        public bool SelectionInsertText(string aText)
        {
            try
            {
                Microsoft.Office.Interop.Word.Selection selection = this.GetSelection();
                if (selection != null)
                {
                    int start = selection.Start;
                    selection.TypeText(aText);
                    selection.SetRange(start, selection.Start);
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The start marker has no closing "&gt;", so a body tag that carries attributes, such as
        /// "&lt;body lang=x&gt;", still matches.
        /// </summary>
        public readonly string StartBody = "<body";

        public readonly string EndBody = "</body>";
    }
}
