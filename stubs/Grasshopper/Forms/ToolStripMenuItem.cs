// Stand-in for the Windows Forms menu item, which .NET 8 has only on Windows.
namespace System.Windows.Forms
{
    public sealed class ToolStripMenuItem : ToolStripItem
    {
        public bool Enabled { get; set; } = true;
        public bool Checked { get; set; }
        public string ToolTipText { get; set; }

        public event EventHandler Click;

        /// <summary>Clicks the item, as a user would; a disabled item does nothing.</summary>
        public void PerformClick()
        {
            if (Enabled) Click?.Invoke(this, EventArgs.Empty);
        }
    }
}
