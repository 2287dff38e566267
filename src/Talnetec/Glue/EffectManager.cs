/*
 * Finds Effect subclasses in DLLs by reflection and creates them by short class name. Each frame
 * it draws the visible effects in two passes. In the first pass, effects with a render target are
 * grouped per texture and drawn into it, either through an FBO or by copying the framebuffer. In
 * the second pass, the remaining effects are drawn to the window. Before drawing, each effect's
 * "timer" parameter is set from the music position relative to that effect's Start and Stop.
 * Modules must be loaded before CreateEffect can find a type.
 */
using System.Reflection;
using System.Collections.Generic;
using Tao.OpenGl;
using System;
using System.IO;
namespace Talnetec.Glue
{
public sealed class EffectManager
{
	public List<Talnetec.Glue.Effect> Effects;
	private DateTime prevTime = System.DateTime.Now;
	private Dictionary<String, Type> effect_types;
	private Talnetec.Glue.Log.Logger console;
	private long frameCounter = 0;
	private int fps;	
	private bool useFBO = true;
	public EffectManager()
	{
		console = new Talnetec.Glue.Log.Logger("effectmanager");
	 	Effects = new List<Talnetec.Glue.Effect>();
		effect_types = new Dictionary<String, Type>();
	}
	
	private Object Draw(Talnetec.Glue.Effect effect)
	{
		if(effect==null){ return null; }
		// The timer is the elapsed time divided by the effect's duration. For example, Start 10s,
		// Stop 20s and position 15s give 0.5. Positions outside the window give values below 0 or
		// above 1, and equal Start and Stop make the float division yield infinity or NaN rather
		// than throw.
		TimeSpan elapsed = Core.Music.Pos-effect.Start;
		effect.SetParam("timer",(float)elapsed.Ticks/
			(float)((effect.Stop-effect.Start).Ticks));
		return effect.Draw();
	}

	/// <summary>
	/// Copies the framebuffer's lower-left Width×Height region into the target texture, redraws it
	/// as a full-screen quad under an identity matrix, and copies again. It then clears colour and
	/// depth so the screen pass starts from an empty buffer.
	/// </summary>
	public void CopyToTexture(Talnetec.Glue.Texture target)
	{
		target.Bind();
		Gl.glCopyTexImage2D(Gl.GL_TEXTURE_2D, 
		0, //mipmap  level
		Gl.GL_RGBA, //format on the gpu
		0, //origin X
		0, //origin Y
		target.Width, 
		target.Height, // same dimens as FBO
		0); //border
		Gl.glLoadIdentity();				
		Gl.glEnable(Gl.GL_TEXTURE_2D);				
		Gl.glBegin(Gl.GL_QUADS);
		Gl.glTexCoord2d(0.0, 0.0);Gl.glVertex2f(-1.0f,1.0f);
		Gl.glTexCoord2d(1.0, 0.0);Gl.glVertex2f(1.0f,1.0f);
		Gl.glTexCoord2d(1.0, 1.0);Gl.glVertex2f(1.0f,-1.0f);
		Gl.glTexCoord2d(0.0, 1.0);Gl.glVertex2f(-1.0f,-1.0f);
		Gl.glEnd();
		Gl.glFlush();
		Gl.glCopyTexImage2D(Gl.GL_TEXTURE_2D, 
			0, //mipmap  level
			Gl.GL_RGBA, //format on the gpu
			0, //origin X
			0, //origin Y
			target.Width, 
			target.Height, // same dimens as FBO
			0); //border
		Gl.glClear(Gl.GL_COLOR_BUFFER_BIT|Gl.GL_DEPTH_BUFFER_BIT);
		Gl.glFlush();
	}

