/*
 * Wraps an OpenGL GLSL program made of one vertex and one fragment shader, through Tao.OpenGl. A
 * Shader creates its program handle in the constructor, which needs a current GL context.
 * SetVertex and SetFragment, from files or strings, compile each stage, and Build attaches both
 * and links them, so both stages must be set before Build. Compile and link failures log the GLSL
 * info log and throw Error. ShaderManager caches built shaders by name in its Manager<Shader>
 * store, so each one is compiled once.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Tao.OpenGl;
using Talnetec.Glue.Log;

namespace Talnetec.Glue
{
	public sealed class Shader
	{
		public string Name;

		/* console */
		private Logger console = Logger.GetLogger("shader");

		/* handles */
		private int handle_vert=-1;
		private int handle_frag=-1;
		private int program=-1;

		public Shader()
		{
			program = Gl.glCreateProgram();
		}

		public Shader( string name) : this( )
		{
			Name = name;
		}

		public void Build()
		{
			Gl.glAttachShader( program, handle_vert );
			Gl.glAttachShader( program, handle_frag );

			Gl.glLinkProgram( program );

			int[] link_ok = {0};
			Gl.glGetProgramiv( program, Gl.GL_LINK_STATUS, link_ok );
			PrintProgramLog( program );

			// The program log is printed before this check, so warnings show even when linking
			// succeeds.
			if( link_ok[0]==0 )
			{
				throw new Error("program link error");
			}
		}

		/// <summary>
		/// glUniform acts on the program in use, so Bind must come first. An unknown name gives
		/// location -1, which GL ignores.
		/// </summary>
		public void SetUniform( string name, float value )
		{
			 int u = Gl.glGetUniformLocation( program, name );
			 Gl.glUniform1f( u, value );
		}

		/// <summary>
		/// values needs at least four elements, sent as a vec4; any further elements are not read.
		/// </summary>
		public void SetUniform( string name, float[] values )
		{
			 int u = Gl.glGetUniformLocation( program, name );
			 Gl.glUniform4f( u, values[0], values[1], values[2], values[3] );
		}


		public void SetUniform( string name, int value )
		{
			 int u = Gl.glGetUniformLocation( program, name );
			 Gl.glUniform1i( u, value );
		}

		/// <summary>
		/// Unlike SetUniform, a name that isn't found throws here.
		/// </summary>
		public int GetUniform( string name )
		{
	 		int u = Gl.glGetUniformLocation( program, name );
	 		if( u == -1 )
	 		{
				throw new Error("error getting uniform id : "+name);
	 		}

			return u;
		}

		public void Bind()
		{
			Gl.glUseProgram( program );
		}

		public static void UnBind()
		{
			// Program 0 leaves no program in use.
			Gl.glUseProgram( 0 );
		}

		private string[] readFile( string filename )
		{
			ArrayList lines = new ArrayList();
			TextReader tr = new StreamReader(filename);

			string line;
			while( ( line = tr.ReadLine() ) != null )
			{
				// Line comments are stripped and each line gets its "\n" back. glShaderSource
				// joins the strings as given, and preprocessor directives must end at a line
				// break.
				line = Regex.Replace( line, @"//.*$", "");		//krep commentaar
				line = line + "\n";								//the line break, so directives end

				/* store line */
				lines.Add(line);
			}

			tr.Close();
			return (string[])lines.ToArray( typeof(string) );
		}

		public void SetVertexByStringArray( string[] data )
		{
			int[] gcs = {0};	//"get compile status"
			int[] infoLength = {0};

			// Each call creates a new shader object and overwrites the handle of any earlier one.
			handle_vert = Gl.glCreateShader( Gl.GL_VERTEX_SHADER );
			Gl.glShaderSource( handle_vert , data.Length, data, null );
			Gl.glCompileShader( handle_vert );

			Gl.glGetShaderiv( handle_vert, Gl.GL_COMPILE_STATUS, gcs);
			Gl.glGetShaderiv( handle_vert, Gl.GL_INFO_LOG_LENGTH, infoLength);

			if( gcs[0]==0 )
			{
				console.WriteLine("Log Length:" + infoLength[0]);
				PrintShaderLog( handle_vert );
				foreach(string l in data){   console.WriteLine(l); }
				throw new Error("Vertex shader compile error");
			}
		}

		public void SetVertexByString( string data )
		{
			string[] pr = data.Split('\n');
			SetVertexByStringArray( pr );
		}

		public void SetVertex( string filename )
		{
			string[] pr;
			pr = readFile( filename );

			SetVertexByStringArray( pr);
		}

		public void SetFragmentByStringArray( string[] data )
		{
			int[] gcs = {0};	//"get compile status"
			int[] infoLength = {0};

			handle_frag = Gl.glCreateShader( Gl.GL_FRAGMENT_SHADER );
			Gl.glShaderSource( handle_frag , data.Length, data, null );

			Gl.glCompileShader( handle_frag );
			Gl.glGetShaderiv( handle_frag, Gl.GL_COMPILE_STATUS, gcs);
			Gl.glGetShaderiv( handle_frag, Gl.GL_INFO_LOG_LENGTH, infoLength);

			if( gcs[0]==0 )
			{
				console.WriteLine("Log Length:" + infoLength[0]);
				PrintShaderLog( handle_frag );
				console.WriteLine("Program:");
				foreach(string l in data){   console.WriteLine(l); }
				throw new Error("fragment shader compile error");
			}
		}

		public void SetFragmentByString( string data )
		{
			string[] pr = data.Split('\n');
			SetFragmentByStringArray( pr );
		}

		public void SetFragment( string filename)
		{
			string[] pr;
			pr = readFile( filename );

			SetFragmentByStringArray( pr);
		}

		public void PrintProgramLog( int handle )
		{
			printLog( handle, "program" );
		}

		public void PrintShaderLog( int handle )
		{
			printLog( handle, "shader" );
		}

		private void printLog( int handle, string type )
		{
			int[] infologLen = {0};
			int[] length = {0};


			switch( type )
			{
			case "shader":
				Gl.glGetShaderiv( handle, Gl.GL_INFO_LOG_LENGTH, infologLen );
				break;
			case "program":
				Gl.glGetProgramiv( handle, Gl.GL_INFO_LOG_LENGTH, infologLen );
				break;
			}

			// The buffer is sized to the reported log length before GL fills it.
			string infoLog = new string('\0',  (infologLen[0]));
			StringBuilder _infoLog = new StringBuilder(infoLog);


			switch( type )
			{
			case "shader":
				Gl.glGetShaderInfoLog( handle, infologLen[0], length, _infoLog );
				break;
			case "program":
				Gl.glGetProgramInfoLog( handle, infologLen[0], length, _infoLog );
				break;
			}


			console.WriteLine("GLSL Infolog [" + _infoLog.ToString() + "]");
		}

		/// <summary>
		/// Each handle is deleted at most once, since it is reset to -1 after deletion.
		/// </summary>
		public void DeleteProgram()
		{
			if( program != -1 )
			{
				Gl.glDeleteProgram( program );
				program = -1;
			}
	
			if( handle_vert != -1 )
			{
				Gl.glDeleteShader( handle_vert );
				handle_vert = -1;
			}
			
			if( handle_frag != -1 )
			{
				Gl.glDeleteShader( handle_frag );
				handle_frag = -1;
			}
		}
	}

	public class ShaderManager : Manager<Shader>
	{
		private static Logger console = Logger.GetLogger("mesh");

		public static Shader LoadShader(string type, string name, string vert, string frag)
		{
			// A cached shader is returned as it is, even when type, vert or frag differ from the
			// first load.
			if( data.ContainsKey(name) )
			{
				console.WriteLine("use: "+name);
				return Get(name);
			}
		
			Shader s = new Shader( name );

			// "file" treats vert and frag as paths and "string" treats them as GLSL source; Build
			// runs only after both stages compile.
			switch( type )
			{
				case "file":
					loadFile( s, vert, frag );						
					break;

				case "string":
					loadString( s, vert, frag );						
					break;
				
				default:
					throw new Error("unknown type " + type );
			}

			s.Build();
			Set( name, s);
			console.WriteLine("add: "+name);
			return s;
		}
		
		public static Shader LoadShaderByString( string name, string vert, string frag)
		{
			return LoadShader( "string", name, vert, frag );
		}
		
		public static Shader LoadShaderByFile( string name, string vert, string frag)
		{
			return LoadShader( "file", name, vert, frag );
		}

		private static void loadFile( Shader s, string vert, string frag )
		{
			s.SetVertex( vert );							//set vertex shader
			s.SetFragment( frag );							//set fragment shader
		}
		
		private static void loadString( Shader s, string vert, string frag )
		{
			s.SetVertexByString( vert );					//set vertex shader
			s.SetFragmentByString( frag );					//set fragment shader
		}
	}
}
