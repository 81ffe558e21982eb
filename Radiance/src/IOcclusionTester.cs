/*
 * Declares point-to-point and along-ray blocking tests over Vec3 positions.
 */
using MetaFOAM;

namespace Radiance;

public interface IOcclusionTester
{
    bool Occluded(Vec3 from, Vec3 to);
    bool HitsAlongRay(Vec3 origin, Vec3 direction);
}
