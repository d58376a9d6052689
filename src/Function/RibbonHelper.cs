/*
 * Names the add-in's ribbon features, whose names also build registry paths and text lookups, and
 * wraps ribbon refreshes and DPI scaling for ribbon images.
 */
using System;
using Microsoft.Office.Core;

namespace ZenveRo.Function
{
    /// <summary>
    /// The add-in's ribbon: its features and the refresh of their controls.
    /// </summary>
    internal class RibbonHelper
    {
        public enum RibbonFeature
        {
            tbtnAIMailAction,
            BtnKnowledge,
            BtnKnowledgeUpload,
            BtnAIConfiguration
        }

        public IRibbonUI Ribbon;

        public void UpdateRibbonUI(string aControlID = "")
        {
            try
            {
                // An empty ID refreshes every control, any other ID only that control; nothing
                // happens before Ribbon is set.
                if (string.IsNullOrEmpty(aControlID))
                {
                    Ribbon?.Invalidate();
                }
                else
                {
                    Ribbon?.InvalidateControl(aControlID);
                }
            }
            catch
            {
            }
        }

        public int GetDpiFromWindow(IntPtr aHwnd)
        {
            try
            {
                int dpi = WinAPI.GetDpiForWindow(aHwnd);
                if (dpi > 0)
                {
                    return dpi;
                }
            }
            catch
            {
            }
            // 96 is the Windows baseline DPI, used when the call fails or reports 0.
            return 96;
        }

        public int GetViewImageSizeByDpi(int aSize, int aDpi)
        {
            // Integer math with the multiplication first: 16 at 144 DPI gives 16*144/96 = 24, and
            // 16 at 120 gives 20.
            return aSize * aDpi / 96;
        }
    }
}
