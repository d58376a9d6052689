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
            // Only assemblies already loaded into the AppDomain are searched, whereas Office looks
            // the ProgId up in the COM registry. The title and parent window are ignored.
            var type = FindTypeByProgId(CTPAxID);
            if (type == null)
            {
                throw new ArgumentException("No control is registered with the ProgId " + CTPAxID + ".");
            }
            var pane = new HostTaskPane(this, Activator.CreateInstance(type));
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

        internal HostTaskPane(HostCTPFactory factory, object contentControl)
        {
            this.factory = factory;
            ContentControl = contentControl;
            Width = 300;
        }

        public object ContentControl { get; }
        public int Width { get; set; }
        // the pane stays docked on the right
        public MsoCTPDockPosition DockPosition => MsoCTPDockPosition.msoCTPDockPositionRight;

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

        public event CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange;
        // never raised: the pane does not move
        public event CustomTaskPaneEvents_DockPositionStateChangeEventHandler DockPositionStateChange { add { } remove { } }

        /// <summary>
        /// Only removes the pane from the factory's list; Visible and the content control are left
        /// unchanged and the object stays usable, whereas Office makes a deleted pane unusable.
        /// </summary>
        public void Delete()
        {
            factory.TaskPanes.Remove(this);
        }
    }
}
