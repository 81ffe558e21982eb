// Stand-in for the Windows Forms menu item base, which .NET 8 has only on Windows.
namespace System.Windows.Forms
{
    public abstract class ToolStripItem
    {
        public string Text { get; set; }
    }
}
