// Stand-in for the data access Grasshopper hands a solution, over the component's parameters.
using System.Collections;

namespace Grasshopper.Kernel
{
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_ComponentParamServer _params;

        public GH_DataAccess(GH_ComponentParamServer parameters) => _params = parameters;

        public bool GetData<T>(int index, ref T destination)
        {
            var data = _params.Input[index].Data;
            // Only an item that already is a T is returned here; Grasshopper also converts between
            // types, such as a number to an int.
            if (data.Count == 0 || data[0] is not T value) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = _params.Input[index].Data;
            list.AddRange(data.OfType<T>());
            return data.Count > 0;
        }

        public bool SetData(int index, object data)
        {
            // A null result leaves the output empty.
            if (data != null) _params.Output[index].VolatileData.Add(data);
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            _params.Output[index].VolatileData.AddRange(data.Cast<object>());
            return true;
        }
    }
}
