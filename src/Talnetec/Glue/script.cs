/*
 * Reads an XML script and builds the resources it describes: compiled shaders, loaded textures,
 * and effects handed to effectManager. LoadXml selects the children of the script element, and
 * Load dispatches each one by name. For include filenames it recurses into LoadXml, so nested
 * files are processed in place. Elements are handled in document order, so an effect's
 * rendertarget finds a texture through Manager<Texture> only if that texture was registered
 * earlier. Unknown element names stop loading with an Error.
 */
using System;
using System.Xml;

using Talnetec.Glue.Log;

namespace Talnetec.Glue
{
	public sealed class Script
	{
		private Logger console;

		public EffectManager effectManager;

		public Script()
		{
			console = Logger.GetLogger("script");
			effectManager = new EffectManager();
		}

		public void LoadXml( string filename )
		{ 
			XmlDocument doc = new XmlDocument();
			doc.Load( filename );
			Load( doc.SelectNodes("//script/*") );
		}
		
		public void Load( XmlNodeList nodeList )
		{
			foreach (XmlNode rootNode in nodeList)
			{
				switch( rootNode.Name )
				{
				case "shaders":
					foreach( XmlNode shader in rootNode.ChildNodes)
					{
						// Non-element children such as comments are skipped. Each shader needs
						// name, vertex and fragment attributes, the last two read as file paths,
						// and it is built and registered under its name before the next one.
						if( shader.NodeType != XmlNodeType.Element ) continue;
						Shader shader_new = new Shader( shader.Attributes.GetNamedItem("name").InnerText);
						shader_new.SetVertex( shader.Attributes.GetNamedItem("vertex").InnerText );
						shader_new.SetFragment( shader.Attributes.GetNamedItem("fragment").InnerText );
						shader_new.Build();
						Manager<Shader>.Add(shader_new.Name, shader_new );
					}
					break;

				case "effects":
					foreach( XmlNode effect in rootNode.ChildNodes)
					{
						// Only children named effect are loaded and others are ignored. Each
						// effect is initialized before it joins effectManager.Effects.
						if( effect.Name == "effect" )
						{
							console.WriteLine( effect.Name);
							Effect e = LoadEffect( effect );
							console.WriteLine("(effect) adding effect : " + e.Name );
							console.WriteLine("(effect) adding effect : "+ e );
							e.Initialize();
							effectManager.Effects.Add( e );
						}
					}
					break;
				
				case "include":
					LoadInclude( rootNode.ChildNodes );
					break;

				case "module":
					LoadModule( rootNode.ChildNodes );
					break;
				
				case "textures":
					foreach( XmlNode tex in rootNode.ChildNodes)
					{
						if( tex.NodeType != XmlNodeType.Element ) continue;
						LoadTexture( tex );
					}
					break;
					
				default:
					throw new Error("unknown element : " + rootNode.Name + " = " + rootNode.InnerText );
				}
			}
		}
			
		public void LoadModule( XmlNodeList nodeList )
		{
			foreach (XmlNode rootNode in nodeList)
			{
				switch( rootNode.Name )
				{
					case "filename":
						// Only filename children are accepted here, and each one loads a module
						// into effectManager; even a comment node throws.
						effectManager.LoadModule( rootNode.InnerText );
						break;
					
					default:
						throw new Error("(loadmodule) unknown element : " + rootNode.Name + " = " + rootNode.InnerText );
				}
			}
		}
		
		public void LoadInclude( XmlNodeList nodeList )
		{
			foreach (XmlNode rootNode in nodeList)
			{
				switch( rootNode.Name )
				{
				case "filename":
					// Include paths are relative to Configuration.DataDir, and the included file
					// is loaded fully before the next sibling.
					LoadXml(Configuration.DataDir + rootNode.InnerText );
					break;
				
				case "#comment":
					console.WriteLine("skipping comment : " + rootNode.InnerText );
					break;

				default:
					throw new Error("(loadnclude) unknown element : " + rootNode.Name + " = " + rootNode.InnerText );
				}
			}
		}

