/*
 * Hosts an IronPython engine as a drawing effect: the constructor builds the engine, exposes this
 * object to scripts and imports OpenGL and glue names; Initialize compiles one script file; Draw
 * re-executes the compiled script on every call until an exception sets stopped.
 */
using System;
using Talnetec.Glue;
using IronPython.Hosting;
using IronPython.Modules;


namespace Talnetec.Effects
{
	public class Ipy : Effect
	{
		#region fields
		public float timer;
		[Parameter]
		public string filename;
		[Parameter]
		public string rootDirectory;
		
		PythonEngine engine;
		ClrModule clr;
        CompiledCode code;
		bool stopped;

		#endregion
		#region construction

        public Ipy()
        {
			engine = new PythonEngine();
			clr = (ClrModule)engine.Import("clr");
			// Scripts reach this effect instance through the global name Ipy.
			engine.Globals["Ipy"] = this;

			// preload some common modules
			try {
				clr.AddReferenceByPartialName("Tao.OpenGl");
				clr.AddReferenceByPartialName("glue");

				string startupCode = "from Tao.OpenGl.Gl import *\nfrom Tao.OpenGl.Glu import *\nfrom Talnetec.Glue import *\n";
				engine.Execute(startupCode);

			} catch (Exception e) {
				Console.WriteLine(engine.FormatException(e));
				throw e;
			}
        }

		#endregion
        #region runtime
        public override void Initialize()
		{
			// Plain concatenation inserts no separator, so rootDirectory must end with one for
			// filename to join correctly.
			string path = Configuration.DataDir + rootDirectory + filename;
			Console.WriteLine("ipy filename " + path);
			
			try {
				code = engine.CompileFile(path);
			} catch (Exception e) {
				Console.WriteLine("Stopping execution of [" + Name + "] due to an exception");
				Console.WriteLine("------------------------------------------------------- ");
        	    Console.WriteLine(engine.FormatException(e));
				stopped = true;	
				
			}

		} 

		public override object Draw()
		{
			// A failed compile leaves code null, so this check also keeps Execute off a null
			// reference.
			if (stopped)
				return null;
			
			try {
				code.Execute();
			} catch (Exception e) {
				Console.WriteLine("Stopping execution of [" + Name + "] due to an exception");
				Console.WriteLine("------------------------------------------------------- ");
				Console.WriteLine(engine.FormatException(e));
				// Nothing in this class clears stopped, so one failing call disables the script
				// for good.
				stopped = true;
			}

			return null;
		}

		#endregion

	}
}
