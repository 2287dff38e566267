/*
 * Holds the application settings as static fields that the rest of the program reads directly.
 * Load fills them from an XML file with video, audio, datadir, launcher and indicator sections,
 * and passes the data directory on to TextureManager. Core.Init copies Width, Height and
 * FullScreen into the Video object, so Load has to run before it. ResizeEventHandler keeps Width
 * and Height current after the window is resized. UpdateLinesPrinted writes a new progress count
 * back into the same file.
 */
using System;
using System.Xml;

namespace Talnetec.Glue
{
	/// <summary>
	/// This class loads settings from an XML file.
	/// </summary>
	public static class Configuration
	{
		public static string Title;
		public static int    Width;
		public static int    Height;
		public static int    Volume;
		public static bool   FullScreen;
		public static bool   MotionBlur;
		public static string LoadingImage;
		public static string DefaultImage;
		public static string Launcher;
		public static string DataDir   = "data/";
		/// <summary>
		/// Used only if Load never runs, because Load always overwrites it, falling back to 1000
		/// when the file has no linesPrinted node.
		/// </summary>
		public static float  Progresscount = 666.0f;

		public static float IndicatorLeft   = 0.0f;
		public static float IndicatorRight  = 1.0f;
		public static float IndicatorTop    = 0.1f;
		public static float IndicatorBottom = 0.2f;
		/// <summary>
		/// Holds r, g, b and a in that order; every entry stays zero until Load fills it.
		/// </summary>
		public static float[] IndicatorColor = new float[4];

		/// <summary>
		/// The signature matches Video.ResizeEventHandler so that Core.Init can subscribe it to
		/// Video.ResizeEvent.
		/// </summary>
		public static void ResizeEventHandler(object sender, System.Int32 width, System.Int32 height)
		{
			Width  = width;
			Height = height;
		}

		public static void UpdateLinesPrinted(string filename, int count)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, the parser does not fetch external resources that the file refers
			// to.
			xmlDoc.XmlResolver = null;

			xmlDoc.Load(filename);

			XmlNode linesPrintedNode = xmlDoc.SelectSingleNode("//configuration/indicator/linesPrinted");

			// The file is saved only when the node exists, and that node must carry a count
			// attribute or the assignment throws.
			if(linesPrintedNode != null)
			{
				linesPrintedNode.Attributes["count"].Value = count.ToString();
				xmlDoc.Save(filename);
			}
		}

		public static void Load(string filename)
		{
			XmlDocument  xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;

			xmlDoc.Load(filename);

			XmlNode xmlNode = xmlDoc.SelectSingleNode("//configuration/video");

			// The attribute is optional, and without it FullScreen keeps its earlier value;
			// Convert.ToBoolean accepts only true or false text.
			if(xmlNode.Attributes["fullscreen"] != null) FullScreen = Convert.ToBoolean(xmlNode.Attributes["fullscreen"].Value);

			foreach(XmlNode node in xmlNode.ChildNodes)
			{
				switch(node.Name)
				{
					case "title":       Title         = node.InnerText; break;
					case "width":       Width         = Convert.ToInt32(node.InnerText); break;
					case "height":      Height        = Convert.ToInt32(node.InnerText); break;
					case "motionblur":  MotionBlur    = Convert.ToBoolean(node.InnerText); break;
					case "loadingImage": LoadingImage = node.Attributes.GetNamedItem("filename").InnerText; break;
					case "defaultImage": DefaultImage = node.Attributes.GetNamedItem("filename").InnerText; break;
					// Any other child aborts the load, including XML comments placed inside video,
					// whose node name is #comment.
					default:            throw new Error("unknown element in video section : " + node.Name + " = " + node.InnerText);
				}
			}

			xmlNode         = xmlDoc.SelectSingleNode("//configuration/audio");

			// Unlike the video section, audio ignores children it does not recognise.
			foreach(XmlNode node in xmlNode.ChildNodes)
			{
				switch(node.Name)
				{
					case "volume":    Volume = Convert.ToInt32(node.InnerText); break;
				}
			}

			// The datadir and launcher elements and their attributes are required, since a missing
			// node ends Load with a NullReferenceException.
			DataDir         = xmlDoc.SelectSingleNode("//configuration/datadir").Attributes["default"].Value;
			TextureManager.DirectoryPrefix = DataDir;
			Launcher        = xmlDoc.SelectSingleNode("//configuration/launcher").Attributes["file"].Value;

			xmlNode         = xmlDoc.SelectSingleNode("//configuration/indicator/pos");

			// The pos element is optional, but when it is present all four attributes must be
			// there; Convert.ToSingle parses them with the current culture.
			if(xmlNode != null)
			{
				IndicatorLeft   = Convert.ToSingle(xmlNode.Attributes["left"].Value);
				IndicatorRight  = Convert.ToSingle(xmlNode.Attributes["right"].Value);
				IndicatorTop    = Convert.ToSingle(xmlNode.Attributes["top"].Value);
				IndicatorBottom = Convert.ToSingle(xmlNode.Attributes["bottom"].Value);
			}

			xmlNode      = xmlDoc.SelectSingleNode("//configuration/indicator/color");

			if(xmlNode != null)
			{
				IndicatorColor[0] = Convert.ToSingle(xmlNode.Attributes["r"].Value);
				IndicatorColor[1] = Convert.ToSingle(xmlNode.Attributes["g"].Value);
				IndicatorColor[2] = Convert.ToSingle(xmlNode.Attributes["b"].Value);
				IndicatorColor[3] = Convert.ToSingle(xmlNode.Attributes["a"].Value);
			}
			else
			{
				IndicatorColor[0] = 0.5f;
				IndicatorColor[1] = 0.5f;
				IndicatorColor[2] = 0.5f;
				IndicatorColor[3] = 0.5f;
			}

			xmlNode     = xmlDoc.SelectSingleNode("//configuration/indicator/linesPrinted");

			if(xmlNode != null)
			{
				Progresscount = Convert.ToSingle(xmlNode.Attributes["count"].Value);
			}
			else
			{
				// This fallback differs from the field's initial value of 666.
				Progresscount = 1000;
			}
		}
	}
}
