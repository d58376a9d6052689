// Stand-in for the Word editor the Outlook host gives an inspector: a plain text document
// with one selection, and a plain static clipboard string in place of the system clipboard.
using System;
using Word = Microsoft.Office.Interop.Word;

namespace OutlookStandIn
{
    public static class StandInClipboard
    {
        public static string Text { get; set; }
    }

    public class WordDocument : Word.Document
    {
        private string text;

        public WordDocument(string text = "")
        {
            this.text = text ?? string.Empty;
            Selection = new WordSelection(this);
            Application = new WordApplication(Selection);
            Content = new WordRange(this);
        }

        // the whole text; setting it keeps the selection inside the new text
        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                Selection.SetRange(Selection.Start, Selection.End);
            }
        }

        public WordSelection Selection { get; }
        public Word.Application Application { get; }
        public Word.Range Content { get; }
    }

    public class WordApplication : Word.Application
    {
        internal WordApplication(Word.Selection selection)
        {
            Selection = selection;
        }

        public Word.Selection Selection { get; }
    }

    public class WordRange : Word.Range
    {
        private readonly WordDocument document;

        internal WordRange(WordDocument document)
        {
            this.document = document;
        }

        public string Text
        {
            get { return document.Text; }
            set { document.Text = value; }
        }
    }

    public class WordSelection : Word.Selection
    {
        private readonly WordDocument document;
        private int start;
        private int end;

        internal WordSelection(WordDocument document)
        {
            this.document = document;
        }

        public int Start
        {
            get { return start; }
            set
            {
                start = Clamp(value);
                end = Math.Max(start, end);
            }
        }

        public int End
        {
            get { return end; }
            set
            {
                end = Clamp(value);
                start = Math.Min(start, end);
            }
        }

        // the selected slice; setting it replaces the selection and selects the new text
        public string Text
        {
            get { return document.Text.Substring(start, end - start); }
            set
            {
                int at = start;
                Replace(value);
                start = at;
            }
        }

        // replaces the selection and leaves the caret after the typed text
        public void TypeText(string Text)
        {
            Replace(Text);
        }

        public void SetRange(int Start, int End)
        {
            start = Clamp(Math.Min(Start, End));
            end = Clamp(Math.Max(Start, End));
        }

        public void Copy()
        {
            StandInClipboard.Text = Text;
        }

        public void PasteSpecial(object IconIndex, object Link, object Placement, object DisplayAsIcon,
            object DataType, object IconFileName, object IconLabel)
        {
            TypeText(StandInClipboard.Text);
        }

        private void Replace(string newText)
        {
            newText = newText ?? string.Empty;
            string current = document.Text;
            int at = start;
            document.Text = current.Substring(0, start) + newText + current.Substring(end);
            start = end = at + newText.Length;
        }

        private int Clamp(int position)
        {
            return Math.Max(0, Math.Min(position, document.Text.Length));
        }
    }
}
