// Stand-in for the Outlook host's custom task panes: the factory creates the pane's content
// by ProgId, as Outlook instantiates the ActiveX control, and the pane raises its events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace OutlookStandIn
{
    public class HostCTPFactory : ICTPFactory
    {
        public List<HostTaskPane> TaskPanes { get; } = new List<HostTaskPane>();

        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow = null)
        {
            var type = FindTypeByProgId(CTPAxID);
            if (type == null)
            {
                throw new ArgumentException("No control is registered with the ProgId " + CTPAxID + ".");
            }
            var pane = new HostTaskPane(this, CTPTitle, Activator.CreateInstance(type), CTPParentWindow);
            TaskPanes.Add(pane);
            return pane;
        }

        private static Type FindTypeByProgId(string progId)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetExportedTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null && t.IsPublic).ToArray();
                }
                catch
                {
                    continue;
                }
                foreach (var type in types)
                {
                    try
                    {
                        var attribute = type.GetCustomAttributes(typeof(ProgIdAttribute), false)
                            .Cast<ProgIdAttribute>().FirstOrDefault();
                        if (attribute != null && attribute.Value == progId)
                        {
                            return type;
                        }
                    }
                    catch
                    {
                        // a type whose attributes cannot load is not the one
                    }
                }
            }
            return null;
        }
    }

    public class HostTaskPane : CustomTaskPane
    {
        private readonly HostCTPFactory factory;
        private bool visible;
        private MsoCTPDockPosition dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;

        internal HostTaskPane(HostCTPFactory factory, string title, object contentControl, object window)
        {
            this.factory = factory;
            Title = title;
            ContentControl = contentControl;
            Window = window;
            Width = 300;
            Height = 300;
        }

        public string Title { get; }
        public object ContentControl { get; }
        public object Window { get; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Deleted { get; private set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    VisibleStateChange?.Invoke(this);
                }
            }
        }

        public MsoCTPDockPosition DockPosition
        {
            get { return dockPosition; }
            set
            {
                if (dockPosition != value)
                {
                    dockPosition = value;
                    DockPositionStateChange?.Invoke(this);
                }
            }
        }

        public event CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange;
        public event CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange;

        public void Delete()
        {
            Deleted = true;
            factory.TaskPanes.Remove(this);
        }
    }
}
