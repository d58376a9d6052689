// Stand-in for the Word editor the Outlook host gives an inspector: a plain text document
// with one selection. It has no clipboard.
using System;
using Word = Microsoft.Office.Interop.Word;

namespace OutlookStandIn
{
    public class WordDocument : Word.Document
    {
        private string text = string.Empty;

        public WordDocument()
        {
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

        public string Text => document.Text;
    }

    public class WordSelection : Word.Selection
    {
        private readonly WordDocument document;

        internal WordSelection(WordDocument document)
        {
            this.document = document;
        }

        public int Start { get; private set; }
        public int End { get; private set; }

        // the selected slice
        public string Text => document.Text.Substring(Start, End - Start);

        // replaces the selection and leaves the caret after the typed text
        public void TypeText(string Text)
        {
            Text = Text ?? string.Empty;
            string current = document.Text;
            int at = Start;
            document.Text = current.Substring(0, Start) + Text + current.Substring(End);
            Start = End = at + Text.Length;
        }

        public void SetRange(int Start, int End)
        {
            this.Start = Clamp(Math.Min(Start, End));
            this.End = Clamp(Math.Max(Start, End));
        }

        // the add-in copies and pastes through the system clipboard, which the stand-in has not
        public void Copy()
        {
            throw new NotSupportedException("The stand-in has no clipboard.");
        }

        public void PasteSpecial(object IconIndex, object Link, object Placement, object DisplayAsIcon,
            object DataType, object IconFileName, object IconLabel)
        {
            throw new NotSupportedException("The stand-in has no clipboard.");
        }

        private int Clamp(int position)
        {
            return Math.Max(0, Math.Min(position, document.Text.Length));
        }
    }
}
