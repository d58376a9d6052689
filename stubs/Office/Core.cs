// Stand-in for the Office core interop assembly (office.dll, Microsoft.Office.Core): only the
// interfaces, delegates and enums the add-in calls, written from its callers.
namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    /// <summary>
    /// Office also defines Top (1) and Bottom (3), which are absent here, so only these three
    /// positions can be named or compared.
    /// </summary>
    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionFloating = 4
    }

    public delegate void CustomTaskPaneEvents_VisibleStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    public delegate void CustomTaskPaneEvents_DockPositionStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    public interface COMAddIns
    {
        // by ProgId; ArgumentException when there is none
        COMAddIn Item(object Index);
    }

    public interface COMAddIn
    {
        object Object { get; }
    }

    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID Id);
    }

    public interface CustomTaskPane
    {
        object ContentControl { get; }
        bool Visible { get; set; }
        int Width { get; set; }
        MsoCTPDockPosition DockPosition { get; }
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
    }
}
