// Stand-in for Grasshopper's input registration: the parameter kinds the legend component adds.
namespace Grasshopper.Kernel
{
    public sealed class GH_InputParamManager
    {
        private readonly List<GH_Param> _params;

        internal GH_InputParamManager(List<GH_Param> inputs) => _params = inputs;

        public GH_Param this[int index] => _params[index];

        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, params double[] defaults)
            => Add(name, nickname, description, access, defaults.Cast<object>().ToArray());

        public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Rhino.Geometry.Plane @default)
            => Add(name, nickname, description, access, @default);

        public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access)
            => Add(name, nickname, description, access);

        public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access)
            => Add(name, nickname, description, access);

        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
            => Add(name, nickname, description, access, @default);

        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
            => Add(name, nickname, description, access);

        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default)
            => Add(name, nickname, description, access, @default);

        private int Add(string name, string nickname, string description, GH_ParamAccess access, params object[] defaults)
        {
            // Every kind of parameter becomes the same untyped GH_Param here, so an item of any
            // type can be set on it, whereas Grasshopper makes a typed parameter for each kind.
            _params.Add(new GH_Param(name, nickname, description, access, defaults));
            return _params.Count - 1;
        }
    }
}
