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

        private readonly OutlookHost host;
        private readonly object addIn;
        private readonly Dictionary<string, XElement> controls = new Dictionary<string, XElement>();
        private readonly Dictionary<string, bool> pressedStates = new Dictionary<string, bool>();

        internal HostRibbon(OutlookHost host, object addIn, string customUI)
        {
            this.host = host;
            this.addIn = addIn;
            CustomUI = customUI;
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

        public string CustomUI { get; }
        public HostRibbonUI RibbonUI { get; }
        public IList<string> ControlIds => controls.Keys.ToList();

        public string GetLabel(string controlId)
        {
            var control = Control(controlId);
            var getLabel = (string)control.Attribute("getLabel");
            if (getLabel != null)
            {
                return (string)Invoke(getLabel, NewRibbonControl(control));
            }
            return (string)control.Attribute("label") ?? string.Empty;
        }

        public bool GetPressed(string controlId)
        {
            var control = Control(controlId);
            var getPressed = (string)control.Attribute("getPressed");
            if (getPressed != null)
            {
                return (bool)Invoke(getPressed, NewRibbonControl(control));
            }
            bool pressed;
            return pressedStates.TryGetValue(controlId, out pressed) && pressed;
        }

        // what a click does: onAction(control, newPressed) for a toggleButton, onAction(control) otherwise
        public void Click(string controlId)
        {
            var control = Control(controlId);
            var onAction = (string)control.Attribute("onAction");
            if (control.Name.LocalName == "toggleButton")
            {
                bool pressed = !GetPressed(controlId);
                pressedStates[controlId] = pressed;
                if (onAction != null)
                {
                    Invoke(onAction, NewRibbonControl(control), pressed);
                }
            }
            else if (onAction != null)
            {
                Invoke(onAction, NewRibbonControl(control));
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

        private HostRibbonControl NewRibbonControl(XElement control)
        {
            return new HostRibbonControl((string)control.Attribute("id"), (string)control.Attribute("tag"), host.ActiveWindow());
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
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public class HostRibbonUI : IRibbonUI
    {
        public int InvalidateCount { get; private set; }
        public List<string> InvalidatedControls { get; } = new List<string>();

        public void Invalidate()
        {
            InvalidateCount++;
        }

        public void InvalidateControl(string ControlID)
        {
            InvalidatedControls.Add(ControlID);
        }
    }

    public class HostRibbonControl : IRibbonControl
    {
        public HostRibbonControl(string id, string tag, object context)
        {
            Id = id;
            Tag = tag;
            Context = context;
        }

        public string Id { get; }
        public string Tag { get; }
        public object Context { get; }
    }
}
