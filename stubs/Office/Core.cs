// Stand-in for the Office core interop assembly (office.dll, Microsoft.Office.Core): only the
// interfaces, delegates and enums the add-in calls, written from its callers.
using System.Collections;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDHelp = 3
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    public delegate void CustomTaskPaneEvents_VisibleStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    public delegate void CustomTaskPaneEvents_DockPositionStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    public interface COMAddIns : IEnumerable
    {
        int Count { get; }
        // by ProgId (or 1-based position); ArgumentException when there is none
        COMAddIn Item(object Index);
    }

    public interface COMAddIn
    {
        string ProgId { get; }
        string Description { get; set; }
        bool Connect { get; set; }
        object Object { get; set; }
    }

    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID Id);
    }

    public interface CustomTaskPane
    {
        string Title { get; }
        object ContentControl { get; }
        bool Visible { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        MsoCTPDockPosition DockPosition { get; set; }
        event CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange;
        event CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange;
        void Delete();
    }

    public interface ICTPFactory
    {
        CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow = null);
    }

    public interface ICustomTaskPaneConsumer
    {
        void CTPFactoryAvailable(ICTPFactory CTPFactoryInst);
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
        string Tag { get; }
    }
}
