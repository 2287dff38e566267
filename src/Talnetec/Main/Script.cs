/*
 * Builds a demo from XML scripts by dispatching each child of a script element on its name. Those
 * children can load shaders, textures or effect DLLs, create effects, or include further script
 * files. Shaders, textures and materials are registered in shared Manager tables. Effects are
 * initialised and appended to this script's own EffectManager. A module must be loaded before
 * effects of its types can be created, and any unrecognised element throws, which stops the rest
 * of the load.
 */
using System;
using System.Xml;
using Talnetec.Glue.Logging;
using Talnetec.Glue;
using Talnetec.Glue.Exceptions;
namespace Talnetec.Main{
internal sealed class  Script{
	private Talnetec.Glue.Logging.Console console;
	public EffectManager effectManager;
	public Script() { 								
		console = new Talnetec.Glue.Logging.Console();
		effectManager = new EffectManager();
	}
	public void LoadXml (string filename) 
	{
		XmlDocument doc = new XmlDocument();		
		doc.XmlResolver = null;
		doc.Load(filename);		
		// The XPath selects the element children of any script element anywhere in the document.
		Load(doc.SelectNodes("//script/*"));
	}
	public  void Load (XmlNodeList nodeList) 
	{
		foreach(XmlNode gen in nodeList) {
			switch(gen.Name){
				case "shaders":
				foreach (XmlNode shader in gen.ChildNodes){
					// Each shader child needs name, vertex and fragment attributes, and the shader
					// is built before it is registered under its name.
					Glue.Shader shad = new Glue.Shader(shader.Attributes.GetNamedItem("name").InnerText);
					shad.SetVertex(shader.Attributes.GetNamedItem("vertex").InnerText);
					shad.SetFragment(shader.Attributes.GetNamedItem("fragment").InnerText);	
					shad.Build();
					Manager<Glue.Shader>.Add(shad.Name, shad);
			} break;
			case "effects":
				foreach(XmlNode childNode in gen.ChildNodes){
					// Only children named effect are loaded, and any other child of effects is
					// silently passed over.
					if(childNode.Name=="effect"){ 
						Glue.Effect newEffect;
						console.WriteLine(childNode.Name);
						newEffect = LoadEffect(childNode);						
						console.WriteLine("(effect) adding effect : "+newEffect.Name);
						console.WriteLine("(effect) adding effect : "+newEffect);
						// Init runs before the effect is added, so only initialised effects reach
						// the draw list.
						newEffect.Init();
						effectManager.Effects.Add(newEffect);
					}
				}
			break;
			case "include":LoadInclude(gen.ChildNodes);break;
			case "module":LoadModule(gen.ChildNodes);break;
			case "textures":
				foreach (XmlNode child in gen.ChildNodes){
					LoadTexture(child);					
				}
			break;
			default:throw new Exception("unknown element : "
			+gen.Name+" = "+gen.InnerText);
			}
		}
	}
	
