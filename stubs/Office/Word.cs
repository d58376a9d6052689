// Stand-in for the Microsoft.Office.Interop.Word interop assembly: only the interfaces and
// enums the add-in calls, written from its callers.
namespace Microsoft.Office.Interop.Word
{
    public enum WdPasteDataType
    {
        wdPasteHTML = 10
    }

    public interface Document
    {
        Application Application { get; }
        Range Content { get; }
    }

    public interface Application
    {
        Selection Selection { get; }
    }

    public interface Range
    {
        string Text { get; }
    }

    public interface Selection
    {
        string Text { get; }
        int Start { get; }
        void TypeText(string Text);
        void SetRange(int Start, int End);
        void Copy();
        void PasteSpecial(object IconIndex, object Link, object Placement, object DisplayAsIcon,
            object DataType, object IconFileName, object IconLabel);
    }
}
