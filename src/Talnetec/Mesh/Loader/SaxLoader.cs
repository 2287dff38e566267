/*
 * Builds a Glue.Mesh.Scene from an XML scene file, decompressing it first when the name ends in
 * ".gz". Parsing is a streaming descent: each section method gets a ReadSubtree reader, steps into
 * its children and stops at its own end tag, and the caller then Skips to the next sibling; nodes
 * it does not handle are logged to the console and passed over. Matrices, positions and look
 * points go through AxisConvertMatrix, and key times are divided by fps. Sections share state
 * through scene and cameraTargetsLook, so Materials must come before Geometry and Cameras before
 * Targets.
 */
namespace Talnetec.Mesh.Loader
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Xml;
    using System.IO.Compression;  // gzip decompress for .gz

    using Glue;
    using Glue.Mesh;
    using Glue.Math3d;
    using T = Glue.Math3d.Keyframer.ChannelType;

    /// <summary>
    /// Per-load state lives in scene and AxisConvertMatrix, and Load resets both. cameraTargetsLook
    /// is filled by loadCameras and is not cleared by Load, so a loader used twice keeps the camera
    /// entries from its earlier loads.
    /// </summary>
    public class SaxLoader
    {
        /// <summary>
        /// Maps cameras to the name of their look-at target.
        /// </summary>
        /// <remarks>
        /// I don't know what method the sax2 format uses for referencing
        /// the camera's target look point.  String identifier is a good guess.
        /// </remarks>
        private Dictionary<Camera, string> cameraTargetsLook = new Dictionary<Camera, string>();

        /// <summary>
        /// Every key time is divided by this. A key at time "50f" lands at 50 / 25 = 2.0.
        /// </summary>
        private const float fps = 25.0f;                     /// animation frame rate.
        /// <summary>
        /// Rebuilt by each Load. It is multiplied into loaded matrices, camera positions and
        /// look-at points, but not into scale or rotation keys.
        /// </summary>
        private Matrix AxisConvertMatrix = null;
        /// <summary>
        /// Set from the Scene element's version attribute. A value other than 12 only prints a
        /// warning, and loading goes on.
        /// </summary>
        private int version = 0;

        /// <summary>
        /// Joined to file and texture names by plain string concatenation, so it must end with a
        /// path separator, as the default "./" does.
        /// </summary>
        public string DataDir = "./";
        /// <summary>
        /// Replaced by each Load. Every section loader adds into this instance, and Load returns
        /// it.
        /// </summary>
        public Scene scene = null;

        /// <summary>
        /// Load an XML scene of version 12
        /// </summary>
        public Scene Load(string fileName)
        {
            // Set up before parsing starts, since the section loaders multiply matrices and
            // positions by it as they read them.
            AxisConvertMatrix = new Matrix();
            AxisConvertMatrix.Load3dsToOpenGL();

            scene = new Scene();

            // Arrange the XML reader with special object settings
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            // fileName is taken relative to DataDir. FileMode.Open throws if the joined path does
            // not name an existing file.
            Stream infile = new System.IO.FileStream(DataDir + fileName, FileMode.Open);

            String extension = Path.GetExtension(fileName);
            XmlReader reader;
            // Only the extension picks the reader. ".gz" wraps the file in a GZipStream, and any
            // other extension, or none, is parsed as plain XML.
            switch (extension)
            {
                case ".gz":
                    GZipStream gzipsax = new GZipStream(infile, CompressionMode.Decompress, false);
                    reader = XmlReader.Create(gzipsax, settings);
                    loadXmlScene(reader);
                    break;
                default:
                    reader = XmlReader.Create(infile, settings);
                    loadXmlScene(reader);
                    break;
            }
            // XmlReaderSettings leaves CloseInput false by default, so the file stream has to be
            // closed on its own after the reader.
            reader.Close();
            infile.Close();

            return scene;
        }

        /// <summary>
        /// Create a verbose categorized output
        /// </summary>
        void info(XmlReader r)
        {
            // Prints the node the way infop does and then ends the line. Loaders call it after a
            // "Skippin ..." label for nodes they pass over.
            infop(r);
            Console.WriteLine();
        }

        /// <summary>
        /// Indents one space per depth level, so the log shows nesting. Node type and name follow
        /// with no line break, so a caller can finish the line.
        /// </summary>
        void infop(XmlReader r)
        {
            for (int i = 0; i < r.Depth; ++i)
                Console.Write(" ");
            Console.Write(r.NodeType + " : " + r.Name);
        }

        /// <summary>
        /// The exit test of every section loop. It is true only on the closing tag of that name,
        /// never on an opening tag with the same name.
        /// </summary>
        bool endTag(XmlReader r, string name)
        {
            return r.Name == name && r.NodeType == XmlNodeType.EndElement;
        }

        /// <summary>
        /// Reads the XML tag sequence
        /// </summary>
        void loadXmlScene(XmlReader r)
        {
            // The outer reader visits every root-level node. Each Scene element is parsed through
            // its own subtree reader, and Skip then steps past the end tag the outer reader is
            // left on. Other nodes, such as an XML declaration, are only logged.
            while (r.Read())
            {
                if (r.Name == "Scene" && r.NodeType == XmlNodeType.Element)
                {
                    loadScene(r.ReadSubtree());
                    r.Skip();     // move past Scene.
                }
                else
                {
                    Console.Write("Not Handling Root Node: ");
                    info(r);
                }
            }
        }

        #region Scene Loading
        void loadScene(XmlReader r)
        {
            r.MoveToContent();              // advance past opening Scene elem.
            // If the attribute is missing, MoveToAttribute leaves the reader on the element. The
            // element's Value is then empty and int.Parse throws, so a Scene without a version
            // attribute fails to load.
            r.MoveToAttribute("version");   // test version should be 12.
            version = int.Parse(r.Value);
            int expectedVersion = 12;
            if (version != expectedVersion)
                Console.WriteLine("WARNING: version({0}) different than expected({1}). Loading may fail!", version, expectedVersion);

            // Reading from the attribute node moves the reader to the first child of Scene, where
            // the dispatch loop starts.
            r.Read();

            while (!endTag(r, "Scene"))
            {
                // Each child is either parsed through a subtree reader or only logged. The Skip
                // after the switch then moves to the next sibling in both cases. Section order in
                // the file matters: materials before geometry, cameras before targets.
                switch (r.Name)
                {
                    case "Geometry":
                        loadGeometry(r.ReadSubtree());
                        break;
                    case "Materials":
                        loadMaterials(r.ReadSubtree());
                        break;
                    case "Targets":
                        loadTargets(r.ReadSubtree());
                        break;
                    case "Cameras":
                        loadCameras(r.ReadSubtree());
                        break;
                    default:
                        Console.Write("Skippin scene node: ");
                        info(r);
                        break;
                }
                r.Skip();
            }
            r.Close();
        }
        
        /// <summary>
        /// Only Object3d children become meshes. Each one adds a single Mesh to scene.Meshes, in
        /// document order.
        /// </summary>
        void loadGeometry(XmlReader r)
        {
            r.MoveToContent();
            r.Read();
            while (!endTag(r, "Geometry"))
            {
                switch (r.Name)
                {
                    case "Object3d":
                        loadObject3d(r.ReadSubtree());
                        break;
                    default:
                        Console.Write("Skippin Geometry node: ");
                        info(r);
                        break;
                }
                r.Skip();
            }
            r.Close();
        }

        void loadObject3d(XmlReader r)
        {
            // The mesh is given scene.Materials as it stands when this Object3d is reached.
            Glue.Mesh.Mesh mesh = new Glue.Mesh.Mesh(scene.Materials);

            r.MoveToContent();
            r.Read();
            while (!endTag(r, "Object3d"))
            {
                // Every case Skips its child itself, so no Skip follows the switch, and each child
                // is consumed exactly once.
                switch (r.Name)
                {
                    case "Matrix":
                        // The file matrix is multiplied by the axis conversion before it becomes
                        // the mesh's local axis.
                        Matrix matrix = loadMatrix(r.ReadSubtree()) * AxisConvertMatrix;
                        mesh.LocalAxis = matrix;
                        r.Skip();
                        break;
                    case "Position":
                        loadPosition(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "Scale":
                        loadScale(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "Rotation":
                        loadRotation(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "Vertices":
                        loadVertices(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "TexVertices":
                        loadTexVertices(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    case "Faces":
                        loadFaces(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin object3d node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();

            // The display list is built only after all children have been read, so it covers the
            // vertices, texture coordinates and faces gathered above.
            mesh.MakeDisplayList();
            scene.Meshes.Add(mesh);
        }

        /// <summary>
        /// Each Row element fills the first three columns of one row from its x, y and z
        /// attributes. The matrix is transposed before it is returned, so a row in the file ends up
        /// as a column.
        /// </summary>
        Matrix loadMatrix(XmlReader r)
        {
            Matrix matrix = new Matrix();

            r.MoveToContent();
            r.Read();
            // Attributes are read in document order, so row has to come before x, y and z on each
            // Row; until then the index stays at -1. Rows are numbered from 1 in the file, so
            // row="2" writes index 1.
            int row = -1;
            while (!endTag(r, "Matrix"))
            {
                switch (r.Name)
                {
                    case "Row":
                        while (r.MoveToNextAttribute())
                        {
                            if (r.Name == "row")
                            {
                                row = int.Parse(r.Value) - 1;   // minus 1 for array index
                            }
                            else if (r.Name == "x")
                            {
                                matrix[row, 0] = float.Parse(r.Value);
                            }
                            else if (r.Name == "y")
                            {
                                matrix[row, 1] = float.Parse(r.Value);
                            }
                            else if (r.Name == "z")
                            {
                                matrix[row, 2] = float.Parse(r.Value);
                            }
                            else
                            {
                                Console.Write("Ignoring Matrix Junk: ");
                                info(r);
                            }
                        }
                        break;
                    default:
                        Console.Write("Skippin matrix node: ");
                        info(r);
                        break;
                }
                r.Skip();
            }
            r.Close();

            matrix.Transpose();              // C++ has this backwards

            return matrix;
        }

        /// <summary>
        /// Reads x, y and z from the attributes of the element under the reader, leaving the reader
        /// on its last attribute. Missing components keep their Vec3 defaults, and nx, ny, nz, id
        /// and anim are passed over without a log line.
        /// </summary>
        public Vec3 LoadVec3(XmlReader r)
        {
            Vec3 vec = new Vec3();
            while (r.MoveToNextAttribute())
            {
                switch (r.Name)
                {
                    case "x":
                        vec.X = float.Parse(r.Value);
                        break;
                    case "y":
                        vec.Y = float.Parse(r.Value);
                        break;
                    case "z":
                        vec.Z = float.Parse(r.Value);
                        break;
                    case "nx":
                        break;
                    case "ny":
                        break;
                    case "nz":
                        break;
                    case "id":   // referenced by key to identify matching pos.
                        break;
                    case "anim":
                        break;
                    default:
                        Console.Write("Skippin Vec3 Attribute: ");
                        info(r);
                        break;
                }
            }
            return vec;
        }

        /// <summary>
        /// Reads w, x, y and z from the current element's attributes. W is stored negated, so
        /// w="0.5" gives W = -0.5, the same as the animated keys in loadRotationAnim.
        /// </summary>
        public Quaternion LoadQuaternion(XmlReader r)
        {
            Quaternion quat = new Quaternion();
            while (r.MoveToNextAttribute())
            {
                switch (r.Name)
                {
                    case "anim":
                        break;
                    case "w":
                        quat.W = -float.Parse(r.Value);
                        break;
                    case "x":
                        quat.X = float.Parse(r.Value);
                        break;
                    case "y":
                        quat.Y = float.Parse(r.Value);
                        break;
                    case "z":
                        quat.Z = float.Parse(r.Value);
                        break;
                    default:
                        Console.Write("Skippin Quat Attribute: ");
                        info(r);
                        break;
                }
            }
            return quat;
        }

        /// <summary>
        /// The anim attribute alone decides the path. With it, the Anim children add position keys.
        /// Without it, one position key at time 0 is added, so a static mesh still has an entry in
        /// that channel.
        /// </summary>
        void loadPosition(XmlReader r, Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Vec3 loc = LoadVec3(r);

            bool isanim = false;
            // MoveToAttribute searches all attributes of the element, so it works even though
            // LoadVec3 left the reader on an attribute.
            if (r.MoveToAttribute("anim"))
            {
                isanim = true;
            }

            if (isanim)
            {
                // From an attribute node, Read moves to the first child of Position.
                r.Read();
                while (!endTag(r, "Position"))
                {
                    switch (r.Name)
                    {
                        case "Anim":
                            // The three-argument overload multiplies each key by a newly
                            // constructed Matrix rather than by AxisConvertMatrix.
                            loadPositionAnim(r.ReadSubtree(), mesh.Animation, Keyframer.ChannelType.POSITION);
                            isanim = true;
                            break;
                        default:
                            Console.Write("Skippin Position node: ");
                            info(r);
                            break;
                    }
                    r.Skip();
                }
            }
            else if (!isanim)
            {
                mesh.Animation.AddPosition(0, new Vec3());
            }
            r.Close();
        }

        /// <summary>
        /// For each Target, its position, or its Anim keys, become look-at keys on every camera
        /// whose recorded target name equals the Target's name. This relies on loadCameras having
        /// filled cameraTargetsLook first, so a Targets section that comes before Cameras gives no
        /// camera any look keys.
        /// </summary>
        Dictionary<string, List<Vec3>> loadTargets(XmlReader r)
        {
            Dictionary<string, List<Vec3>> targets = new Dictionary<string, List<Vec3>>();

            r.MoveToContent();
            r.Read();
            while (!endTag(r, "Targets"))
            {
                switch (r.Name)
                {
                    case "Target":
                        string name = "";
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "name":
                                    name = r.Value;
                                    break;
                                default:
                                    Console.Write("Skippin Target attribute: ");
                                    info(r);
                                    break;
                            }
                        }

                        // Read from the last attribute moves to the first child of Target.
                        r.Read();
                        while (!endTag(r, "Target"))
                        {
                            switch (r.Name)
                            {
                                case "Matrix":
                                    Matrix matrix = loadMatrix(r.ReadSubtree()) * AxisConvertMatrix;
                                    r.Skip();
                                    break;
                                case "Position":
                                    // The focal point comes from the Position element's own x, y
                                    // and z. Read then steps to its first child, and that child
                                    // decides between keyed and static look-at.
                                    Vec3 focalpoint = LoadVec3(r);

                                    bool isanim = false;
                                    r.Read();
                                    // input: look from this point to target
                                    foreach (Camera cam in cameraTargetsLook.Keys)
                                    {
                                        // Only cameras whose Target child named this target get
                                        // keys. A Target that no camera names is read and dropped.
                                        if (cameraTargetsLook[cam] == name)
                                        {
                                            switch (r.Name)
                                            {
                                                case "Anim":
                                                    // Look keys go through AxisConvertMatrix, the same
                                                    // conversion as a static focal point.
                                                    loadPositionAnim(r.ReadSubtree(), cam.Path, Keyframer.ChannelType.LOOK, AxisConvertMatrix);
                                                    isanim = true;
                                                    break;
                                                default:
                                                    Console.Write("Skippin target position node: ");
                                                    info(r);
                                                    break;
                                            }
                                            r.Skip();
                                            if (!isanim)
                                            {
                                                // Adds a single look key at time 0 holding the
                                                // point in OpenGL axes, as the camera position.
                                                cam.Path.AddLookat(0, AxisConvertMatrix * focalpoint);
                                            }
                                        }
                                    }
                                    r.Skip();
                                    break;
                                case "Rotation":
                                    r.Skip();
                                    break;
                                case "Scale":
                                    r.Skip();
                                    break;
                                default:
                                    Console.Write("Skippin Target node: ");
                                    info(r);
                                    r.Skip();
                                    break;
                            }
                        }
                        break;
                    default:
                        // Skip already moves to the next sibling.
                        Console.Write("Skippin Targets node: ");
                        info(r);
                        r.Skip();
                        continue;
                }
                // After the inner loop the reader sits on the Target end tag, and this Skip moves
                // on to the next Target.
                r.Skip();
            }
            return targets;
        }

        /// <summary>
        /// Mesh position keys come through here, transformed by a freshly constructed Matrix
        /// instead of the axis conversion.
        /// </summary>
        void loadPositionAnim(XmlReader r, Keyframer k, T target)
        {
            Matrix matrix = new Matrix();
            loadPositionAnim(r, k, target, matrix);
        }

        /// <summary>
        /// Expects the layout Anim, then Position_XYZ, then Key elements. The two Reads step from
        /// Anim to Position_XYZ and on to its first Key, and the loop ends at the Position_XYZ end
        /// tag. Each key's time is divided by fps and its point multiplied by matrix before it goes
        /// to the channel chosen by target.
        /// </summary>
        void loadPositionAnim(XmlReader r, Keyframer k, T target, Matrix matrix)
        {
            r.MoveToContent();                    //  move to <Anim>
            r.Read();                             //  Move to <Position_XYZ>
            r.Read();                             //  Move to <Key>(s)
            while (!endTag(r, "Position_XYZ"))
            {
                switch (r.Name)
                {
                    case "Key":
                        float timestamp = 0f;
                        Vec3 v = new Vec3();
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "time":
                                    // The time value carries a one-character suffix, as in "50f",
                                    // and the last character is dropped before parsing. An empty
                                    // value makes Substring throw.
                                    string ts = r.Value;
                                    // trim off the 'f'
                                    timestamp = float.Parse(ts.Substring(0, ts.Length - 1));
                                    break;
                                case "x":
                                    v.X = float.Parse(r.Value);
                                    break;
                                case "y":
                                    v.Y = float.Parse(r.Value);
                                    break;
                                case "z":
                                    v.Z = float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin pos key Attribute: ");
                                    info(r);
                                    break;
                            }
                        }
                        // Only POSITION and LOOK are handled here, and any other channel type
                        // throws. Scale and rotation keys have their own readers.
                        switch (target)
                        {
                            case Keyframer.ChannelType.POSITION:
                                // For example, time="50f" with x="1" becomes a key at 2.0 holding
                                // matrix * (1, y, z).
                                k.AddPosition(timestamp / fps, matrix * v);
                                break;
                            case Keyframer.ChannelType.LOOK:
                                k.AddLookat(timestamp / fps, matrix * v);
                                break;
                            default:
                                throw new Error("invalid target: " + target);
                        }
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin Positionxyz node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Unlike loadPosition, this steps into the first child before branching. Without an anim
        /// attribute, a unit scale key (1, 1, 1) is set at time 0.
        /// </summary>
        void loadScale(XmlReader r, Glue.Mesh.Mesh m)
        {
            r.MoveToContent();
            Vec3 loc = LoadVec3(r);

            bool isanim = false;
            if (r.MoveToAttribute("anim"))
            {
                isanim = true;
            }
            r.Read();

            if (!isanim)
            {
                m.Animation.AddScale(0, new Vec3(1, 1, 1));
            }
            else
            {
                while (!endTag(r, "Scale"))
                {
                    switch (r.Name)
                    {
                        case "Anim":
                            // Each Anim child's keys go to the mesh's scale channel with no axis
                            // conversion.
                            loadScaleAnim(r.ReadSubtree(), m.Animation);
                            isanim = true;
                            r.Skip();
                            break;
                        default:
                            Console.Write("Skippin scale node: ");
                            info(r);
                            r.Skip();
                            break;
                    }
                }
            }
            r.Close();
        }

        /// <summary>
        /// Steps from Anim into its controller and then to the first key, the same two Reads as the
        /// position reader. Key times are divided by fps, and the values are stored as read.
        /// </summary>
        void loadScaleAnim(XmlReader r, Keyframer k)
        {
            r.MoveToContent();
            r.Read();
            r.Read();
            // Keys are read inside Bezier_Scale; other scale controllers end with the subtree.
            while (!r.EOF && !endTag(r, "Bezier_Scale"))
            {
                switch (r.Name)
                {
                    case "Key":
                        Vec3 v = new Vec3();
                        float timestamp = 0f;
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "time":
                                    string ts = r.Value;
                                    // trim off the 'f'
                                    timestamp = float.Parse(ts.Substring(0, ts.Length - 1));
                                    break;
                                case "x":
                                    v.X = float.Parse(r.Value);
                                    break;
                                case "y":
                                    v.Y = float.Parse(r.Value);
                                    break;
                                case "z":
                                    v.Z = float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin scale key Attribute: ");
                                    info(r);
                                    break;
                            }
                        }
                        // For example, time="25f" with x, y and z all "2" stores scale (2, 2, 2)
                        // at 1.0.
                        k.AddScale(timestamp / fps, v);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin bezierscale node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Same layout as loadScale. A static rotation adds a default-constructed Quaternion at
        /// time 0, and an animated one takes its keys from each Anim child.
        /// </summary>
        void loadRotation(XmlReader r, Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Quaternion quat = LoadQuaternion(r);

            bool isanim = false;
            if (r.MoveToAttribute("anim"))
            {
                isanim = true;
            }
            r.Read();

            if (!isanim)
            {
                mesh.Animation.AddRotation(0f, new Quaternion());
            }
            else
            {
                while (!endTag(r, "Rotation"))
                {
                    switch (r.Name)
                    {
                        case "Anim":
                            loadRotationAnim(r.ReadSubtree(), mesh.Animation);
                            isanim = true;
                            r.Skip();
                            break;
                        default:
                            Console.Write("Skippin rotation node: ");
                            info(r);
                            r.Skip();
                            break;
                    }
                }
            }
            r.Close();
        }

        /// <summary>
        /// Keys live under Anim, then Quats. Each key gives a rotation at time / fps with W
        /// negated, as in LoadQuaternion, and no axis conversion is applied.
        /// </summary>
        void loadRotationAnim(XmlReader r, Keyframer k)
        {
            r.MoveToContent();
            r.Read();
            r.Read();
            while (!endTag(r, "Quats"))
            {
                switch (r.Name)
                {
                    case "Key":
                        float timestamp = 0f;
                        Quaternion q = new Quaternion();
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "time":
                                    string ts = r.Value;
                                    // trim off the 'f'
                                    timestamp = float.Parse(ts.Substring(0, ts.Length - 1));
                                    break;
                                case "w":
                                    q.W = -float.Parse(r.Value);
                                    break;
                                case "x":
                                    q.X = float.Parse(r.Value);
                                    break;
                                case "y":
                                    q.Y = float.Parse(r.Value);
                                    break;
                                case "z":
                                    q.Z = float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin rot key Attribute: ");
                                    info(r);
                                    break;
                            }
                        }
                        k.AddRotation(timestamp / fps, q);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin quat node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Each Vec3 child is appended in document order, and its id attribute is not read, so its
        /// position in the list is the vertex's identity. loadFace stores each face vertex id minus
        /// 1 as the index for that corner.
        /// </summary>
        void loadVertices(XmlReader r, Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            r.Read();
            while (!endTag(r, "Vertices"))
            {
                switch (r.Name)
                {
                    case "Vec3":
                        Vec3 v = LoadVec3(r);
                        mesh.Vertices.Add(v);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin vertices node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }
        
        /// <summary>
        /// Fills one texture-coordinate list per TexVertices element, in the slot given by its
        /// channel attribute. A missing channel attribute throws.
        /// </summary>
        void loadTexVertices(XmlReader r, Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            int channel;
            if (r.MoveToAttribute("channel"))
            {
                channel = int.Parse(r.Value);
            }
            else
            {
                throw new Error("Error in Sax loader: TexVertices tag missing a channel attrib.");
            }
            // Insert uses channel as the position in mesh.Textures, so channels are expected in
            // rising order from 0.
            mesh.Textures.Insert(channel, new List<TextureCoordinate>());
            r.Read();
            while (!endTag(r, "TexVertices"))
            {
                switch (r.Name)
                {
                    case "TexVec3":
                        TextureCoordinate texv = new TextureCoordinate();

                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "id":
                                    // Here continue just moves on to the next attribute, the same
                                    // as break would.
                                    continue;
                                case "w":
                                    continue;
                                case "u":
                                    texv.U = float.Parse(r.Value);
                                    break;
                                // For example, v="0.25" is stored as V = 0.75.
                                case "v":
                                    // note the v flip!
                                    texv.V = 1.0f - float.Parse(r.Value);
                                    break;
                                default:
                                    Console.Write("Skippin texvertex Attribute: ");
                                    info(r);
                                    break;
                            }
                        }

                        // Coordinates are appended in document order, so their positions line up
                        // with the 0-based ids that loadFace stores per corner.
                        mesh.Textures[channel].Add(texv);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin texvertex node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }
        
        /// <summary>
        /// Each Face child becomes one Face appended to mesh.Faces, in document order.
        /// </summary>
        void loadFaces(XmlReader r, Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            r.Read();
            while (!endTag(r, "Faces"))
            {
                switch (r.Name)
                {
                    case "Face":
                        loadFace(r.ReadSubtree(), mesh);
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin faces node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();
        }

        /// <summary>
        /// Reads a face's material and its per-corner vertex and texture indices. VertIndices must
        /// come before TexVertIndices, because texture indices are added to the corners that
        /// VertIndices filled.
        /// </summary>
        void loadFace(XmlReader r, Glue.Mesh.Mesh mesh)
        {
            r.MoveToContent();
            Face face = new Face();
            while (r.MoveToNextAttribute())
            {
                switch (r.Name)
                {
                    case "SmoothGroup":
                        continue;
                    case "material":
                        // The material is looked up by name in scene.Materials, so its Shader must
                        // have been loaded earlier in the file.
                        face.Material = scene.Materials[r.Value];
                        break;
                    default:
                        Console.Write("Skippin face attribute: ");
                        info(r);
                        break;
                }
            }
            r.Read();
            while (!endTag(r, "Face"))
            {
                switch (r.Name)
                {
                    case "VertIndices":
                        int n = 0;  /// index of vertex element in face
                        // Starts on the VertIndices start tag and reads one node per pass. A v
                        // child stores its id minus 1 at corner n; for example, the third <v
                        // id="7"/> sets face[2] to vertex 6.
                        while (!endTag(r, "VertIndices"))
                        {
                            r.Read();
                            if (r.Name == "v")
                            {
                                while (r.MoveToNextAttribute())
                                {
                                    if (r.Name == "id")
                                    {
                                        Vec3Index vi = new Vec3Index();
                                        vi.Vec3 = int.Parse(r.Value) - 1;
                                        face[n] = vi;
                                    }
                                }
                                n++;
                            }
                        }
                        // The reader is on the VertIndices end tag here, and Skip steps to the
                        // next sibling.
                        r.Skip();
                        break;
                    case "TexVertIndices":
                        int channel = -1;
                        // Any attribute other than channel throws, and so does a TexVertIndices
                        // with no attributes at all.
                        while (r.MoveToNextAttribute())
                        {
                            if (r.Name == "channel")
                            {
                                channel = int.Parse(r.Value);
                            }
                            else
                            {
                                throw new Error("Error loading texcoord channel");
                            }
                        }
                        if (channel == -1)
                        {
                            throw new Error("Error loading texcoord channel.");
                        }
                        // Corner numbering restarts, so the n-th texture index joins the n-th
                        // vertex index.
                        n = 0;
                        while (!endTag(r, "TexVertIndices"))
                        {
                            r.Read();
                            if (r.Name == "v")
                            {
                                while (r.MoveToNextAttribute())
                                {
                                    if (r.Name == "id")
                                    {
                                        // UV.Insert uses channel as the position, so a corner's
                                        // texture channels are expected in rising order from 0.
                                        face[n].UV.Insert(channel, int.Parse(r.Value) - 1);
                                    }
                                }
                                n++;
                            }
                        }
                        r.Skip();
                        break;
                    // Normal elements in the file are skipped without being read.
                    case "Normal":
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin face node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
            r.Close();

            mesh.Faces.Add(face);
        }
        
        /// <summary>
        /// Builds one Camera per TargetCamera and stores it in scene.Cameras by name. It also
        /// records the name of the camera's look-at target for loadTargets. Position keys go on
        /// cam.Path here; look-at keys are added later, from the Targets section.
        /// </summary>
        void loadCameras(XmlReader r)
        {
            r.MoveToContent();        // Move back to start tag.
            r.Read();
            while (!endTag(r, "Cameras"))
            {
                switch (r.Name)
                {
                    case "TargetCamera":
                        Camera cam = new Camera();
                        // Each case continues to the next attribute, and unknown attributes are
                        // logged.
                        while (r.MoveToNextAttribute())
                        {
                            switch (r.Name)
                            {
                                case "name":
                                    cam.Name = r.Value;
                                    continue;
                                case "nearClip":
                                    cam.ClipNear = float.Parse(r.Value);
                                    continue;
                                case "farClip":
                                    cam.ClipFar = float.Parse(r.Value);
                                    continue;
                                case "fov":
                                    cam.Fov = float.Parse(r.Value);
                                    continue;
                                default:
                                    Console.Write("Skippin camera attribute: ");
                                    info(r);
                                    continue;
                            }
                        }

                        // The axis conversion alone unless a Matrix element comes before Position.
                        Matrix matrix = AxisConvertMatrix;
                        r.Read();
                        while (!endTag(r, "TargetCamera"))
                        {
                            switch (r.Name)
                            {
                                case "Matrix":
                                    // A Matrix that comes before Position replaces the default.
                                    // The file matrix times the axis conversion then transforms
                                    // the position keys.
                                    matrix = loadMatrix(r.ReadSubtree()) * AxisConvertMatrix;
                                    r.Skip();
                                    break;
                                case "Position":
                                    Vec3 Position = LoadVec3(r);
                                    // The static position uses only the axis conversion, not the
                                    // file matrix.
                                    cam.Position = AxisConvertMatrix * Position;
                                    // Expects Position to hold one Anim. Read enters it and
                                    // loadPositionAnim consumes it. The first Skip then leaves the
                                    // Anim end tag, and the second moves past the Position end
                                    // tag.
                                    r.Read();
                                    loadPositionAnim(r.ReadSubtree(), cam.Path, Keyframer.ChannelType.POSITION, matrix);
                                    r.Skip();
                                    r.Skip();
                                    break;
                                case "Roll":
                                    // Any Roll element adds a roll of 0 at time 0, and its
                                    // contents are not read.
                                    cam.Path.AddRoll(0f, 0);
                                    r.Skip();
                                    break;
                                case "Scale":
                                    r.Skip();
                                    break;
                                case "Target":
                                    while (r.MoveToNextAttribute())
                                    {
                                        switch (r.Name)
                                        {
                                            case "name":
                                                // Only the target's name is kept. loadTargets
                                                // matches it against Target names when it adds
                                                // look-at keys.
                                                cameraTargetsLook[cam] = r.Value;
                                                break;
                                            default:
                                                Console.Write("Skippin taget attribute: ");
                                                info(r);
                                                break;
                                        }
                                    }
                                    r.Skip();
                                    break;
                                default:
                                    Console.Write("Skippin target camera node: ");
                                    info(r);
                                    r.Skip();
                                    break;
                            }
                        }
                        r.Skip();
                        
                        // Stored under the camera's name, which is what SceneEffect uses to select
                        // a camera.
                        scene.Cameras[cam.Name] = cam;
                        
                        break;
                    default:
                        Console.Write("Skippin cameras node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
        }
        #endregion

        #region Materials loading

        /// <summary>
        /// Only Shader children become materials, and each is added to scene.Materials under its
        /// name.
        /// </summary>
        void loadMaterials(XmlReader r)
        {
            r.MoveToContent();
            r.Read();
            while (!endTag(r, "Materials"))
            {
                switch (r.Name)
                {
                    case "Shader":
                        loadShader(r.ReadSubtree());
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin mat node: ");
                        info(r);
                        r.Skip();
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a material's name and its texture maps. Each texturemap's file is loaded relative
        /// to DataDir and placed in the diffuse or lightmap slot.
        /// </summary>
        void loadShader(XmlReader r)
        {
            r.MoveToContent();
            Material s = new Material();
            while (r.MoveToNextAttribute())
            {
                if (r.Name == "name")
                {
                    s.Name = r.Value;
                }
                else if (r.Name == "type")
                {
                    // shader type
                    int.Parse(r.Value);
                }
            }

            r.Read();
            while (!endTag(r, "Shader"))
            {
                switch (r.Name)
                {
                    case "texturemap":
                        string slot = "";
                        string imagepath = "";
                        while (r.MoveToNextAttribute())
                        {
                            if (r.Name == "slot")
                            {
                                slot = r.Value;
                            }
                            else if (r.Name == "file")
                            {
                                imagepath = r.Value;
                            }
                            //else: ignore offset, u and v scale
                        }
                        // The image is loaded before the slot is checked, so an unknown slot still
                        // loads it and then throws. The same DataDir path is passed as both
                        // arguments.
                        Texture image = TextureManager.LoadTexture(DataDir + imagepath, DataDir + imagepath);
                        switch (slot)
                        {
                            case "diffuse":
                                s.Diffuse = image;
                                break;
                            case "lightmap":
                                s.Lightmap = image;
                                break;
                            default:
                                throw new Error("matering suxors : " + slot);
                        }
                        r.Skip();
                        break;
                    default:
                        Console.Write("Skippin Shader node: ");
                        r.Skip();
                        info(r);
                        break;
                }
            }
            // Added only after all texture maps are read. Faces look the material up by this name.
            scene.Materials.Add(s.Name, s);
        }

        #endregion
    }
}
