// Stand-in for Grasshopper's archive writer: the value kinds the legend component writes.
namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        void SetBoolean(string item_name, bool item_value);
    }
}
