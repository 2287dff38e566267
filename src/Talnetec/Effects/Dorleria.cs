/*
 * Scene effect that loads a binary scene file once per full path and keeps it in the shared
 * Manager<Scene3d> cache. On each draw it pushes its own parameters into that scene and renders it
 * at a looped time.
 */
using System;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Log;
using Talnetec.Glue;
using Tao.OpenGl;

namespace Talnetec.Effects
{
    public interface IRenderable
    {
        void Render();
        void CompileDisplayList();
        void ExecuteDisplayList();
    }

    public class Dorleria : Effect
    {
        public float timer = 0;
        [Parameter] public string camera = "Camera01";
        [Parameter] public string filename;
        [Parameter] public string rootDirectory;
        [Parameter] public bool ShowLights = true;
        [Parameter] public bool ShowAxis = false;
        [Parameter] public bool ShowNormals = false;
        [Parameter] public bool ShowGrid = false;
        [Parameter] public int FrameCount = 100;
        [Parameter] public int StartFrame;
        [Parameter] public int Repeat = 1; 

        public Scene3d scene3d;
        
        public Dorleria()
        {
        }
        
        public override void Initialize()
        {

            // The path is plain concatenation, so rootDirectory and filename must carry their own
            // separators. The loader's DataDir gets rootDirectory alone, which it prefixes to
            // texture names.
            string path = Configuration.DataDir + rootDirectory + filename;
            Console.Write("dorleria filename " + path);
            DorleriaLoader loader = new DorleriaLoader();
            loader.DataDir = rootDirectory;
            bool cached = Manager<Scene3d>.ContainsKey(path);
            if (cached)
            {
                scene3d = Manager<Scene3d>.Get(path);
                Console.WriteLine(" Cached");
            }
            else
            {
                scene3d = loader.Load(path);
                // A short file gives no scene, and nothing is cached for it.
                if (scene3d == null)
                    throw new Error(path + " holds no complete scene");
                Manager<Scene3d>.Add(path, scene3d);
                Console.WriteLine(" Not Cached");
            }
        }
        
        public override object Draw()
        {
            return Draw(true);
        }

        public object Draw(bool reset)
        {
            // Several effects may share this scene through the cache, so each draw re-applies this
            // effect's settings before use.
            scene3d.FrameCount = FrameCount;
            scene3d.StartFrame = StartFrame;
            scene3d.ShowAxis = ShowAxis;
            scene3d.ShowNormals = ShowNormals;
            scene3d.ShowLights = ShowLights;
            scene3d.ShowGrid = ShowGrid;
            
            if (reset)
            {
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glLoadIdentity();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
                Gl.glLoadIdentity();
            }
            Gl.glEnable(Gl.GL_DEPTH_TEST);
            // Throws when no node of that name is found in the scene.
            scene3d.SelectCamera(camera);

            // Repeat loops the clip within one timer span. Timer 0.7 with Repeat 2 gives 1.4 % 1 =
            // 0.4, which Scene3d.Render maps to frame StartFrame + 0.4 * FrameCount.
            scene3d.Render((timer * Repeat) % 1f, reset);
            return null;
        }

        /// <summary>
        /// Replays the root's display list without the matrix, depth or camera setup that Draw
        /// performs.
        /// </summary>
        public void DrawLists()
        {
            scene3d.Root.ExecuteDisplayList();            
        }
    }
}
