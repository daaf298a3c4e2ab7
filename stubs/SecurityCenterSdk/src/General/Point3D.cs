// Stand-in for WPF's System.Windows.Media.Media3D.Point3D (PresentationCore, which Mono does not have):
// a point in 3-D space, as the video part uses it for a PTZ position (pan, tilt, zoom).
namespace System.Windows.Media.Media3D
{
    public struct Point3D
    {
        public Point3D(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