	public  void LoadModule (XmlNodeList nodeList) 
	{		
		foreach(XmlNode node in nodeList){			
			switch(node.Name){
				case "filename":effectManager.LoadModule(node.InnerText);break;
				default:throw new Exception("(loadmodule) unknown element : "+node.Name+" = "+node.InnerText);
			}
		}
	}
	public  void LoadInclude (XmlNodeList nodeList) 
	{
		foreach(XmlNode node in nodeList){			
			switch(node.Name){
				case "filename":
					// DataDir and the element text are concatenated with no separator, so the path
					// text must supply one. Included files go back through LoadXml and feed the
					// same EffectManager.
					LoadXml(Glue.Configuration.DataDir+node.InnerText);
				break;
				case "#comment":console.WriteLine("skipping comment : "+node.InnerText);break;
				default:throw new Exception("(loadnclude) unknown element : "+node.Name+" = "+node.InnerText);
			}
		}
	}
	public  Glue.Material LoadMaterial(XmlNode nodeList)
	{
		string materialName = nodeList.Attributes.GetNamedItem("name").InnerText;
		string shaderName       = nodeList.Attributes.GetNamedItem("shader").InnerText;
		Glue.Material material = new Glue.Material(materialName);
		foreach(XmlNode node in nodeList.ChildNodes){
			switch(node.Name){
				// Parameter children are accepted but leave the material unchanged, and any other
				// child throws.
				case "parameter":						
				break;
				default:	
					throw new Exception("(loadMaterial) unknown element (outer) : "+node.Name+" = "+node.InnerText);
			}	
		}
		// Set is used here, while shaders and textures use Add.
		Manager<Glue.Material>.Set(material.Name, material);
		return material;
	}
	public Glue.Effect LoadEffect(XmlNode nodeList)
	{
				
		Glue.Effect effect = effectManager.CreateEffect(nodeList.Attributes.GetNamedItem("type").InnerText);		
		effect.Name = nodeList.Attributes.GetNamedItem("name").InnerText;
		console.WriteLine("loading effect :"+effect.Name);
		// Start and stop are parsed as float seconds by Convert.ToSingle, which follows the
		// current culture's decimal separator.
		effect.Start = System.TimeSpan.FromSeconds((float)Convert.ToSingle(nodeList.Attributes.GetNamedItem("start").InnerText));
		effect.Stop  = System.TimeSpan.FromSeconds((float)Convert.ToSingle(nodeList.Attributes.GetNamedItem("stop").InnerText));
		foreach(XmlNode childNode in nodeList.ChildNodes){
			console.WriteLine("doing script node : "+childNode.Name);
			switch(childNode.Name){				
				case "material":
					effect.Material = LoadMaterial(childNode);break;
				case "rendertarget":
					string resourceName = childNode.Attributes.GetNamedItem("texture").InnerText;
					
					// The render target is looked up by the texture attribute's name in the
					// texture table.
					effect.RenderTarget = Manager<Glue.Texture>.Get(resourceName);
				break;
				case "parameter":
					effect.LoadParameter(childNode);
				break;				
                case "#comment":console.WriteLine("script comment : "+childNode.InnerText);break;
				default:
					throw new Exception("(loadEffect) unknown element (outer) : "+childNode.Name+" = "+childNode.InnerText);
			}
		}
		return effect;
	}
	
	public Glue.Texture LoadTexture(XmlNode rootNode){

		Glue.Texture tex = new Glue.Texture();
		tex.Name = rootNode.Attributes.GetNamedItem("name").InnerText;
		XmlNode wrapAttrib;
		foreach(XmlNode node in rootNode.ChildNodes){			
			switch(node.Name){
				case "resize-filter":
				break;
				case "filename":
					console.WriteLine("Loading texture" +Talnetec.Glue.Configuration.DataDir+node.InnerText);
					tex.Load(Talnetec.Glue.Configuration.DataDir+node.InnerText);
				break;
				case "clamp":
					tex.SetClampToEdge();
				break;
				case "size":
					// Width and height are parsed with int.Parse, so non-integer text throws
					// FormatException.
					tex.Width  = int.Parse(node.Attributes.GetNamedItem("width" ).InnerText);
					tex.Height = int.Parse(node.Attributes.GetNamedItem("height").InnerText);
				break;
				default:
					throw new Exception("(loadTexture) unknown element : "+node.Name+" = "+node.InnerText);
			}
		}
		// A wrap attribute with any value also calls SetClampToEdge, the same call a clamp child
		// makes.
		wrapAttrib = rootNode.Attributes.GetNamedItem("wrap");
		if(wrapAttrib!=null){
			tex.SetClampToEdge();
		}
		Manager<Glue.Texture>.Add(tex.Name, tex);
		return tex;
	}
	
	public override string ToString()
	{			
		// The text comes from the effect manager's ToString.
		return effectManager.ToString();
	}
}
}
