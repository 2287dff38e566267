/*
 * Loads a scene file once and draws it every frame from a named camera at the current timer. The
 * loaded scene is cached in Glue.Manager<Scene> under two keys: the root-joined path and the bare
 * filename. Initialize must run before Draw, because Draw uses the mesh3d that Initialize fills.
 */
namespace Talnetec.Effects
{
    using System;
    using Gl = Tao.OpenGl.Gl;

    public class SceneEffect : Glue.Effect
    {
        private Glue.Mesh.Scene mesh3d = null;
        private DateTime start;
        public float timer;
        /// <summary> target camera to use for viewing </summary>
        public String camera = "Camera01";
        /// <summary> filename to load </summary>
        public string filename;
        public string rootDirectory;

        public Glue.Parser shake = new Glue.Parser("0");

        public override void Initialize()
        {
            // This string is the cache key. The loader joins DataDir and filename on its own, so
            // both refer to this same path.
            string named = rootDirectory + filename;
            Console.WriteLine("xml filename " + named);
            Mesh.Loader.SaxLoader loader = new Mesh.Loader.SaxLoader();
            loader.DataDir = rootDirectory;
            // A cache hit reads back the entry stored under the full-path key.
            bool haskey = Glue.Manager<Glue.Mesh.Scene>.ContainsKey(named);
            if (haskey)
            {
                mesh3d = Glue.Manager<Glue.Mesh.Scene>.Get(named);
            }
            else
            {
                start = DateTime.Now;
                mesh3d = loader.Load(filename);
                Glue.Manager<Glue.Mesh.Scene>.Add(named, mesh3d);
                // This runs after the Add, on the scene that was just registered. Only its display
                // list is kept for Draw.
                mesh3d.DestroyInternalDataKeepDisplayList();
                Glue.Manager<Glue.Mesh.Scene>.Add(filename, mesh3d);
            }
        }

        public override object Draw()
        {
            // Both matrices start from identity each frame, so nothing left by an earlier effect
            // carries into the camera setup and draw.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            shake.SetVar(0, timer);

            mesh3d.SelectCamera(camera);
            mesh3d.Draw(timer);
            // Lighting is left off after the draw for whatever renders next.
            Gl.glDisable(Gl.GL_LIGHTING);
            return null;
        }
    }
}