		public Effect LoadEffect( XmlNode effectNode )
		{
			// The type attribute picks the effect class through effectManager.CreateEffect; the
			// name, type, start and stop attributes are all required.
			Effect ef = effectManager.CreateEffect(effectNode.Attributes.GetNamedItem("type").InnerText);
			ef.Name = effectNode.Attributes.GetNamedItem("name").InnerText;

			console.WriteLine("loading effect :" + ef.Name );

			/* stuff common for all effects */
			ef.Start = TimeSpan.FromSeconds(System.Convert.ToSingle(effectNode.Attributes.GetNamedItem("start").InnerText));
			ef.Stop = TimeSpan.FromSeconds(System.Convert.ToSingle(effectNode.Attributes.GetNamedItem("stop").InnerText));

			foreach (XmlNode node in effectNode.ChildNodes)
			{
				console.WriteLine("doing script node : " + node.Name);
				switch( node.Name )
				{
					case "rendertarget":
						{
							string tex_name = node.Attributes.GetNamedItem("texture").InnerText;
							ef.RenderTarget = Manager<Texture>.Get(tex_name);
						}
						break;

					/* any parameter name you want, this makes sure you
					 * can click something together to make a nice demo
					 * without ever coding a single C# statement :D
					 */
					case "parameter":
						// Each parameter node is handed to the effect to interpret.
						ef.LoadParameter( node );
						break;
					
					case "#comment":
						console.WriteLine("script comment : " + node.InnerText);
						break;
					
					default:
						throw new Error("(loadEffect) unknown element (outer) : " + node.Name + " = " + node.InnerText );
				}
			}

			return ef;
		}

		public Texture LoadTexture( XmlNode rootNode )
		{
			Texture texture = new Texture();
			texture.Name = rootNode.Attributes.GetNamedItem("name").InnerText;
			
			// clamp is optional. edge, border or repeat set both S and T, and any other value
			// throws.
			if( rootNode.Attributes.GetNamedItem( "clamp" ) != null )
			{
				switch( rootNode.Attributes.GetNamedItem("clamp").InnerText )
				{
				case "edge":
					texture.ClampS = Texture.Clamp.Edge;
					texture.ClampT = Texture.Clamp.Edge;
					break;
				case "border":
					texture.ClampS = Texture.Clamp.Border;
					texture.ClampT = Texture.Clamp.Border;
					break;
				case "repeat":
					texture.ClampS = Texture.Clamp.Repeat;
					texture.ClampT = Texture.Clamp.Repeat;
					break;
				default:
					throw new Error("NIET " + rootNode.Attributes.GetNamedItem("clamp").InnerText + " gebruiken");
				}
			}

			foreach (XmlNode node in rootNode.ChildNodes)
			{
				switch( node.Name )
				{
					case "resize-filter":
						/* resize filter is ignored */
						break;
					
					case "filename":
						console.WriteLine("Loading texture"+Configuration.DataDir + node.InnerText);
						texture.Load( Configuration.DataDir + node.InnerText );
						break;

					default:
						throw new Error("(loadTexture) unknown element : " + node.Name + " = " + node.InnerText );
				}
			}

			// width and height are assigned after any filename child has been loaded, and target
			// takes effect only when its text is exactly "true".
			if( rootNode.Attributes.GetNamedItem("width") != null )
			{
				texture.Width = Int32.Parse(rootNode.Attributes.GetNamedItem("width").InnerText);
			}
			if( rootNode.Attributes.GetNamedItem("height") != null )
			{
				texture.Height = Int32.Parse(rootNode.Attributes.GetNamedItem("height").InnerText);
			}
			
			if( rootNode.Attributes.GetNamedItem("target") != null && rootNode.Attributes.GetNamedItem("target").InnerText == "true" )
			{
				texture.InitAsTarget();
			}

			// Registered by name so that rendertarget lookups in later effects find it.
			Manager<Texture>.Add(texture.Name, texture);
			return texture;
		}

		public override string ToString()
		{
			return effectManager.ToString();
		}
	}
}
