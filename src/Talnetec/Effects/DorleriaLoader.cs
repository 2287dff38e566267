/*
 * Reads a binary scene file into a new Scene3d in a fixed order: header, materials, a recursive
 * tree of geometry objects, camera targets and cameras, then lights, after which display lists are
 * compiled. Small helpers parse every record from one BinaryReader, so the read order in each
 * method is the file format, and changing it shifts every later field. Later sections find earlier
 * ones by name through the scene root, so materials are read before geometry and targets before
 * cameras. A stream that ends early yields null instead of a scene.
 */
using System;
using System.Collections.Generic;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Log;
using System.IO;
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects
{
    public class DorleriaLoader
    {
        const int gOBJECT3D = ((int) '3' << 24) + ((int) 'J' << 16) + ((int) 'B' << 8) + ((int) 'O');
        const int gMATERIAL = ((int) 'E' << 24) + ((int) 'T' << 16) + ((int) 'A' << 8) + ((int) 'M');
        const int gLIGHT = ((int) 'T' << 24) + ((int) 'G' << 16) + ((int) 'I' << 8) + ((int) 'L');
        const int gCAMERA = ((int) 'E' << 24) + ((int) 'M' << 16) + ((int) 'A' << 8) + ((int) 'C');
        const int gTARGET = ((int) 'G' << 24) + ((int) 'R' << 16) + ((int) 'A' << 8) + ((int) 'T');
        
        private Logger console = Logger.GetLogger("ütd");
        /// <summary>
        /// Shared by every load helper; Load sets it and closes it before returning.
        /// </summary>
        private BinaryReader binReader;
        private string filename;
      
        private int version;
        /// <summary>
        /// The scene under construction; all name lookups and Owner links go through it.
        /// </summary>
        private Scene3d scene;
        /// <summary>
        /// Prefixed to texture file names for Blend, Cell, Lightmap and Standard materials, but not
        /// for TexName.
        /// </summary>
        public string DataDir = "";

        private int loadInt32()
        {
            return binReader.ReadInt32();
        }

        /// <summary>
        /// Any nonzero value reads as true.
        /// </summary>
        private bool loadInt32AsBool()
        {
            int i = binReader.ReadInt32();
            bool bol = true;
            if (i == 0)
            {
                bol = false;
            }
            return bol;
        }

        private UInt32 loadUInt32()
        {
            return binReader.ReadUInt32();
        }

        private float loadFloat()
        {
            return binReader.ReadSingle();
        }

        private Vec3 loadVec3()
        {
            Vec3 vec = new Vec3();
            vec.X = loadFloat();
            vec.Y = loadFloat();
            vec.Z = loadFloat();
            return vec;
        }

        /// <summary>
        /// C# evaluates arguments left to right, so each vector takes X, Y and Z in file order.
        /// </summary>
        private Vec3[] loadVec3(int count)
        {
            Vec3[] ar = new Vec3[count];
            for (int i = 0; i < count; ++i)
            {
                ar[i] = new Vec3(loadFloat(), loadFloat(), loadFloat());
            }
            return ar;
        }

        private Vec4 loadVec4()
        {
            Vec4 vec = new Vec4();
            vec.X = loadFloat();
            vec.Y = loadFloat();
            vec.Z = loadFloat();
            vec.W = loadFloat();
            return vec;
        }

        private int[] loadIntArray3()
        {
            int[] ar = new int[3];
            ar[0] = loadInt32();
            ar[1] = loadInt32();
            ar[2] = loadInt32();
            return ar;
        }

        private Int3 loadInt3()
        {
            Int3 ar = new Int3();
            ar.X = loadInt32();
            ar.Y = loadInt32();
            ar.Z = loadInt32();
            return ar;
        }

        /// <summary>
        /// Strings are zero-terminated. ReadChar decodes with the reader's default UTF-8 encoding,
        /// so one character may span several bytes. A leading zero gives an empty string, and a
        /// missing terminator ends in EndOfStreamException.
        /// </summary>
        private string loadString()
        {
            string str = "";
            char c = binReader.ReadChar();
            while (c != 0)
            {
                str += c;
                c = binReader.ReadChar();
            }
            return str;
        }

        private FloatAnimation loadFloatAnimation()
        {
            return loadFloatAnimation(0);
        }
        /// <summary>
        /// A track is a key count followed by time/value float pairs, and offset is added to the
        /// values only. A count of zero or below yields null and reads nothing more, so callers
        /// treat null as no track.
        /// </summary>
        private FloatAnimation loadFloatAnimation(float offset)
        {
            int keyframes = loadInt32();
            if (keyframes > 0)
            {
                FloatAnimation anim = new FloatAnimation();
                for (int i = 0; i < keyframes; ++i)
                {
                    Keyframe frame = new Keyframe(loadFloat(), loadFloat() + offset);
                    anim.Keys.Add(frame);
                }
                return anim;
            }
            else
            {
                return null;
            }
        }
        
        private Float3Animation loadFloat3Animation()
        {
            return loadFloat3Animation(new Vec3(0,0,0));
        }
        /// <summary>
        /// Reads the X, Y and Z tracks in that order. When all three are absent the whole result is
        /// null, which callers test before attaching a node.
        /// </summary>
        private Float3Animation loadFloat3Animation(Vec3 offset)
        {
            Float3Animation f = new Float3Animation();
            f.X = loadFloatAnimation(offset.X);
            f.Y = loadFloatAnimation(offset.Y);
            f.Z = loadFloatAnimation(offset.Z);
            if (f.X == null &&  f.Y == null && f.Z == null)
            {
                f = null;
            }
            return f;
        }
        
        /// <summary>
        /// The file must open with the integer 1337, or loading stops with an Error. A
        /// zero-terminated version string and a version number follow.
        /// </summary>
        private void loadHeader()
        {
            int iden = binReader.ReadInt32();
            if (iden != 1337)
            {
                throw new Error(filename + " is Not a valid dorleria file");
            }
            console.WriteLine("Succesfully opened {0}", filename);
            string versionString = loadString();
            version = loadInt32();
            console.WriteLine("Version string {0}, number {1}", versionString, version);
        }

        /// <summary>
        /// Reads a count of objects, and each object is followed by its own nested count of
        /// children. The geometry section is therefore a depth-first tree, and a zero count ends a
        /// branch.
        /// </summary>
        private void loadGeometry(SceneNode node)
        {
            int teller = loadInt32();
            for (int i = 0; i < teller; ++i)
            {
                // Each record in every section starts with an integer that is read and discarded
                // to keep the stream aligned.
                loadInt32();
                Object3d o3d = new Object3d();
                o3d.Name = loadString();
                string parent = loadString();

                // The parent is resolved by name among the nodes loaded so far; o3d itself is
                // placed under node whatever this finds.
                o3d.Parent = scene.Root.findNodeByName(parent);
                o3d.Owner = scene;

                string matname = loadString();
                // Materials were loaded first, so the name resolves to one of them. A node of
                // another type makes the cast throw, and a null result falls back to the default
                // material that the Scene3d constructor adds.
                o3d.Material = (MaterialBase)scene.Root.findNodeByName(matname);
                if (o3d.Material == null)
                {
                    o3d.Material = (MaterialBase)scene.Root.findNodeByName("Builtin_DefaultMaterial");
                }
                o3d.Position = loadVec3();
                o3d.Rotation = loadVec4();
                o3d.Scale = loadVec3();

                int numVerts = loadInt32();
                o3d.Vertices = new Vec3[numVerts];
                for (int v = 0; v < numVerts; ++v)
                {
                    o3d.Vertices[v] = loadVec3();
                }
                
                int numNormals = loadInt32();
                //integrity test
                if (numNormals == 0)
                {
                    // A lone (0, 0, 1) normal lets face normal indices of 0 still find an entry.
                    o3d.Normals = new Vec3[1];
                    o3d.Normals[0] = new Vec3(0, 0, 1);
                }
                else
                {
                    o3d.Normals = loadVec3(numNormals);
                }

                // Each texture channel is its own count followed by vectors. The Y of every
                // coordinate is negated as it is read, flipping the map vertically.
                int numTexChannels = loadInt32();
                o3d.TexChannels = new List<Vec3>[numTexChannels];
                for (int tcs = 0; tcs < numTexChannels; ++tcs)
                {
                    int amount = loadInt32();
                    List<Vec3> verts = new List<Vec3>();
                    for (int v = 0; v < amount; ++v)
                    {
                        Vec3 texVec = loadVec3();
                        texVec.Y = -texVec.Y;
                        verts.Add(texVec);
                    }
                    o3d.TexChannels[tcs] = verts;
                }

                int numTriFaces = loadInt32();
                o3d.Faces = new TriFace[numTriFaces];
                // The number of texture coordinate sets is read once, between the face count and
                // the faces, and fixes the size of each face's TexCoord table. Each face holds
                // three vertex indices, three normal indices, a material id, then three indices
                // per set.
                int numTexCoordSets = loadInt32();
                for (int t = 0; t < numTriFaces; ++t)
                {
                    TriFace tri = new TriFace();
                    tri.TexCoord = new int[numTexCoordSets, 3];
                    tri.Vertex = loadIntArray3();
                    tri.Normal = loadIntArray3();
                    tri.MatID = loadInt32();
                    for (int ts = 0; ts < numTexCoordSets; ++ts)
                    {
                        tri.TexCoord[ts, 0] = loadInt32();
                        tri.TexCoord[ts, 1] = loadInt32();
                        tri.TexCoord[ts, 2] = loadInt32();
                    }
                    o3d.Faces[t] = tri;
                }

                // The PRS node is named and logged either way, but it is attached only when at
                // least one track exists.
                PRSAnimation anim = new PRSAnimation();
                anim.Position = loadFloat3Animation();
                anim.Rotation = loadFloat3Animation();
                anim.Scale = loadFloat3Animation();
                anim.Name = o3d.Name + "_PRSAnim";
                console.WriteLine("prs: " + anim);
                if (anim.Position != null || anim.Rotation != null || anim.Scale != null)
                {
                    o3d.Children.Add(anim);
                }
                node.Children.Add(o3d);
                // This object's child objects follow directly after its animation data.
                loadGeometry(o3d);
            }
        }
        /// <summary>
        /// Camera targets come first so that each camera's target name, read later, resolves to a
        /// CamTarget already in the tree. A found node of any other type makes that cast throw.
        /// </summary>
        private void loadCameras(SceneNode node)
        {
            int camTarg = loadInt32();
            for (int i = 0; i < camTarg; ++i)
            {
                loadInt32();
                CamTarget trg = new CamTarget();
                trg.Name = loadString();
                trg.Parent = scene.Root.findNodeByName(loadString());
                trg.Owner = scene;
                trg.Position = loadVec3();

                PRSAnimation anim = new PRSAnimation();
                anim.Position = loadFloat3Animation();
                anim.Rotation = loadFloat3Animation();
                anim.Scale = loadFloat3Animation();
                anim.Name = trg.Name + "_PRSAnim";
                console.WriteLine("t prs: " + anim);
                if (anim.Position != null || anim.Rotation != null || anim.Scale != null)
                {
                    trg.Children.Add(anim);
                }
                node.Children.Add(trg);
                
                console.WriteLine("Target {0}", trg);
            }

            int camCount = loadInt32();
            for (int i = 0; i < camCount; ++i)
            {
                loadInt32();
                Camera cam = new Camera();
                cam.Name = loadString();
                cam.Parent = scene.Root.findNodeByName(loadString());
                cam.Owner = scene;
                cam.Position = loadVec3();
                cam.Target = (CamTarget)scene.Root.findNodeByName(loadString());

                // A camera carries one roll track between its position and scale tracks, in place
                // of a rotation track.
                LooakatCameraAnimation anim = new LooakatCameraAnimation();
                anim.Position = loadFloat3Animation();
                anim.Roll = loadFloatAnimation();
                anim.Scale = loadFloat3Animation();
                anim.Name = cam.Name + "_LookatCamAnim";
                console.WriteLine("t lookat: " + anim);
                if (anim.Position != null || anim.Roll != null || anim.Scale != null)
                {
                    cam.Children.Add(anim);
                }
                node.Children.Add(cam);
                console.WriteLine("Cam {0}", cam);
            }
        }
        
        private void loadLights(SceneNode node)
        {
            int lightCount = loadInt32();
            for (int i = 0; i < lightCount; ++i)
            {
                loadInt32();
                Light light = new Light();
                light.Name = loadString();
                light.Parent = scene.Root.findNodeByName(loadString());
                light.Owner = scene;
                light.Position = loadVec3();
                light.Rotation = loadVec4();
                light.LightNr = loadInt32();
                
                // Enum casts accept any integer, so a code with no named member passes through
                // unchecked.
                light.Type = (LightType) loadInt32();
                light.Color = new Vec4(loadVec3(),1);

                light.Multiplier = loadFloat();
                light.NearAttenStart = loadFloat();
                light.NearAttenEnd = loadFloat();
                light.FarAttenStart = loadFloat();
                light.FarAttenEnd = loadFloat();
                light.AttenType = (LightAttenuationType) loadInt32();
                light.AttenRadius = loadFloat();

                PRSAnimation anim = new PRSAnimation();
                anim.Position = loadFloat3Animation();
                anim.Rotation = loadFloat3Animation();
                anim.Scale = loadFloat3Animation();
                anim.Name = light.Name + "_PRSAnim";

                if (anim.Position != null || anim.Rotation != null || anim.Scale != null)
                {
                    light.Children.Add(anim);
                }
                node.Children.Add(light);
                // Set once any light is read; Scene3d.Render sets up lighting only when this is
                // true.
                scene.ContainsLights = true;
            }
        }

        /// <summary>
        /// Each material record is a discarded integer, a MaterialType code and a body specific to
        /// that type. Materials are parented to node so that geometry can find them by name.
        /// </summary>
        private void loadMaterials(SceneNode node)
        {
            int count = loadInt32();
            for (int i = 0; i < count; ++i)
            {
                loadInt32();
                MaterialType matType = (MaterialType) loadInt32();
                MaterialBase mat = null;

                switch (matType)
                {
                    case MaterialType.TexName:
                        {
                            TexNameMaterial n = new TexNameMaterial();
                            n.Owner = scene;
                            n.Parent = node;
                            n.Name = loadString();
                            // TexName is the only type whose texture name is passed without
                            // DataDir, with a fixed second argument instead of a copy of the path.
                            n.Map1 = TextureManager.LoadTexture(loadString(), "Je.hebt.een.verkeerde.texture.opgegeven.in.max.bij.texturename.fx.shader.com.org.pif");
                            mat = n;
                            break;
                        }
                    case MaterialType.Blend:
                        {
                            BlendMaterial mlm = new BlendMaterial();
                            mlm.Owner = scene;
                            mlm.Parent = node;
                            mlm.Name = loadString();
                            string name = loadString();
                            // The literal name None marks an absent map and leaves it null. The
                            // same rule holds for Map2, Mask and the standard diffuse map, but
                            // Cell and Lightmap textures are always loaded.
                            if (name == "None")
                            {
                                mlm.Map1 = null;
                            }
                            else
                            {
                                mlm.Map1 = TextureManager.LoadTexture(DataDir + name, DataDir + name);
                            }
                            string map2 = loadString();
                            if (map2 == "None")
                            {
                                mlm.Map2 = null;
                            }
                            else
                            {
                                mlm.Map2 = TextureManager.LoadTexture(DataDir + map2, DataDir + map2);
                            }
                            string mask = loadString();
                            if (mask == "None")
                            {
                                mlm.Mask = null;
                            }
                            else
                            {
                                mlm.Mask = TextureManager.LoadTexture(DataDir + mask, DataDir + mask);
                            }

                            mat = mlm;
                            break;
                        }
                    case MaterialType.Cell:
                        {
                            CellShadedMaterial fsm = new CellShadedMaterial();
                            fsm.Owner = scene;
                            fsm.Parent = node;
                            fsm.Name = loadString();
                            fsm.CellColor = loadVec4();
                            fsm.OutlineColor = loadVec4();
                            fsm.lineWidth = loadFloat();
                            string gradName = loadString();
                            fsm.CellGradient = TextureManager.LoadTexture(DataDir + gradName, DataDir + gradName);
                            // Edge clamping keeps lookups near 0 and 1 from wrapping to the
                            // opposite end of the gradient.
                            fsm.CellGradient.ClampS = Texture.Clamp.Edge;
                            fsm.CellGradient.ClampT = Texture.Clamp.Edge;
                            mat = fsm;
                            break;
                        }
                    case MaterialType.Lightmap:
                        {
                            LightmapMaterial lmm = new LightmapMaterial();
                            lmm.Owner = scene;
                            lmm.Parent = node;
                            lmm.Name = loadString();
                            lmm.EffectFilename = loadString();
                            lmm.Technique = loadInt32();
                            lmm.FallbackMaterial = loadString();
                            string diffuse = loadString();
                            string light = loadString();
                            // Both texture names are read before the two channel numbers, and the
                            // textures are loaded only after all fields are in.
                            lmm.DiffuseChannel = loadInt32();
                            lmm.LightChannel = loadInt32();
                            lmm.DiffuseMap = TextureManager.LoadTexture(DataDir + diffuse, DataDir + diffuse);
                            lmm.LightMap = TextureManager.LoadTexture(DataDir + light, DataDir + light);
                            mat = lmm;
                            break;
                        }
                   case MaterialType.Standard:
                        {
                           StandardMaterial st = new StandardMaterial();
                           st.Owner = scene;
                           st.Parent = node;
                           st.Name = loadString();
                           st.Wireframe = loadInt32AsBool();
                           st.WireSize = loadInt32();
                           st.TwoSided = loadInt32AsBool();
                           st.Faceted = loadInt32AsBool();
                           // One alpha is read first and shared by the ambient, diffuse and
                           // specular colours.
                           float alpha = loadFloat();
                           st.AmbientColor = new Vec4(loadVec3(), alpha);
                           st.DiffuseColor = new Vec4(loadVec3(), alpha);
                           st.SpecularColor = new Vec4(loadVec3(), alpha);
                           st.SpecularLevel = loadInt32();
                           st.Glossiness = loadInt32();

                           // Self-illumination is stored in the file as an integer and converted
                           // to float.
                           st.SelfIllumination = new Vec4((float)loadInt32());

                           String diffuseMap = loadString();
                           if (diffuseMap == "None")
                           {
                                st.DiffuseMap = null;
                           }
                           else
                           {
                                st.DiffuseMap = TextureManager.LoadTexture(DataDir + diffuseMap, DataDir + diffuseMap);
                           }
                           

                           mat = st;
                           break;

                        }
                }
                // An unlisted type code leaves mat null. Its body cannot be parsed, so loading
                // stops with an Error naming the code.
                if (mat == null)
                {
                    throw new Error("Material load error, Unknown type: " + matType);
                }
                node.Children.Add(mat);
            }
        }
        
        /// <summary>
        /// Each call builds a fresh Scene3d and overwrites the reader, file name and scene fields,
        /// so one loader can serve several loads in turn but not at the same time.
        /// </summary>
        public Scene3d Load(string filename)
        {
            scene = new Scene3d();
            this.filename = filename;
            scene.Name = filename;
            
            console.WriteLine("Loading "+filename);
            // The file is opened before the try, so a missing file throws to the caller instead of
            // returning null.
            binReader = new BinaryReader(new BufferedStream(File.Open(filename, FileMode.Open)));
            try
            {
                console.WriteLine("Found " + filename);
                loadHeader();

                loadMaterials(scene.Root);

                loadGeometry(scene.Root);

                loadCameras(scene.Root);

                loadLights(scene.Root);

                // Display lists are compiled only after every section is in place.
                scene.CompileAllDisplayLists();

            }
            catch (EndOfStreamException e)
            {
                // A truncated file ends here with null. Any other exception propagates, and the
                // finally block closes the reader in every case.
                console.WriteLine("{0} Caught! aborting.", e.GetType().Name);
                return null;
            }
            finally
            {
                console.WriteLine("Closing " + filename);
                binReader.Close();
            }
            return scene;
        }
    }
}
