// Stand-in for Grasshopper's output registration: the parameter kinds the legend component adds.
namespace Grasshopper.Kernel
{
    public sealed class GH_OutputParamManager
    {
        private readonly List<GH_Param> _params;

        internal GH_OutputParamManager(List<GH_Param> outputs) => _params = outputs;

        public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
        public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);
        public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access);

        private int Add(string name, string nickname, string description, GH_ParamAccess access)
        {
            // Each output kind becomes the same untyped GH_Param, so a solution can put any type
            // into it, unlike Grasshopper's typed parameters.
            _params.Add(new GH_Param(name, nickname, description, access));
            return _params.Count - 1;
        }
    }
}
