/*
 * Provides the base class for effects that are shown over a time window. Subclasses expose their
 * settings as public fields. GetParameter and SetParam read and write those fields by name through
 * reflection, and LoadParameter turns project-file XML into typed values for them. The Parameter
 * attribute carries metadata for a field, which GetParameterAttribute looks up. Visable decides
 * from Start and Stop whether the effect shows at a given time. Subclasses override Initialize,
 * Draw and Link.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

using Talnetec.Glue;
using Talnetec.Glue.Log;

namespace Talnetec.Glue
{
	public class Parameter : Attribute
	{
		public string Name;
		public string Description;
		public string[] Strings;
		public float Min = float.NaN;
		/// <summary>
		/// NaN in Min or Max means no bound is set.
		/// </summary>
		public float Max = float.NaN;
	}

	public class Effect
	{
		public string Name;

		public uint  StartSequence; // for showing effects that start in "this sequence", includes "startRow" rows into seqeunce
		public uint  StartRow;      // rendered at sub-row prescision, starts at default value from sequence.startrow, can be altered

		public TimeSpan Start, Stop;

		//deprecated
		public bool Running, Inited;

		//does the effect have a subeffect
		public Dictionary<string, Effect> subEffects;
		public Dictionary<string, Parameter> Parameters;
		public Texture RenderTarget;
		public Logger console;

		public Effect()
		{
			console = Logger.GetLogger("effect");
			console.WriteLine("effect contructor called");
			RenderTarget = null;
			subEffects  = new Dictionary<string, Effect>();
			Inited = false;
		}

		/// <summary>
		/// Visible when Start &lt; t &lt;= Stop. For example, with Start at 2 s and Stop at 5 s, t
		/// = 2 s gives false and t = 5 s gives true. Inited is set once t passes Start, even when t
		/// is already past Stop.
		/// </summary>
		public bool Visable(TimeSpan t)
		{
			bool vis = false;

			if(Start < t)
			{
				if(!Inited)
				{
					Inited  = true;
				}

				if(Stop >= t) vis = true;
			}

			return vis;
		}

		public virtual void Initialize() { } // must be called before first Draw

		public virtual object Draw()      { return null; }

		public Parameter GetParameterAttribute(string key)
		{
			// GetMember(key)[0] throws when no member has that name, and the result is null when
			// the member has no Parameter attribute.
			return (Parameter)Attribute.GetCustomAttribute(this.GetType().GetMember(key)[0], typeof(Parameter));
		}

		public static Parser Parser0 = new Parser("0");
		public static Parser Parser1 = new Parser("1");

		public T GetParameter<T>(string key)
		{
			Type    invokingObject   = this.GetType();
			// GetField(key) finds only public fields, so properties and private fields count as
			// missing parameters.
			FieldInfo paramInfo = invokingObject.GetField(key);

			if(paramInfo == null) throw new Error(invokingObject + " does not have the parameter: \"" + key + "\"");

			// The cast throws InvalidCastException when T does not match the field's type exactly;
			// a float field read as double is one example.
			return (T)paramInfo.GetValue(this);
		}

		public void SetParam<T>(string key, T value)
		{
			Type    invokingObject   = this.GetType();
			FieldInfo paramInfo = invokingObject.GetField(key);

			if(paramInfo == null) throw new Error(invokingObject + " does not have the parameter: \"" + key + "\"");

			paramInfo.SetValue(this, value);
		}

		public void SyncParameters()
		{
		}
		public override string ToString()
		{
			string s = "effect[" + Name + "] ";

			return s;
		}

		// loads parameter from project file
		public void LoadParameter(XmlNode node)
		{
			string name = node.Attributes.GetNamedItem("name").InnerText;
			// The node needs name, type and value attributes, and the type text must equal one of
			// the case labels exactly, for example System.float for a float field.
			switch(node.Attributes.GetNamedItem("type").InnerText)
			{
				// Builds a Parser from the expression in value and hands it the shared
				// Parser.EventChannels and Parser.FftBar before storing it.
				case "function": { Parser p = new Parser(node.Attributes.GetNamedItem("value").InnerText);
						p.SetSample(Parser.EventChannels);
						p.SetFftBar(Parser.FftBar);
						SetParam<Parser>(name, p); break;
					}
				// Textures are looked up by their value text through Manager<Texture>.Get.
				case "texture": { SetParam<Texture>(name, Manager<Texture>.Get(node.Attributes.GetNamedItem("value").InnerText)); break; }
				case "System.String": { SetParam<string>(name, node.Attributes.GetNamedItem("value").InnerText); break; }
				case "System.Int32": { SetParam<System.Int32>(name, Convert.ToInt32(node.Attributes.GetNamedItem("value").InnerText)); break; }
				case "System.float": { SetParam<float>(name,Convert.ToSingle(node.Attributes.GetNamedItem("value").InnerText)); break; }
				case "System.Boolean":  { SetParam<bool>(name, Convert.ToBoolean(node.Attributes.GetNamedItem("value").InnerText)); break; }
				default:        throw new Error("unknown parameter type : " + node.Name + " = " + node.InnerText);
			}
		}

		//called after all effect are loaded into stack
		public virtual void Link(Effect effect)
		{
		}
	}
}
