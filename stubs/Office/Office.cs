// A stand-in for Office's interop assemblies, which are not served here: the types that the
// add-in uses, in Office's namespaces and under the names and shapes that office.dll and
// Microsoft.Office.Interop.Outlook.dll give them, so that src/ builds unchanged against either.
// Only the members that the add-in calls are declared; the Outlook stand-in implements them.
using System.Collections;

namespace Microsoft.Office.Core
{
    /// <summary>Asked by Office for the ribbon XML of each kind of window.</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>Handed Office's task pane factory once Office has one.</summary>
    public interface ICustomTaskPaneConsumer
    {
        void CTPFactoryAvailable(ICTPFactory CTPFactoryInst);
    }

    /// <summary>Makes a task pane from the ProgId of a COM-visible control.</summary>
    public interface ICTPFactory
    {
        CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow);
    }

    public delegate void _CustomTaskPaneEvents_DockPositionStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    /// <summary>A task pane in one window, docked at an edge or floating.</summary>
    public interface CustomTaskPane
    {
        object ContentControl { get; }
        MsoCTPDockPosition DockPosition { get; set; }
        MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        bool Visible { get; set; }
        void Delete();
        event _CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange;
    }

    /// <summary>The loaded ribbon, which redraws the add-in's controls on Invalidate.</summary>
    public interface IRibbonUI
    {
        void Invalidate();
    }

    /// <summary>The ribbon or context-menu control that a callback is for.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
        object Context { get; }
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4,
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0,
        msoCTPDockPositionRestrictNoChange = 1,
        msoCTPDockPositionRestrictNoHorizontal = 2,
        msoCTPDockPositionRestrictNoVertical = 3,
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>Outlook itself, as an add-in is handed it.</summary>
    public interface Application
    {
        Explorers Explorers { get; }
    }

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    /// <summary>The open Outlook windows.</summary>
    public interface Explorers : IEnumerable
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public delegate void ExplorerEvents_10_CloseEventHandler();

    /// <summary>The events of one Outlook window.</summary>
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_CloseEventHandler Close;
    }

    /// <summary>One Outlook window. Office's own has a Close method beside the event, so the
    /// event is reached through ExplorerEvents_10_Event.</summary>
    public interface Explorer : ExplorerEvents_10_Event
    {
    }
}
