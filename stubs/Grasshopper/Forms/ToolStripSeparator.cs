// Stand-in for the Windows Forms menu separator, which .NET 8 has only on Windows.
namespace System.Windows.Forms
{
    public sealed class ToolStripSeparator : ToolStripItem
    {
    }
}
