// Stand-in for Grasshopper's archive reader: the value kinds the legend component reads.
namespace GH_IO.Serialization
{
    public interface GH_IReader
    {
        bool ItemExists(string name);

        bool GetBoolean(string name);
    }
}
