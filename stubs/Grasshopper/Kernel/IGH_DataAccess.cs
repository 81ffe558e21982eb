// Stand-in for Grasshopper's data access: how a solution reads its inputs and fills its outputs.
using System.Collections;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        /// <summary>The first item of an input; false, with the value left, where there is none.</summary>
        bool GetData<T>(int index, ref T destination);

        /// <summary>Adds the items of an input to <paramref name="list"/>; false where there are none.</summary>
        bool GetDataList<T>(int index, List<T> list);

        bool SetData(int index, object data);

        bool SetDataList(int index, IEnumerable data);
    }
}
