/*
 * Keeps named OpenGL textures in the manager's shared data dictionary and wraps each GL texture
 * name in a Texture. A texture is filled from an image file through System.Drawing, created as
 * empty storage, or set up as a render target with its own framebuffer and depth renderbuffer.
 * TextureManager also cycles a selection through the entries by their 1-based position in
 * enumeration order. GL objects are made and freed through Tao's Gl calls, so a GL context must be
 * current when any of them run.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Tao.OpenGl;
using System.Drawing;
using System.Drawing.Imaging;
using Talnetec.Glue.Log;

namespace Talnetec.Glue {
    public class TextureManager : Manager<Texture> {

        /// <summary>
        /// Appended to each untitled key and incremented afterwards, so every NewUntitled texture
        /// gets a distinct key.
        /// </summary>
        static int untitledCounter = 0;

        /// <summary>
        /// Prepended by plain concatenation, so "data/" plus "a.png" gives "data/a.png"; any
        /// separator must be part of the prefix.
        /// </summary>
        public static string DirectoryPrefix;
        /// <summary>
        /// An existing name returns the cached texture even if filename differs. A failed load
        /// throws before Set, so nothing is registered.
        /// </summary>
        public static Texture LoadTexture(string name, string filename) {
            if (data.ContainsKey(name)) {
                return Get(name);
            }
            Texture tex = new Texture(DirectoryPrefix + filename);
            tex.Name = name;
            Set(name, tex);
            return tex;
        }


        /// <summary>
        /// With renderTarget, InitAsTarget throws on a zero width or height before anything is
        /// registered; InitEmpty has no such check.
        /// </summary>
        public static Texture NewUntitled(int width, int height, bool renderTarget) {
            Texture tex = new Texture(width,height);
            if(renderTarget) {
                tex.InitAsTarget();
            } else {
                tex.InitEmpty();
            }
            Set("Untitled_DO_NOT_USE_THIS_AS_KEY_" + untitledCounter,tex);
            untitledCounter++;
            return tex;
        }
        
        /// <summary>
        /// If any Destroy throws, the loop stops and the dictionary is left uncleared.
        /// </summary>
        public static void DestroyAllTextures() {
            foreach(KeyValuePair<string,Texture> k in data) {
                k.Value.Destroy();
            }
            data.Clear();
        }

        /// <summary>
        /// 1-based position of the selected entry; 0 means nothing has been selected yet.
        /// </summary>
        static int selectedIndex=0;
        public static Texture SelectedTexture;
        /// <summary>
        /// Counts by enumerating the dictionary through its non-generic IDictionary view.
        /// </summary>
        static int Count() {
            int i=0;
            foreach(DictionaryEntry k in (IDictionary)data) {
                i++;
            }
            return i;
        }
        public static void SelectNext() {
            // The index runs from 1 to Count(), as Select numbers the entries, and wraps back to
            // the first.
            if(selectedIndex+1 > Count()) {
                // With 3 entries, index 3 wraps to 1; with no entries, index becomes 1 and Select
                // finds nothing.
                selectedIndex=1;
            } else {
                selectedIndex++;
            }
            Select(selectedIndex);
        }
        public static void SelectPrev() {  
            // Wraps the other way: with 3 entries, index 1 (or the initial 0) becomes 3; with no
            // entries it becomes 0.
            if(selectedIndex-1 < 1) {
                selectedIndex=Count();
            } else {
                selectedIndex--;
            }
            Select(selectedIndex);
        }
        /// <summary>
        /// Numbers entries from 1 and takes the j-th; for an out-of-range j, SelectedTexture keeps
        /// its old value and is printed again.
        /// </summary>
        public static void Select(int j) {
            int i=0;
            foreach(DictionaryEntry k in (IDictionary)data) {
                i++;
                if(i==j) {
                    SelectedTexture = (Texture)k.Value;
                }
            }
            
            if(SelectedTexture != null) {
                Console.WriteLine("Selected [{0}]",SelectedTexture);
            }
            return;
        }
    }

    public sealed class Texture : IDisposable {
        static Logger console = Logger.GetLogger("texture");
        /// <summary>
        /// The values are the GL wrap constants themselves, so Bind passes them straight to
        /// glTexParameteri.
        /// </summary>
        public enum Clamp {
            Edge = Gl.GL_CLAMP_TO_EDGE,
            Border = Gl.GL_CLAMP_TO_BORDER,
            Repeat = Gl.GL_REPEAT
        }
        public string Name;
        public string Filename;
        /// <summary>
        /// Counts Bind calls plus one per file load; Destroy reports it when below 50.
        /// </summary>
        private int bindCount = 0;
        /// <summary>
        /// One-element array because glGenTextures and glDeleteTextures take arrays; null until
        /// generateId runs.
        /// </summary>
        private int[] id = null;
        /// <summary>
        /// Without a generated id this logs and returns 0, the name of GL's default texture.
        /// </summary>
        public int Id {
            get { 
                if(id == null) {
                    console.WriteLine("Id == null, unused texture" + Name + "," + Filename);
                    return 0;
                }
                return id[0]; 
            }
        }
        public int Width;
        public int Height;
        /// <summary>
        /// True from generateId until deletion; gates glDeleteTextures in Destroy.
        /// </summary>
        public bool Active = false;
        public Clamp ClampS = Clamp.Repeat;
        public Clamp ClampT = Clamp.Repeat;
        /// <summary>
        /// Set by InitAsTarget; makes Bind mirror the texture matrix and Destroy free the
        /// framebuffer objects.
        /// </summary>
        private bool isTarget = false;
        public Texture() {
            
        }
        public Texture(string filename) : this() { 
            Load(filename);
        }
        public Texture(int width , int height) : this() { 
            Width = width;
            Height = height;
        }
        /// <summary>
        /// Filled only by InitAsTarget; until then fb[0] is 0, so BindFBO binds the default
        /// framebuffer.
        /// </summary>
        private int[] fb = new int[1];
        private int[] depth_rb = new int[1];
        
        /// <summary>
        /// The flags are cleared after freeing, so a second call deletes nothing more. An id that
        /// GL does not report as a texture throws.
        /// </summary>
        public void Destroy() {
            if(Active) {
                if(!Gl.glIsTexture(Id)) {
                    throw new Error("id " + Id + " is not a texture");
                }
                Gl.glDeleteTextures(1,id);
                Active = false;
            }
            // A render target also owns its framebuffer and depth buffer.
            if(isTarget) {
                Gl.glDeleteFramebuffersEXT(1,fb);
                Gl.glDeleteRenderbuffersEXT(1,depth_rb);
                isTarget = false;
            }
            if(bindCount < 50) {
                Console.WriteLine(this + "bound " + bindCount +" times.");
            }
        }
        public void Dispose() {
        
            console.WriteLine("destroying texture! " + Filename);
            Destroy();
        }
        /// <summary>
        /// The GL_TEXTURE matrix is reset on every bind. Render targets get a scale of -1 on t,
        /// mirroring them vertically. Matrix mode is left at MODELVIEW whatever it was before. Wrap
        /// modes are reapplied each time, so changes to ClampS or ClampT take effect on the next
        /// bind.
        /// </summary>
        public void Bind() {
        
            bindCount++;
            if(isTarget) {
                Gl.glMatrixMode(Gl.GL_TEXTURE);
                Gl.glLoadIdentity();
                Gl.glScaled(1.0,-1.0,1.0);
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
            } else {
                Gl.glMatrixMode(Gl.GL_TEXTURE);
                Gl.glLoadIdentity();
                Gl.glMatrixMode(Gl.GL_MODELVIEW);
            }
            Gl.glBindTexture(Gl.GL_TEXTURE_2D,Id);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_WRAP_S,(int)ClampS);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D,Gl.GL_TEXTURE_WRAP_T,(int)ClampT);
        }
        /// <summary>
        /// unit is an offset from GL_TEXTURE0_ARB; that unit stays active after the call.
        /// </summary>
        public void Bind(int unit) {
            Gl.glActiveTextureARB(Gl.GL_TEXTURE0_ARB + unit);
            Bind();
        }
        /// <summary>
        /// Each call replaces id with a freshly generated name.
        /// </summary>
        private void generateId() {
            Active = true;
            id = new int[1];
            Gl.glGenTextures(1,id);
        }
        /// <summary>
        /// Only the id survives; the Texture object is neither kept nor registered with the
        /// manager.
        /// </summary>
        public static int LoadStatic(string filename) {
            return new Texture(filename).Id;
        }
        public void Load(string filename) {
            LoadGdi(filename);
        }

        /// <summary>
        /// Rounds up to a power of two via the log2 ceiling: n=300 gives log2 ≈ 8.23, ceiling 9,
        /// result 512; n=0 gives 2 to the power of negative infinity, which is 0.
        /// </summary>
        public static int MakePow2(int n ) {
            double k = Math.Log(n)/Math.Log(2);
            return (int)Math.Pow(2.0,Math.Ceiling(k));
        }

        /// <summary>
        /// Reading Id here logs when no id has been generated yet.
        /// </summary>
        public override string ToString() {
            return "[Talnetec.Texture name='" + Name + "' id='" + Id + "' width='" + Width + "' height='"+ Height + "']";
        }

        /// <summary>
        /// Redirects rendering into this texture only after InitAsTarget has attached it; UnBindFBO
        /// restores framebuffer 0.
        /// </summary>
        public void BindFBO() {
            Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT,fb[0]);
        }
        public static void UnBindFBO() {
            Gl.glBindFramebufferEXT(Gl.GL_FRAMEBUFFER_EXT,0);
        }
        /// <summary>
        /// Filename is set before loading, so it holds the path even when the load throws.
        /// </summary>
        public void LoadGdi(string fileName) {
            Filename = fileName;
            loadGdi(fileName);
        }

        /// <summary>
        /// The id is generated first. A null or empty fileName leaves an active texture with no
        /// storage and unchanged size. A missing file deletes the id again before throwing.
        /// </summary>
        public void loadGdi(string fileName) {
            bindCount++;
            generateId();
            if(fileName == "" || fileName == null) return;

            Bind();
            if(!System.IO.File.Exists(fileName)) {
                Gl.glDeleteTextures(1,id);
                Active = false;
                throw new Error("File [" + fileName + "] does not exist!");
            }

            // A failing native graphics backend surfaces here as a TypeInitializationException; a
            // hint is printed and the exception rethrown.
            Bitmap bitmap=null;
            try {
                bitmap = new Bitmap(fileName);
            } catch(TypeInitializationException e) {
                Console.WriteLine("If you are using osx : install xfree from either the developer dvd or download it somewhere, blame those mono guy's for not using native routines");
                throw e;
            }
            // Rounds each side up to a power of two the way MakePow2 does: a 300x200 image becomes
            // 512x256, and the bitmap is rescaled (stretched) to it, so Width and Height hold the
            // rounded size.
            Size size = new Size(
                (int)(Math.Pow(2,Math.Ceiling(Math.Log(bitmap.Width,2)))),
                (int)(Math.Pow(2,Math.Ceiling(Math.Log(bitmap.Height,2))))
            );
            if(size != bitmap.Size) {
                Console.WriteLine("*****************************************************************************\nsize error for " +
                        fileName + " is " + bitmap.Width + "x"+ bitmap.Height + " want " + size.Width + "x" +  size.Height + "\n*************************************************************************************");
                Bitmap original = bitmap;
                bitmap = new Bitmap(original,size);
                original.Dispose();
            }
            Width = size.Width;
            Height = size.Height;
            Rectangle rectangle = new Rectangle(0,0,Width,Height);

            
            Console.WriteLine("pixelformat:" + bitmap.PixelFormat);
            // 24-bit images upload as BGR, matching GDI's in-memory byte order. Every other format
            // is locked as 32-bit ARGB, which converts it, and is uploaded as BGRA.
            if(bitmap.PixelFormat == PixelFormat.Format24bppRgb) {
                var bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_COMPRESSED_RGB, Width, Height, 0, Gl.GL_BGR_EXT, Gl.GL_UNSIGNED_BYTE, bitmapData.Scan0);
                bitmap.UnlockBits(bitmapData);
            } else {
                var bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_COMPRESSED_RGBA, Width, Height, 0, Gl.GL_BGRA_EXT, Gl.GL_UNSIGNED_BYTE, bitmapData.Scan0);
                bitmap.UnlockBits(bitmapData);
            }
            bitmap.Dispose();
            // No mipmaps are built, so the min filter must be a non-mipmap mode; GL's default
            // mipmap min filter would leave the texture incomplete.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);

            console.WriteLine("Loaded " + this);
        }

        /// <summary>
        /// Runs only once per texture and needs a non-zero size. The steps are: make the texture,
        /// framebuffer and depth renderbuffer; bind the framebuffer, then the texture; allocate
        /// RGBA storage; attach it as colour 0; attach a 24-bit depth buffer of the same size;
        /// check completeness; unbind. The texture and renderbuffer stay bound afterwards.
        /// </summary>
        public void InitAsTarget() {
            if(!isTarget) {
                if(Height == 0 || Width == 0) {
                    throw new Error("Width en of Height is 0 bij " + Name + " (" + Width + "x" + Height +")");
                }
                isTarget = true;
                generateId();
                Gl.glGenFramebuffersEXT(1,fb);
                Gl.glGenRenderbuffersEXT(1, depth_rb);
                BindFBO();
                Bind();

                Gl.glTexParameterf( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR );
                // IntPtr.Zero allocates Width x Height storage without uploading any pixels.
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Width, Height, 0, Gl.GL_RGBA, Gl.GL_INT, IntPtr.Zero);
                Gl.glFramebufferTexture2DEXT(Gl.GL_FRAMEBUFFER_EXT,Gl.GL_COLOR_ATTACHMENT0_EXT,Gl.GL_TEXTURE_2D,Id,0); 


                Gl.glBindRenderbufferEXT(Gl.GL_RENDERBUFFER_EXT, depth_rb[0]);
                Gl.glRenderbufferStorageEXT(Gl.GL_RENDERBUFFER_EXT, Gl.GL_DEPTH_COMPONENT24, Width, Height);
                Gl.glFramebufferRenderbufferEXT(Gl.GL_FRAMEBUFFER_EXT, Gl.GL_DEPTH_ATTACHMENT_EXT, Gl.GL_RENDERBUFFER_EXT, depth_rb[0]);


                // An incomplete framebuffer is only logged; setup carries on and unbinds normally.
                int status = Gl.glCheckFramebufferStatusEXT(Gl.GL_FRAMEBUFFER_EXT);
                switch(status) {
                    case Gl.GL_FRAMEBUFFER_COMPLETE_EXT:
                        break;
                    case Gl.GL_FRAMEBUFFER_UNSUPPORTED_EXT:
                        console.Error("FBO init: [" + Name + "]: Format not supported.");
                        break;
                    default:
                        console.Error("FBO init: [" + Name + "]: Programming error; will fail on all hardware");
                        break;
                }
                UnBindFBO();
            }
        }
        /// <summary>
        /// Allocates uninitialised RGBA storage with linear minification and nearest magnification.
        /// isTarget is not set, so Bind does not mirror it, and a 0x0 size is not rejected.
        /// </summary>
        public void InitEmpty() {
            generateId();
            Bind();

            Gl.glTexParameterf( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR );
            Gl.glTexParameteri( Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST );
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Width, Height, 0, Gl.GL_RGBA, Gl.GL_INT, IntPtr.Zero);
        }
    }
}
