/*
 * Materials set OpenGL state and GLSL programs around an object's display list.
 * MaterialBase.Render runs Passes rounds of Bind, ExecuteDisplayList and UnBind, and each subclass
 * overrides Bind and UnBind to load its own textures, uniforms and shader for that pass number.
 * The shaders are built in the constructors from the embedded GLSL strings through ShaderManager,
 * and FreeGL deletes those programs before freeing child nodes.
 */
using System;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Effects { 
	/// <summary>
	/// Only StandardMaterial's Bind and UnBind call this base, so Wireframe, WireSize and TwoSided
	/// take effect only for that material.
	/// </summary>
	public abstract class MaterialBase : SceneNode {
		public int WireSize = 1;
		public bool Wireframe;
		public bool TwoSided;
		public int Passes = 1;
		public bool Faceted; 
		protected virtual void Bind (int pass) {
			if (Wireframe) {
				Gl.glLineWidth(WireSize);
				Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_LINE);
			}
			
			if (TwoSided) {
				Gl.glDisable(Gl.GL_CULL_FACE);
			}
			
		}
		/// <summary>
		/// Restores line width 1, filled polygons and culling unconditionally, whatever the state
		/// was before Bind.
		/// </summary>
		protected virtual void UnBind (int pass) {
			if (Wireframe) {
				Gl.glLineWidth(1);
				Gl.glPolygonMode(Gl.GL_FRONT_AND_BACK, Gl.GL_FILL);
			}
			if (TwoSided) {
				Gl.glEnable(Gl.GL_CULL_FACE);
			}
		}
		/// <summary>
		/// Passes is 1 unless a subclass raises it; CellShadedMaterial sets 2, which draws the same
		/// display list once per pass.
		/// </summary>
		public virtual void Render (IRenderable obj) {
			for (int i=0; i<Passes; ++i) {
				Bind(i);
				obj.ExecuteDisplayList();
				UnBind(i);
			}
        }
	}
    public class TexNameMaterial : MaterialBase
    {
        private Shader shader;

        public Texture Map1;
        string vertPass0 = @"
			void main( void )
			{
				gl_Position = ftransform();
				gl_TexCoord[0] = gl_TextureMatrix[0] * gl_MultiTexCoord0;
			}
		";
        string fragPass0 = @"
			uniform sampler2D map1;

			void main( void )
			{
				gl_FragColor = texture2D(map1, gl_TexCoord[0].xy);
			}	
		";
        public TexNameMaterial()
        {
            shader = ShaderManager.LoadShaderByString("blendmaterial", vertPass0, fragPass0);
        }

		/// <summary>
		/// Map1.Bind gets the same 0 as the map1 sampler uniform, which takes a texture unit
		/// number.
		/// </summary>
		protected override void Bind (int pass) {
			Map1.Bind(0);
			shader.Bind();
			shader.SetUniform("map1", 0);
		}
		protected override void UnBind (int pass) {
			Shader.UnBind();
		}
		/// <summary>
		/// Each material's FreeGL deletes its own program and walks the children itself instead of
		/// calling SceneNode.FreeGL.
		/// </summary>
		public override void FreeGL ()
		{
			shader.DeleteProgram();
			foreach (SceneNode n in Children)
				n.FreeGL();
		}
	}
	public class BlendMaterial : MaterialBase {
		private Shader shader;
		public Texture Map1;
		public Texture Map2;
		public Texture Mask;
		string vertPass0 = @"
			void main( void )
			{
				gl_Position = ftransform();
				gl_TexCoord[0] = gl_MultiTexCoord0;
				gl_TexCoord[1] = gl_MultiTexCoord1;
				gl_TexCoord[2] = gl_MultiTexCoord2;
			}
		";
		/// <summary>
		/// Per channel, color = map1*(1-m) + map2*m, so a mask value of 0.25 gives 75% of map1 and
		/// 25% of map2; alpha is then forced to 1.
		/// </summary>
		string fragPass0 = @"
			uniform sampler2D map1;
			uniform sampler2D map2;
			uniform sampler2D mask;

			void main( void )
			{
				vec4 m = texture2D(mask, gl_TexCoord[2].xy);
				vec4 color = (texture2D(map1, gl_TexCoord[0].xy) * (vec4(1)-m)) + (texture2D(map2, gl_TexCoord[1].xy) * m);
				color.w = 1.0;
				gl_FragColor = color;
			}	
		";
		public BlendMaterial () {
			shader = ShaderManager.LoadShaderByString("blendmaterial", vertPass0, fragPass0);
		}
		/// <summary>
		/// Map1, Map2 and Mask go to units 0, 1 and 2, matching the sampler values set below, and
		/// each uses its own texture coordinate set.
		/// </summary>
		protected override void Bind (int pass) {
			Map1.Bind(0);
			Map2.Bind(1);
			Mask.Bind(2);
			shader.Bind();
			shader.SetUniform("map1", 0);
			shader.SetUniform("map2", 1);
			shader.SetUniform("mask", 2);
		}
		protected override void UnBind (int pass) {
			Shader.UnBind();
		}
		public override void FreeGL ()
		{
			shader.DeleteProgram();
			foreach (SceneNode n in Children)
				n.FreeGL();
		}
	}
	/// <summary>
	/// Two-pass toon material: pass 0 shades through a gradient lookup, and pass 1 draws an
	/// inflated silhouette outline.
	/// </summary>
	public class CellShadedMaterial : MaterialBase {
		public Texture CellGradient;
		private Shader shaderPass0;
		private Shader shaderPass1;
		public Vec4 OutlineColor = new Vec4(0,0,0,1);
		public float lineWidth = 6f;
		public Vec4 CellColor = new Vec4(0,0.7f,0,1);
		/// <summary>
		/// Light direction and normal are taken in eye space from light 0, and gl_Color carries
		/// CellColor, which Bind sets before drawing.
		/// </summary>
		string vertPass0 = @"
		varying vec3 lightDir;
		varying vec3 normal;
		varying vec4 cellColor;
		   
		void main( void )
		{
		   gl_Position = ftransform();

		   vec4 objPos = gl_ModelViewMatrix * gl_Vertex;
		   vec4 lightPos = gl_LightSource[0].position;
		   lightDir = lightPos.xyz - objPos.xyz;
		   normal = gl_NormalMatrix * gl_Normal;
		   cellColor = gl_Color;
		}
	";
		/// <summary>
		/// nDotL runs from -1 facing away to 1 facing the light and becomes the u coordinate into
		/// row v=0 of CellGradient, so the gradient's texels define the shading bands.
		/// </summary>
		string fragPass0 = @"
		uniform sampler2D baseMap;
		varying vec4 cellColor;
		varying vec3 lightDir;
		varying vec3 normal;

		void main( void )
		{
		   vec3 lightDirN = normalize( lightDir );
		   vec3 normalN = normalize( normal );
		   float nDotL = dot( normalN, lightDirN ); 
		   
		   vec4 color = cellColor * texture2D( baseMap, vec2(nDotL, 0.0) );
		 
		   gl_FragColor = ( color );
		}
	";
		/// <summary>
		/// Each vertex moves outward along its object-space normal by scale before projection, so
		/// lineWidth is measured in model units, not pixels.
		/// </summary>
		string vertPass1 = @"
		uniform float scale;
		void main(void)
		{
			vec4 pos = gl_Vertex;
			pos.xyz += gl_Normal * scale;
			gl_Position = gl_ModelViewProjectionMatrix * pos;
		}
	";
		string fragPass1 = @"
		uniform vec4 outlineColor;
		void main(void)
		{
			gl_FragColor = outlineColor;
		}
	";
		public CellShadedMaterial () {
			Passes = 2;
			shaderPass0 = ShaderManager.LoadShaderByString("CellShaderPass0", vertPass0, fragPass0);
			shaderPass1 = ShaderManager.LoadShaderByString("CellShaderPass1", vertPass1, fragPass1);
		}
		public override void FreeGL ()
		{
			shaderPass0.DeleteProgram();
			shaderPass1.DeleteProgram();
			foreach (SceneNode n in Children)
				n.FreeGL();
		}
		protected override void Bind (int pass) {
			switch (pass) {
				case 0:
					Gl.glColor4fv(CellColor.Array());
					shaderPass0.Bind();
					CellGradient.Bind();
					shaderPass0.SetUniform("baseMap", 0);
                break;
				case 1:
					shaderPass1.Bind();
			        // With face culling enabled, culling front faces leaves only the back of the
			        // inflated hull, which shows as a rim around the model drawn in pass 0.
			        Gl.glCullFace(Gl.GL_FRONT);
					shaderPass1.SetUniform("outlineColor", OutlineColor.Array());
					shaderPass1.SetUniform("scale",lineWidth);
				break;
			}
		}
		protected override void UnBind (int pass) {
			switch (pass) {
				case 0:
				// Pass 0 leaves shaderPass0 bound; pass 1's Bind replaces it.
				break;
				case 1:
					// Restores back-face culling for later objects after the outline pass.
					Gl.glCullFace(Gl.GL_BACK);
					Shader.UnBind();
				break;
			}
		}
	}
	public class LightmapMaterial : MaterialBase {
		public string EffectFilename;
		public int Technique;
		public string FallbackMaterial;
		public Texture DiffuseMap;
		public Texture LightMap;
		public int DiffuseChannel;
		public int LightChannel;
		private Shader shader;
		string vertProg = @"
		void main( void )
		{
			gl_Position = ftransform();
			gl_TexCoord[0] = gl_MultiTexCoord0;
			gl_TexCoord[1] = gl_MultiTexCoord1;
		}
	";
		/// <summary>
		/// Modulates per channel: base 0.8 times light 0.5 gives 0.4, and a white lightmap texel
		/// leaves the base color unchanged.
		/// </summary>
		string fragProg = @"
		uniform sampler2D baseMap;
		uniform sampler2D lightMap;

		void main( void )
		{
			vec4 light = texture2D( lightMap, gl_TexCoord[1].xy);
			vec4 base = texture2D( baseMap, gl_TexCoord[0].xy);
			gl_FragColor = base * light;
		}
	";
		public LightmapMaterial () {
			shader = ShaderManager.LoadShaderByString("LightMapper", vertProg, fragProg);
		}
		/// <summary>
		/// Diffuse on unit 0 and lightmap on unit 1 match the baseMap and lightMap sampler values.
		/// </summary>
		protected override void Bind (int pass) {
            shader.Bind();
            LightMap.Bind(1);
            DiffuseMap.Bind(0);
            shader.SetUniform("baseMap", 0);
            shader.SetUniform("lightMap", 1);
		}
		protected override void UnBind (int pass) {
			Shader.UnBind();
		}
		public override void FreeGL ()
		{
			shader.DeleteProgram();
			foreach (SceneNode n in Children)
				n.FreeGL();
		}
	}
	public class StandardMaterial : MaterialBase {
		public Vec4 AmbientColor;
		public Vec4 DiffuseColor;
		public Vec4 SpecularColor;
		public int SpecularLevel;
		public int Glossiness;
		public Vec4 SelfIllumination;
		public Texture DiffuseMap;
		private Shader shader;
		string vertProg = @"
		varying vec3 viewDirection;
		varying vec3 lightDirection;
		varying vec3 normal;
		varying vec4 ambientGlobal;
		   
		void main( void )
		{
			gl_Position = ftransform();
			gl_TexCoord[0] = gl_MultiTexCoord0;
			vec4 objectPosition = gl_ModelViewMatrix * gl_Vertex;
			viewDirection = -objectPosition.xyz;
			vec4 lightPosition = gl_LightSource[0].position;
			lightDirection = lightPosition.xyz - objectPosition.xyz;
			normal = gl_NormalMatrix * gl_Normal;
			ambientGlobal = gl_LightModel.ambient * gl_FrontMaterial.ambient;
		}
	";
		/// <summary>
		/// Ambient is always added; with lit set, diffuse is base times light 0 diffuse times
		/// clamped nDotL, plus a Phong specular term, and otherwise the base color is used unlit.
		/// </summary>
		string fragProg = @"
		uniform sampler2D diffuseMap;
		uniform bool textured;
		uniform bool lit;

		varying vec3 viewDirection;
		varying vec3 lightDirection;
		varying vec3 normal;
		varying vec4 ambientGlobal;

		void main( void )
		{
			vec3 lightDirectionN = normalize(lightDirection);
			vec3 normalN = normalize(normal);
			float nDotL = max(0.0, dot( normalN, lightDirectionN));

			vec4 color = ambientGlobal;
		
			vec4 baseColor;
			if (textured)
				baseColor = texture2D(diffuseMap, gl_TexCoord[0].xy);
			else
				baseColor = gl_FrontMaterial.diffuse;

			vec4 totalAmbient = vec4(0, 0, 0, 0); 
			vec4 totalDiffuse = vec4(0, 0, 0, 0);
			vec4 totalSpecular = vec4(0, 0, 0, 0);
			if (lit) {
				vec3 reflection = reflect(-lightDirectionN, normalN);
				vec3 viewDirectionN = normalize(viewDirection);
				float rDotV = max(0.0, dot(reflection, viewDirectionN));

				totalDiffuse = baseColor * gl_LightSource[0].diffuse * nDotL;
				totalSpecular = gl_FrontMaterial.specular * gl_LightSource[0].specular * (pow(rDotV, gl_FrontMaterial.shininess));
			} else {
				totalDiffuse = baseColor;
			}
			color += (totalDiffuse + totalSpecular);

			gl_FragColor = color;
		}
	";
		public StandardMaterial () {
			shader = ShaderManager.LoadShaderByString("StandardMaterialShader", vertProg, fragProg);
		}
		protected override void Bind (int pass) {
			Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_AMBIENT, AmbientColor.Array());
			Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_DIFFUSE, DiffuseColor.Array());
			// SpecularLevel is scaled by 1/128, so a level of 64 halves SpecularColor.
			Vec4 specular = SpecularColor * ((float)SpecularLevel/(float)128);
			Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_SPECULAR, specular.Array());
			// Glossiness 0 to 100 maps to shininess 0 to 128, so 50 gives 64, which the shader
			// uses as the specular exponent.
			Gl.glMaterialf(Gl.GL_FRONT, Gl.GL_SHININESS, (float)Glossiness*128/100);
			Gl.glMaterialfv(Gl.GL_FRONT, Gl.GL_EMISSION, SelfIllumination.Array());
			shader.Bind();
			// A nonzero textured flag picks the texture2D branch of the fragment shader; with no
			// DiffuseMap it uses gl_FrontMaterial.diffuse, set above from DiffuseColor.
			if (DiffuseMap != null) {
				shader.SetUniform("textured", 666);
				Gl.glActiveTextureARB(Gl.GL_TEXTURE0);
				DiffuseMap.Bind();
			} else {
				shader.SetUniform("textured", 0);
			}
			if (Owner.ContainsLights) {
				shader.SetUniform("lit", 666);
			} else {
				shader.SetUniform("lit", 0);
			}
            shader.SetUniform("diffuseMap", 0);
			// Calling base last applies Wireframe and TwoSided after the shader is bound.
			base.Bind(pass);
		}
		protected override void UnBind (int pass) {
			base.UnBind(pass);
			Shader.UnBind();
		}
		public override void FreeGL ()
		{
			shader.DeleteProgram();
			foreach (SceneNode n in Children)
				n.FreeGL();
		}
    }
	public class DefaultMaterial : MaterialBase {
		private Shader shader;
		/// <summary>
		/// Division binds before addition, so each color component is the normal plus 0.5; a normal
		/// of (0,0,1) gives (0.5,0.5,1.5).
		/// </summary>
		string vertProg = @"
		varying vec4 Normal;

		void main( void )
		{
			gl_Position = ftransform();
			Normal = vec4(gl_Normal.xyz, 0.0) + vec4(1.0) / vec4(2.0);
		}
	";

		string fragProg = @"
		varying vec4 Normal;

		void main( void )
		{
			vec4 color = vec4( 0.0, 0.0, 0.0, 1.0 );
			color.xyz = Normal.xyz;
			gl_FragColor = color;
		}
	";

		public DefaultMaterial () {
			shader = ShaderManager.LoadShaderByString("ShowNormals", vertProg, fragProg);
		}
		protected override void Bind (int pass) {
			shader.Bind();
		}
		protected override void UnBind (int pass) {
			Shader.UnBind();
		}
		public override void FreeGL ()
		{
			shader.DeleteProgram();
			foreach (SceneNode n in Children)
				n.FreeGL();
		}
	}
}
