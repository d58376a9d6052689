// Stand-in for the Outlook host's ribbon: it reads the add-in's customUI XML and calls the
// add-in's callbacks (onLoad, getLabel, getPressed, onAction) by name, as Outlook does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace OutlookStandIn
{
    public class HostRibbon
    {
        private static readonly string[] CustomUINamespaces =
        {
            "http://schemas.microsoft.com/office/2009/07/customui",
            "http://schemas.microsoft.com/office/2006/01/customui"
        };

        private readonly object addIn;
        private readonly Dictionary<string, XElement> controls = new Dictionary<string, XElement>();

        internal HostRibbon(object addIn, string customUI)
        {
            this.addIn = addIn;
            RibbonUI = new HostRibbonUI();
            var root = XDocument.Parse(customUI).Root;
            if (root.Name.LocalName != "customUI" || !CustomUINamespaces.Contains(root.Name.NamespaceName))
            {
                throw new ArgumentException("The ribbon XML is not a customUI document.");
            }
            foreach (var element in root.Descendants())
            {
                var id = (string)element.Attribute("id");
                if (id != null)
                {
                    controls[id] = element;
                }
            }
            var onLoad = (string)root.Attribute("onLoad");
            if (onLoad != null)
            {
                Invoke(onLoad, RibbonUI);
            }
        }

        public HostRibbonUI RibbonUI { get; }

        public string GetLabel(string controlId)
        {
            // A control that has only a static label attribute fails here, because only getLabel
            // is read; Office would show the static label.
            return (string)Invoke((string)Control(controlId).Attribute("getLabel"), new HostRibbonControl(controlId));
        }

        // what a click does: onAction(control, !getPressed(control)) for a toggleButton, onAction(control) otherwise
        public void Click(string controlId)
        {
            var control = Control(controlId);
            var onAction = (string)control.Attribute("onAction");
            var ribbonControl = new HostRibbonControl(controlId);
            if (control.Name.LocalName == "toggleButton")
            {
                Invoke(onAction, ribbonControl, !(bool)Invoke((string)control.Attribute("getPressed"), ribbonControl));
            }
            else
            {
                Invoke(onAction, ribbonControl);
            }
        }

        private XElement Control(string controlId)
        {
            XElement control;
            if (controlId == null || !controls.TryGetValue(controlId, out control))
            {
                throw new ArgumentException("The ribbon has no control " + controlId + ".");
            }
            return control;
        }

        private object Invoke(string callback, params object[] args)
        {
            var method = addIn.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == callback && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                throw new MissingMethodException(addIn.GetType().FullName, callback);
            }
            try
            {
                return method.Invoke(addIn, args);
            }
            catch (TargetInvocationException e)
            {
                // Callback exceptions reach the caller here, whereas Office swallows them unless
                // add-in user interface errors are set to show.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public class HostRibbonUI : IRibbonUI
    {
        public List<string> InvalidatedControls { get; } = new List<string>();

        // labels are read when asked for, so there is nothing to redraw
        public void Invalidate()
        {
        }

        public void InvalidateControl(string ControlID)
        {
            InvalidatedControls.Add(ControlID);
        }
    }

    public class HostRibbonControl : IRibbonControl
    {
        public HostRibbonControl(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
