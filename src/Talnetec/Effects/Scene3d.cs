/*
 * Holds a loaded scene tree under one root node, with playback and debug settings, and renders it
 * for a normalized time. Render turns the time into a frame number, looks through the selected
 * camera, sets up lights when the scene has any, sorts and draws the tree, and can overlay a grid
 * and axes. SelectCamera must succeed before Render, which uses SelectedCamera directly.
 */
using System;
using System.Collections.Generic;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Effects
{
    public class Scene3d
    {
        public String Name;
        public SceneNode Root;
        public float StartFrame;
        public bool ContainsLights;
        public bool ShowAxis;
        public bool ShowNormals;
        public bool ShowLights;
        public bool ShowGrid;
        public float FrameCount = 100;
        public float CurrentFrame;
        public Camera SelectedCamera;
        
        /// <summary>
        /// Every scene starts with a default material named Builtin_DefaultMaterial, which the
        /// loader uses for objects whose material name is not found.
        /// </summary>
        public Scene3d()
        {
            Root = new SceneNode();
            Root.Name = "SceneRoot";
            
            DefaultMaterial defaultMaterial = new DefaultMaterial();
            defaultMaterial.Parent = Root;
            defaultMaterial.Name = "Builtin_DefaultMaterial";
            Root.Children.Add(defaultMaterial);
        }

        public void SelectCamera(String str)
        {
            // A node of another type with this name makes the cast throw, and no match raises an
            // Error.
            SelectedCamera = (Camera)Root.findNodeByName(str);
            if (SelectedCamera == null)
            {
                throw new Error("Select an existing Camera in scene " + Name);
            }
        }

        /// <summary>
        /// Runs on each direct child of the root; FreeGL walks the same set.
        /// </summary>
        public void CompileAllDisplayLists()
        {
            foreach (SceneNode node in Root.Children)
            {
                node.CompileDisplayList();
            }
        }

        public void FreeGL()
        {
            foreach (SceneNode n in Root.Children)
            {
                n.FreeGL();
            }
        }

        /// <summary>
        /// Draws 15 lines each way, from -70 to 70 in steps of 10, in the z = 0 plane, with the
        /// centre lines brighter. The shader program is unbound so the fixed colours show, and the
        /// colour is reset to white afterwards.
        /// </summary>
        private void renderGrid()
        {
            int X = 70;
            int Z = 70;
            Gl.glUseProgramObjectARB(0);
            Gl.glBegin(Gl.GL_LINES);
            for (int x = -X; x <= X; x += 10)
            {
                if (x == 0)
                {
                    Gl.glColor4f(1f, 1f, 0.0f, 1.0f);
                }
                else
                {
                    Gl.glColor4f(0.5f, 0.5f, 0.0f, 1.0f);
                }
                Gl.glVertex3f(x, -Z, 0);
                Gl.glVertex3f(x, Z, 0);
            }
            for (int z = -Z; z <= Z; z += 10)
            {
                if (z == 0.0f)
                {
                    Gl.glColor4f(1f, 1f, 0.0f, 1.0f);
                }
                else
                {
                    Gl.glColor4f(0.5f, 0.5f, 0.0f, 1.0f);
                }
                Gl.glVertex3f(X, z, 0);
                Gl.glVertex3f(-X, z, 0);
            }
            Gl.glEnd();
            Gl.glColor4f(1f, 1f, 1f, 1f);
        }

        private void setupLighting(float time)
        {
            List<Light> lights = Root.GetAllLights();
            foreach (Light light in lights)
            {
                light.doGL(time);      
            }
        }
       
        public void Render(float time)
        {
            Render(time, true);
        }
        
        public void Render(float time, bool reset)
        {
            // With reset, the caller's projection matrix is saved here and restored at the end, so
            // projection changes made while drawing do not reach the caller.
            if (reset)
            {
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPushMatrix();
                Gl.glLoadIdentity();
            }
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            // Time 0.25 with StartFrame 10 and FrameCount 100 gives frame 35; lights get the same
            // frame number.
            CurrentFrame = StartFrame + (time * FrameCount);
            SelectedCamera.gluLookAt();
            // Back-face culling stays enabled after the call.
            Gl.glEnable(Gl.GL_CULL_FACE);
            if (ShowGrid)
            {
                renderGrid();   
            }
            
            // The loader sets ContainsLights when at least one light was read.
            if (ContainsLights)
            {
                setupLighting(StartFrame + (time * FrameCount));    
            }
            
            Root.Sort();
            Root.Render();
            
            if (ShowAxis)
            {
                // Depth testing is off while the 15-unit red X, green Y and blue Z axes are drawn,
                // so they show through geometry. Afterwards depth testing is re-enabled, line
                // width returns to 1 and colour to white.
                Gl.glDisable(Gl.GL_DEPTH_TEST);
                Gl.glLineWidth(2);
                Gl.glBegin(Gl.GL_LINES);

                Gl.glColor3f(1,0,0);
                Gl.glVertex3f(0,0,0);
                Gl.glVertex3f(15,0,0);

                Gl.glColor3f(0,1,0);
                Gl.glVertex3f(0,0,0);
                Gl.glVertex3f(0,15,0);

                Gl.glColor3f(0,0,1);
                Gl.glVertex3f(0,0,0);
                Gl.glVertex3f(0,0,15);
                
                Gl.glEnd();
                Gl.glColor3f(1,1,1);
                Gl.glEnable(Gl.GL_DEPTH_TEST);
                Gl.glLineWidth(1);
            }
            
            if (reset)
            {
                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
            }
            // The call always leaves the modelview matrix current.
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
        }
    }
}
