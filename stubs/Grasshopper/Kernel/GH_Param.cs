// Stand-in for a Grasshopper parameter: one input or output of a component.
namespace Grasshopper.Kernel
{
    public sealed class GH_Param
    {
        internal GH_Param(string name, string nickname, string description, GH_ParamAccess access, params object[] defaults)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Access = access;
            PersistentData.AddRange(defaults);
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public GH_ParamAccess Access { get; set; }
        public bool Optional { get; set; }

        /// <summary>The default registered with the parameter.</summary>
        public List<object> PersistentData { get; } = new();

        /// <summary>An input's data as the host set it, or an output's as the last solution set it.</summary>
        public List<object> VolatileData { get; } = new();

        /// <summary>What a solution reads: the data the host set, else the default.</summary>
        internal List<object> Data => VolatileData.Count > 0 ? VolatileData : PersistentData;
    }
}
