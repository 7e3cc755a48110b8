// Stand-in for HelixToolkit.Wpf, which is not served here: only the viewport, lights,
// model importer and lines that Display3DModel's window uses, written from its callers.
// The viewport is WPF's own Viewport3D with a fixed camera; ModelImporter reads STL files.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// The viewport: a Viewport3D whose camera looks at the origin, Z up.
    /// </summary>
    public class HelixViewport3D : System.Windows.Controls.Viewport3D
    {
        public bool ShowFieldOfView { get; set; }

        /// <summary>
        /// Never read in this stub, so the mouse does not rotate the camera as the toolkit's
        /// viewport does.
        /// </summary>
        public MouseGesture RotateGesture { get; set; }

        public HelixViewport3D()
        {
            // far enough back to keep a model 40 down Y in view while it turns about the origin
            this.Camera = new PerspectiveCamera(new Point3D(150, -200, 150), new Vector3D(-150, 200, -150), new Vector3D(0, 0, 1), 45);
        }
    }

    /// <summary>
    /// Lights the scene: an ambient and a directional light.
    /// </summary>
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            Model3DGroup lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
            lights.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, 1, -2)));
            this.Content = lights;
        }
    }

    /// <summary>
    /// Lines between points, added to the viewport.
    /// </summary>
    public class LinesVisual3D : ModelVisual3D
    {
        public Color Color { get; set; }

        public double Thickness { get; set; }

        /// <summary>
        /// No line geometry is built from these here, so nothing is drawn, unlike the toolkit.
        /// </summary>
        public Point3DCollection Points { get; set; } = new Point3DCollection();
    }

    /// <summary>
    /// Reads a 3D model file (STL, ASCII or binary) into a Model3DGroup.
    /// </summary>
    public class ModelImporter
    {
        // Return a group whose first child holds the mesh read from the file
        public Model3DGroup Load(string path)
        {
            byte[] data = File.ReadAllBytes(path);

            MeshGeometry3D mesh = new MeshGeometry3D();

            // Binary STL: 80-byte header, a 32-bit triangle count, then 50 bytes a triangle
            if (data.Length >= 84 && data.Length == 84 + 50L * BitConverter.ToUInt32(data, 80))
            {
                for (int t = 84; t < data.Length; t += 50)
                {
                    // skip the normal (12 bytes), read three vertices, skip the 2 attribute bytes
                    for (int v = t + 12; v < t + 48; v += 12)
                        mesh.Positions.Add(new Point3D(BitConverter.ToSingle(data, v), BitConverter.ToSingle(data, v + 4), BitConverter.ToSingle(data, v + 8)));
                }
            }
            else
            {
                // ASCII STL: "vertex x y z", three to a facet
                foreach (string line in Encoding.ASCII.GetString(data).Split('\n'))
                {
                    string[] parts = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length == 4 && parts[0] == "vertex")
                        mesh.Positions.Add(new Point3D(
                            Double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture),
                            Double.Parse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture),
                            Double.Parse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture)));
                }
            }

            // with no TriangleIndices each three positions make a triangle
            Model3DGroup group = new Model3DGroup();
            group.Children.Add(new GeometryModel3D(mesh, null));
            return group;
        }
    }
}
