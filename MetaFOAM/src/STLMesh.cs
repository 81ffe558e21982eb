namespace MetaFOAM;

/// <summary>An indexed triangle mesh as read from an STL surface.</summary>
public sealed class STLMesh
{
    /// <summary>Vertex coordinates, each x, y, z.</summary>
    public List<double[]> Vertices { get; init; } = new();

    /// <summary>Vertex indices of each face.</summary>
    public List<int[]> Faces { get; init; } = new();
}
