// Stand-in for a Grasshopper document: it holds the components added to it.
namespace Grasshopper.Kernel
{
    public sealed class GH_Document
    {
        public List<GH_Component> Objects { get; } = new();

        public bool AddObject(GH_Component obj, bool update)
        {
            Objects.Add(obj);
            obj.AddedToDocument(this);
            return true;
        }
    }
}
