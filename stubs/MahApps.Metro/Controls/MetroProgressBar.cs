// Stand-in for the outside library MahApps.Metro: MetroProgressBar (a plain ProgressBar).
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class MetroProgressBar : ProgressBar
    {
    }
}