	public void Draw(TimeSpan time)
	{	
		// FPS is refreshed every 10 frames from the time those frames took. For example, 10 frames
		// in 0.5s gives 1/(0.5/10) = 20. The first measurement, at frame 0, counts from
		// construction.
		if(frameCounter%10==0){
			fps = (int)(1/((System.DateTime.Now-prevTime).TotalSeconds/10));
			prevTime =  System.DateTime.Now;
		}
		frameCounter++;
		
		Core.Video.Title = time.ToString()+"  "+fps;
		// Effects are grouped per render-target texture in the order they appear in Effects, and
		// that is the order they are drawn within each target.
		Dictionary<Talnetec.Glue.Texture, List<Talnetec.Glue.Effect>> renderables = new Dictionary<Talnetec.Glue.Texture, List<Talnetec.Glue.Effect>>();
		List<Talnetec.Glue.Effect> terminalRenderables = new List<Talnetec.Glue.Effect>();
		foreach(Talnetec.Glue.Effect effect in Effects){
			
			if(!effect.Visable(time))continue;
			if(effect.RenderTarget!=null){	
				if(!renderables.ContainsKey(effect.RenderTarget)){
					renderables[effect.RenderTarget] = new List<Talnetec.Glue.Effect>();
				}
				renderables[effect.RenderTarget].Add(effect);
			}else{
				terminalRenderables.Add(effect);
			}
		}
		foreach(Talnetec.Glue.Texture t in renderables.Keys){
			if(useFBO){
				t.InitAsTarget();
				t.BindFBO();
			}
			// The viewport matches the texture size, and the target is cleared once before its
			// effects, so several effects can layer into one texture.
			Gl.glViewport(0, 0, t.Width, t.Height);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT|Gl.GL_DEPTH_BUFFER_BIT);
			foreach(Talnetec.Glue.Effect effect in renderables[t]){
				// Pushing and popping all attributes stops GL state changed by one effect from
				// leaking into the next.
				Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
				Draw(effect);
				Gl.glPopAttrib();
			}
			// if not using FBO, we copy to an image,
			// uglyass fucking thing.
			if(!useFBO){
				CopyToTexture(t);
			}
		}
		// Unbinding returns drawing to the default framebuffer, and the viewport is restored to
		// the window size before the on-screen pass.
		if(useFBO){
			Talnetec.Glue.Texture.UnBindFBO();
		}
		Gl.glViewport(0, 0, Core.Video.Width, Core.Video.Height);
		Gl.glClear(Gl.GL_COLOR_BUFFER_BIT|Gl.GL_DEPTH_BUFFER_BIT);
		foreach(Talnetec.Glue.Effect effect in terminalRenderables)
		{
			Gl.glPushAttrib(Gl.GL_ALL_ATTRIB_BITS);
			Draw(effect);
			Gl.glPopAttrib();		
		}
	}
	public Talnetec.Glue.Effect CreateEffect(string name)
	{
		console.Write("creating effect object : "+name);
		// An unregistered name throws KeyNotFoundException from the dictionary lookup.
		return (Talnetec.Glue.Effect)Activator.CreateInstance(effect_types[name]);
	}

	public void LoadAllModules(string directory)
	{
		// Only *.dll files are taken, and a file that fails in LoadModule throws out of this loop,
		// so later files are not loaded.
		String[] files = Directory.GetFiles(directory,"*.dll");
		console.WriteLine("reading files from "+directory);
		foreach(string f in files){
			LoadModule(f);
		}

	}
	public void LoadModule(string filename)
	{			
		Assembly asm;
		try{
			asm = Assembly.LoadFrom(filename);
		}catch(Exception e){
			console.WriteLine("dll not found : "+filename);
			throw e;
		}
		console.Write("loading effect assembly: "+asm);
		Type[] types = asm.GetTypes();
		foreach(Type t in types)
		{
			// IsSubclassOf accepts indirect subclasses but excludes Effect itself.
			if(t.IsSubclassOf(typeof(Talnetec.Glue.Effect)))
			{
				console.WriteLine("adding type effect: "+t);	
				// Dictionary.Add throws ArgumentException on a duplicate short name. This happens
				// if the same DLL is loaded twice or two assemblies define classes with the same
				// name.
				effect_types.Add(t.Name,t);
			}
		}
	}
	
}


}
