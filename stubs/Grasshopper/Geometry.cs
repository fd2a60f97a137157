// Stand-in for RhinoCommon (Rhino.Geometry and RhinoApp), not the real RhinoCommon: written from
// the plug-in's calls. The only Brep this host makes is a box, and its volume is the box's.
namespace Rhino
{
    public static class RhinoApp
    {
        /// <summary>This host has no UI thread of its own, so the method runs at once.</summary>
        public static void InvokeOnUiThread(System.Delegate method, params object[] args) => method.DynamicInvoke(args);
    }
}

namespace Rhino.Geometry
{
    public struct BoundingBox
    {
        internal readonly double X, Y, Z;

        public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
        {
            X = maxX - minX;
            Y = maxY - minY;
            Z = maxZ - minZ;
        }
    }

    public class Brep
    {
        BoundingBox box;

        public static Brep CreateFromBox(BoundingBox box) => new Brep { box = box };
        public bool IsValid => box.X > 0 && box.Y > 0 && box.Z > 0;
        internal double Volume => box.X * box.Y * box.Z;
    }

    public class VolumeMassProperties
    {
        public double Volume { get; private set; }
        public static VolumeMassProperties Compute(Brep brep) => new VolumeMassProperties { Volume = brep.Volume };
    }
}
