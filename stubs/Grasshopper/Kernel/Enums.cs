// Stand-in for Grasshopper's kernel enums: the values the legend component uses.
namespace Grasshopper.Kernel
{
    /// <summary>How a parameter hands its data to a solution.</summary>
    public enum GH_ParamAccess
    {
        item,
        list,
    }

    /// <summary>The toolbar row a component is shown in.</summary>
    public enum GH_Exposure
    {
        primary,
        secondary,
        tertiary,
    }

    /// <summary>The level of a message a solution leaves on its component.</summary>
    public enum GH_RuntimeMessageLevel
    {
        Remark,
        Warning,
        Error,
    }
}
