// Stand-in for the old IronPython hosting API (PythonEngine, CompiledCode, ClrModule) that the Ipy
// effect calls; today's IronPython package, whose hosting API has other names, does the work.
using System.Reflection;
using Microsoft.Scripting.Hosting;

namespace IronPython.Hosting
{
	public class PythonEngine
	{
		private readonly ScriptEngine engine = Python.CreateEngine();
		private readonly ScriptScope scope;
		public readonly GlobalVariables Globals;

		public PythonEngine()
		{
			scope = engine.CreateScope();
			Globals = new GlobalVariables(scope);
		}

		/// <summary>
		/// The module of that name; only clr is asked for.
		/// </summary>
		public object Import(string module)
		{
			return new IronPython.Modules.ClrModule(engine);
		}

		public void Execute(string code)
		{
			engine.Execute(code, scope);
		}

		/// <summary>
		/// Compiles the file; a syntax error throws.
		/// </summary>
		public CompiledCode CompileFile(string fileName)
		{
			return new CompiledCode(engine.CreateScriptSourceFromFile(fileName).Compile(), scope);
		}

		public string FormatException(System.Exception e)
		{
			return engine.GetService<ExceptionOperations>().FormatException(e);
		}
	}

	public class GlobalVariables
	{
		private readonly ScriptScope scope;

		internal GlobalVariables(ScriptScope scope)
		{
			this.scope = scope;
		}

		public object this[string name]
		{
			get { return scope.GetVariable(name); }
			set { scope.SetVariable(name, value); }
		}
	}

	public class CompiledCode
	{
		private readonly Microsoft.Scripting.Hosting.CompiledCode code;
		private readonly ScriptScope scope;

		internal CompiledCode(Microsoft.Scripting.Hosting.CompiledCode code, ScriptScope scope)
		{
			this.code = code;
			this.scope = scope;
		}

		public void Execute()
		{
			code.Execute(scope);
		}
	}
}

namespace IronPython.Modules
{
	public class ClrModule
	{
		private readonly ScriptEngine engine;

		internal ClrModule(ScriptEngine engine)
		{
			this.engine = engine;
		}

		/// <summary>
		/// Makes the assembly's namespaces importable from Python.
		/// </summary>
		public void AddReferenceByPartialName(string name)
		{
			engine.Runtime.LoadAssembly(Assembly.Load(name));
		}
	}
}
