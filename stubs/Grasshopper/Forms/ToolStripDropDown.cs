// Stand-in for the Windows Forms drop-down menu, which .NET 8 has only on Windows.
namespace System.Windows.Forms
{
    public class ToolStripDropDown
    {
        public List<ToolStripItem> Items { get; } = new();
    }
}
