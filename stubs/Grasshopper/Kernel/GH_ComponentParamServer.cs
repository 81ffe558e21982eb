// Stand-in for Grasshopper's parameter server: a component's inputs and outputs.
namespace Grasshopper.Kernel
{
    public sealed class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new();
        public List<GH_Param> Output { get; } = new();

        /// <summary>Tells the host that parameters changed; with no canvas here there is nothing to lay out again.</summary>
        public void OnParametersChanged()
        {
        }
    }
}
