// Stand-in for Grasshopper's component base: the members the legend component calls, and the
// host's part of running a component (registering, solving, messages, menu, icon).
using System.Drawing;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    public abstract class GH_Component
    {
        private readonly Dictionary<GH_RuntimeMessageLevel, List<string>> _messages = new();

        /// <summary>Registers the parameters, as Grasshopper does when a component is made.</summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }

        /// <summary>The text shown under the component.</summary>
        public string Message { get; set; }

        public GH_ComponentParamServer Params { get; } = new();

        public abstract Guid ComponentGuid { get; }

        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        /// <summary>The icon the host draws.</summary>
        public Bitmap Icon_24x24 => Icon;

        protected virtual Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);

        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

        protected abstract void SolveInstance(IGH_DataAccess DA);

        /// <summary>Clears the messages and outputs; with <paramref name="recompute"/>, solves again at once.</summary>
        public void ExpireSolution(bool recompute)
        {
            _messages.Clear();
            foreach (var output in Params.Output) output.VolatileData.Clear();
            if (recompute) SolveInstance(new GH_DataAccess(Params));
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            if (!_messages.TryGetValue(level, out var list)) _messages[level] = list = new List<string>();
            list.Add(text);
        }

        /// <summary>The messages of one level that the last solution left.</summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
            => _messages.TryGetValue(level, out var list) ? list : new List<string>();

        /// <summary>Fills the component's context menu, as the host does on a right click.</summary>
        public bool AppendMenuItems(ToolStripDropDown menu)
        {
            AppendAdditionalComponentMenuItems(menu);
            return true;
        }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
        }

        public static ToolStripSeparator Menu_AppendSeparator(ToolStripDropDown menu)
        {
            var separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            return separator;
        }

        public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem { Text = text, Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu.Items.Add(item);
            return item;
        }

        public virtual bool Write(GH_IWriter writer) => true;

        public virtual bool Read(GH_IReader reader) => true;

        public virtual void AddedToDocument(GH_Document document)
        {
        }
    }
}
