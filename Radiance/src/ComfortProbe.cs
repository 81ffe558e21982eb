/*
 * Groups a point with its Mrt, WindSpeed and Utci arrays and ComfortHours.
 */
namespace Radiance;

using MetaFOAM;

public class ComfortProbe
{
    public Vec3 Point { get; set; }
    public float[] Mrt { get; set; }
    public float[] WindSpeed { get; set; }
    public float[] Utci { get; set; }
    
    public int ComfortHours { get; set; }
}
