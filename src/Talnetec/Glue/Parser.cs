/*
 * Compiles an arithmetic expression string into a method of a type built at run time with
 * Reflection.Emit, then evaluates that method through reflection. Parse builds the type and its
 * helper methods. ParseString then drives a recursive-descent parser (expression, term, factor)
 * that emits IL straight into Calculate as it reads each character, with look holding the current
 * character. Parse must run before SetVar, SetSample, SetFftBar or Calculate, because they all use
 * parseType and parse. Each Parse builds a fresh assembly and instance, so earlier variable values
 * and tables are not carried over.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections;

namespace Talnetec.Glue
{
	
	public sealed class Parser
	{
		public static Hashtable EventChannels	= new Hashtable();
		public static Hashtable FftBar = new Hashtable();
		public string Original;
		
		/* parser data */
		private char[] toParse;
		
		/* parser status */
		private char look;
		/// <summary>
		/// Position of the next character to load into look; only readChar advances it.
		/// </summary>
		private int stringIndex;
		
		/* pointer to the parser object */
		private object parse;
		
		/* type information */
		private Type parseType;
		
		/* code generation */
		private ILGenerator myIL;

		/* extra code generation */
		private ILGenerator conIL;
		private ILGenerator il_setVar;
		private ILGenerator il_setSample;
		private ILGenerator il_setFftBar;
		
		/* variables */
		private FieldBuilder field_vars;
		private FieldBuilder field_sample;
		private FieldBuilder field_FftBar;
		
		/* methods */
		private MethodBuilder met_setVar;
		private MethodBuilder met_setSample;
		private MethodBuilder met_setFftBar;
		
		public Parser()
		{
		}
		
		/// <summary>
		/// Compiles value at once, so it throws on malformed input just as Parse does.
		/// </summary>
		public Parser(string value) : this()
		{
			Parse(value);
		}
		
		
		/* matchers */
		/////////////
		
		private static bool isMulop( char v )
		{
			// These three are handled by term, so they bind tighter than the + and - handled by
			// expression.
			switch( v )
			{
				case '*':
				case '/':
				case '%':
					return true;
			}
			
			return false;
	
		}
		
		private static bool isAddop( char v )
		{
			switch( v )
			{
				case '-':
				case '+':
					return true;
			}
			
			return false;
		}
		
		/* code generators */
		/////////////////////
		
		private void mul()
		{
			match('*');
			factor();
			myIL.Emit( OpCodes.Mul );
		}
		
		private void mod()
		{
			match('%');
			factor();
			myIL.Emit( OpCodes.Rem );
		}
		
		/// <summary>
		/// The left operand's IL is already on the stack, so operators apply left to right: 8/2/2
		/// emits 8, 2, div, 2, div, giving 2.
		/// </summary>
		private void div()
		{
			match('/');
			factor();
			myIL.Emit( OpCodes.Div );
		}
		
		private void add()
		{
			// The right side is a whole term, so 1+2*3 emits the 2*3 multiply before Add and gives
			// 7.
			match('+');
			term();
			myIL.Emit( OpCodes.Add );
		}
		
		private void sub()
		{
			match('-');
			term();
			myIL.Emit( OpCodes.Sub );
		}
		
		
		
		private bool match(char a)
		{
			// Any mismatch aborts the parse with an Error. No character is ever skipped, so the
			// input must contain no spaces.
			if( look != a )
			{
				throw new Error("parse error : "+a+" expected");
			}
			
			readChar();
			
			return true;
		}
		
		/// <summary>
		/// Writes slot index of the compiled type's 255-element variables array; factor reads t, x,
		/// y and z from slots 0 to 3.
		/// </summary>
		public void SetVar(int index, System.Single a)
		{
			object[] myTempArray = new object[2];
			myTempArray[0] = index;
			myTempArray[1] = a;
			parseType.InvokeMember("setVar", BindingFlags.InvokeMethod, (System.Reflection.Binder) null, parse, myTempArray);
		}

		/// <summary>
		/// Stores the table read by i(n). Its values must be boxed floats under boxed Int32 keys,
		/// or the unbox in the generated code fails.
		/// </summary>
		public void SetSample(Hashtable a)
		{
			object[] myTempArray = new object[1];
			myTempArray[0] = a;
			parseType.InvokeMember("setSample", BindingFlags.InvokeMethod, (System.Reflection.Binder) null, parse, myTempArray);
		}

		/// <summary>
		/// Stores the table read by f(n), with the same key and value types as SetSample.
		/// </summary>
		public void SetFftBar(Hashtable a)
		{
			object[] myTempArray = new object[1];
			myTempArray[0] = a;
			parseType.InvokeMember("setFftBar", BindingFlags.InvokeMethod, (System.Reflection.Binder) null, parse, myTempArray);
		}

		private void readNumber()
		{
			string s = "";
			float a=1;
			
			// A leading minus is folded into the constant, so "-2.5" emits ldc.r4 -2.5.
			if( look == '-' )
			{
				a=-1;
				readChar();
			}
			// Collects digits and dots. If there are none, s stays empty and float.Parse throws
			// FormatException, which is what any unrecognised character reaching factor leads to.
			while( ( Char.IsNumber( look ) || look == '.' ) && look != '\0' )
			{
				s = s + look;
				readChar();
			}
			
			myIL.Emit( OpCodes.Ldc_R4, a * float.Parse( s ) );
		}
		
		private void readNumberInt32()
		{
			string s = "";
			
			// Dots are collected too, so "i(1.5)" reaches Int32.Parse and throws FormatException.
			while( ( Char.IsNumber( look ) || look == '.' ) && look != '\0' )
			{
				s = s + look;
				readChar();
			}
			
			myIL.Emit( OpCodes.Ldc_I4, Int32.Parse( s ) );
		}
		
		private void expression()
		{
			// Trace: "x*2+1" emits a load of variables[1], ldc.r4 2, mul, ldc.r4 1, add; with x
			// set to 3, Calculate returns 7.
			term();
			
			while( isAddop( look ) )
			{
				switch( look )
				{
					case '+' :
						add();
						break;
					
					case '-' :
						sub();
						break;
				}
			}
		}
		
		private void term()
		{
			factor();
			
			while( isMulop( look ) )
			{
				switch( look )
				{
					case '*':
						mul();
						break;
					
					case '/':
						div();
						break;
					
					case '%':
						mod();
						break;
				}
			}
		}
		
		private void factor()
		{
			// One character of lookahead picks the branch; s( and c( wrap Math.Sin and Math.Cos
			// around an inner expression.
			if( look == '('  )
			{
				match( '(' );
				expression();
				match( ')' );
			}
			else if( look == 's' )
			{
				match( 's' );
				match( '(' );
				expression();
				myIL.EmitCall( OpCodes.Call, typeof(System.Math).GetMethod("Sin"), null );
				match( ')' );
			}
			else if( look == 'i' )
			{
				match( 'i' );
				match( '(' );
				// Pushes this.sample and then the integer key, boxed for Hashtable's indexer, and
				// unboxes the result as a float. A missing key yields null and the unbox throws.
				myIL.Emit( OpCodes.Ldarg_0 );
				myIL.Emit( OpCodes.Ldfld, field_sample );
				readNumberInt32();
				myIL.Emit( OpCodes.Box, typeof( System.Int32 ) );
				myIL.EmitCall( OpCodes.Callvirt, typeof( Hashtable ).GetMethod("get_Item"), null );
				myIL.Emit( OpCodes.Unbox, typeof( float ) );
				myIL.Emit( OpCodes.Ldind_R4 );
				match( ')' );
			}
			else if( look == 'f' )
			{
				match( 'f' );
				match( '(' );
				myIL.Emit( OpCodes.Ldarg_0 );
				myIL.Emit( OpCodes.Ldfld, field_FftBar);
				readNumberInt32();
				myIL.Emit( OpCodes.Box, typeof( System.Int32 ) );
				myIL.EmitCall( OpCodes.Callvirt, typeof( Hashtable ).GetMethod("get_Item"), null );
				myIL.Emit( OpCodes.Unbox, typeof( float ) );
				myIL.Emit( OpCodes.Ldind_R4 );
				match( ')' );
			}
			else if( look == 'x' || look == 'y' || look == 'z' || look=='t' )
			{
				// Loads variables[k] with t=0, x=1, y=2 and z=3; the letter itself is consumed by
				// match(look) after the load is emitted.
				myIL.Emit( OpCodes.Ldarg_0);
				myIL.Emit( OpCodes.Ldfld, field_vars );

				switch( look )
				{
				case 't':
					myIL.Emit( OpCodes.Ldc_I4, 0 );
					break;

				case 'x':
					myIL.Emit( OpCodes.Ldc_I4, 1 );
					break;
				case 'y':
					myIL.Emit( OpCodes.Ldc_I4, 2 );
					break;
				case 'z':
					myIL.Emit( OpCodes.Ldc_I4, 3 );
					break;
				}

				myIL.Emit( OpCodes.Ldelem_R4 );
				match( look );
			}
			else if( look == 'c' )
			{
				match( 'c' );
				match( '(' );
				expression();
				myIL.EmitCall( OpCodes.Call, typeof(System.Math).GetMethod("Cos"), null );
				match( ')' );
			}
			else if (look == '\0')
			{
				return;
			}
			else
			{
				readNumber();
			}
		}


		/* read keys */
		private char readChar()
		{
                    // Past the end, look becomes '\0', the sentinel that every loop and factor
                    // checks in order to stop.
                    if( stringIndex < toParse.Length )
                    {
                        look = toParse[ stringIndex++ ];
                    } else {
                        look = '\0';
                    }
                
                    return look;
		}


		public void ParseString( string stringToParse )
		{
			// Resets the position and primes look with the first character before parsing.
			// Characters left after the top-level expression ends are ignored.
			toParse = stringToParse.ToCharArray();
			stringIndex = 0;
			
			readChar();
			
			expression();
		}

		public void Parse( string function )
		{
			Original = function;

			const string assemblyName = "DynamicParserAssembly";
			const string moduleName = "DynamicParserAssembly";
			const string typeName = "DynamicParserAssembly";

			AppDomain			domain;
			AssemblyName		myAssemblyName;
			AssemblyBuilder		myAssemblyBuilder;
			ModuleBuilder		myModuleBuilder;
			TypeBuilder			myTypeBuilder;
			ConstructorBuilder	myConBuilder;			
			MethodBuilder		myMetBuilder;

			domain = System.Threading.Thread.GetDomain();
			
			myAssemblyName = new AssemblyName();
			myAssemblyName.Name = assemblyName;
			// Run-only dynamic assembly in the current domain; it cannot be saved.
			myAssemblyBuilder = domain.DefineDynamicAssembly( myAssemblyName , AssemblyBuilderAccess.Run );
			myModuleBuilder = myAssemblyBuilder.DefineDynamicModule(moduleName);
			myTypeBuilder = myModuleBuilder.DefineType( typeName, TypeAttributes.Public );
			
			/* variables */
			field_vars   = myTypeBuilder.DefineField( "variables", typeof(float[]), FieldAttributes.Private );
			field_sample = myTypeBuilder.DefineField( "sample", typeof(Hashtable), FieldAttributes.Public );
			field_FftBar = myTypeBuilder.DefineField( "fftbar", typeof(Hashtable), FieldAttributes.Public );

			/* contructor */
			myConBuilder = myTypeBuilder.DefineConstructor( MethodAttributes.Public , CallingConventions.Standard, null );
			conIL = myConBuilder.GetILGenerator();
			conIL.Emit( OpCodes.Ldarg_0 );
			conIL.Emit( OpCodes.Ldc_I4, 255 );
			conIL.Emit( OpCodes.Newarr, typeof(System.Single) );
			conIL.Emit( OpCodes.Stfld, field_vars );
			
			conIL.Emit( OpCodes.Ret );
			
			/* methods */
			met_setVar = myTypeBuilder.DefineMethod( "setVar", MethodAttributes.Public, typeof(void), new Type[]{ typeof(int), typeof(float) } );
			il_setVar  = met_setVar.GetILGenerator();
			il_setVar.Emit( OpCodes.Ldarg_0);
			il_setVar.Emit( OpCodes.Ldfld, field_vars );
			il_setVar.Emit( OpCodes.Ldarg_1);
			il_setVar.Emit( OpCodes.Ldarg_2);
			il_setVar.Emit( OpCodes.Stelem_R4 );
			il_setVar.Emit( OpCodes.Ret);

			met_setSample = myTypeBuilder.DefineMethod( "setSample", MethodAttributes.Public, typeof(void), new Type[]{ typeof(Hashtable) } );
			il_setSample  = met_setSample.GetILGenerator();
			il_setSample.Emit( OpCodes.Ldarg_0);
			il_setSample.Emit( OpCodes.Ldarg_1);
			il_setSample.Emit( OpCodes.Stfld, field_sample );
			il_setSample.Emit( OpCodes.Ret);

			met_setFftBar = myTypeBuilder.DefineMethod( "setFftBar", MethodAttributes.Public, typeof(void), new Type[]{ typeof(Hashtable) } );
			il_setFftBar  = met_setFftBar.GetILGenerator();
			il_setFftBar.Emit( OpCodes.Ldarg_0);
			il_setFftBar.Emit( OpCodes.Ldarg_1);
			il_setFftBar.Emit( OpCodes.Stfld, field_FftBar );
			il_setFftBar.Emit( OpCodes.Ret);

			/* resultcode */
			myMetBuilder  = myTypeBuilder.DefineMethod( "Calculate", MethodAttributes.Public , typeof(float), null );
			myIL = myMetBuilder.GetILGenerator();
			
			ParseString( function );
			myIL.Emit( OpCodes.Ret );

			/* store stuff */
			parseType = myTypeBuilder.CreateType();
			parse = System.Activator.CreateInstance( parseType, new object[]{} );
		}

		public float Calculate()
		{
			// Invokes the compiled method on that instance and unboxes its float result.
			return (float)( parseType.InvokeMember( "Calculate",System.Reflection.BindingFlags.InvokeMethod, null, parse, null) );
		}
	}
}
