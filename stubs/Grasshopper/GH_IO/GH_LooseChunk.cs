// Stand-in for a Grasshopper archive chunk: reads back the values written to it.
namespace GH_IO.Serialization
{
    public sealed class GH_LooseChunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> _items = new();

        public GH_LooseChunk(string name) => Name = name;

        public string Name { get; }

        public void SetBoolean(string item_name, bool item_value) => _items[item_name] = item_value;

        public bool ItemExists(string name) => _items.ContainsKey(name);

        public bool GetBoolean(string name) => (bool)_items[name];
    }
}
