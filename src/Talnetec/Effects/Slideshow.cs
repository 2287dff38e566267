/*
 * Draws one of up to nine textures as a square quad, choosing the slide from an expression that is
 * fed the timer, and with the "blend" transition fades the following slide over it. Draw counts
 * the set texture slots, scales the expression result by that count and wraps it, then getTexture
 * maps the whole part to a slot. Slots are used from texture1 upward, so textures should fill the
 * first slots without gaps.
 */
using System;
using Talnetec.Glue;
using Talnetec.Glue.Log;
using global::Tao.OpenGl;

namespace Talnetec.Effects
{

	public class Slideshow : Effect {
		
		private Logger console = Logger.GetLogger("Slideshow");
		
		[Parameter]
		public Texture texture1;
		
		[Parameter]
		public Texture texture2;
		
		[Parameter]
		public Texture texture3;
		
		[Parameter]
		public Texture texture4;
		
		[Parameter]
		public Texture texture5;
		
		[Parameter]
		public Texture texture6;
		
		[Parameter]
		public Texture texture7;
		
		[Parameter]
		public Texture texture8;
		
		[Parameter]
		public Texture texture9;
		
		[Parameter(Strings = new string[] {"plain", "blend"})]
		public string transition = "blend";
		
		[Parameter]
		public Parser index = new Parser("0.9");
		
		[Parameter]
		public float timer;
		
		
		
		/// <summary>
		/// Truncates the index toward zero and maps 1 to 9 to the matching field; any other value
		/// throws.
		/// </summary>
		private Texture getTexture(double index)
		{
			switch ((int)index)
			{
				case 1:
					return this.texture1;
				case 2:
					return this.texture2;
				case 3:
					return this.texture3;
				case 4:
					return this.texture4;
				case 5:
					return this.texture5;
				case 6:
					return this.texture6;
				case 7:
					return this.texture7;
				case 8:
					return this.texture8;
				case 9:
					return this.texture9;
			}
			throw new Error("gettexture index out of range, this is impossible to do. add the developer or the compiler builder guy to the people to kill list (requested index was [" + index + "])");
		}

		private void drawSquare()
		{
			// draws a square
			Gl.glBegin(Gl.GL_QUADS);
			// The quad spans -1 to 1 on both axes, with texture coordinate (0,0) at the top-left
			// corner.
			Gl.glTexCoord2d(0.0, 0.0);
			Gl.glVertex2d(-1, 1);
			
			Gl.glTexCoord2d(1.0, 0.0);
			Gl.glVertex2d(1, 1);
			
			Gl.glTexCoord2d(1.0, 1.0);
			Gl.glVertex2d(1, -1);
			
			Gl.glTexCoord2d(0.0, 1.0);
			Gl.glVertex2d(-1, -1);
			
			Gl.glEnd();
		}

		public override object Draw()
		{
			float textureCount = 0;
			if (this.texture1 != null)
			{
				textureCount++;
			}
			if (this.texture2 != null)
			{
				textureCount++;
			}
			if (this.texture3 != null)
			{
				textureCount++;
			}
			if (this.texture4 != null)
			{
				textureCount++;
			}
			if (this.texture5 != null)
			{
				textureCount++;
			}
			if (this.texture6 != null)
			{
				textureCount++;
			}
			if (this.texture7 != null)
			{
				textureCount++;
			}
			if (this.texture8 != null)
			{
				textureCount++;
			}
			if (this.texture9 != null)
			{
				textureCount++;
			}
			
			// Exposes the timer as variable 0 to the index expression.
			this.index.SetVar(0, this.timer);
			
			
			// reset the matrix to identity
			Gl.glPushMatrix();
			// The push comes first so the pop at the end restores the caller's matrix.
			Gl.glLoadIdentity();
			Gl.glEnable(Gl.GL_TEXTURE_2D);
			// Abs makes negative results step forward; with no textures set, the modulo by zero
			// yields NaN.
			double tindex = Math.Abs(this.index.Calculate() * textureCount);
			tindex = tindex % textureCount;
			// Example: result 0.9 with 3 textures gives 2.7, so slot 3 is drawn.
			double currentIndex = Math.Floor(tindex);

			Texture current = getTexture(currentIndex+1);
			current.Bind();
			Gl.glColor4d(1,1,1,1);
			drawSquare();
			switch (this.transition)
			{
				case "plain":
					
					break;
				case "blend":
					Gl.glEnable(Gl.GL_BLEND);
					Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
					// Wraps past the last slot; for 2.7 with 3 textures this gives slot 1.
					double nextIndex = Math.Floor((tindex+1)%textureCount)+1;
					Texture next = getTexture(nextIndex);
					next.Bind();
					// Alpha is the fractional part, so for 2.7 the next slide covers at 0.7
					// opacity.
					Gl.glColor4d(1,1,1,tindex - (Math.Floor(tindex)));
					drawSquare();
					break;
				default:
					throw new Error("you can not do : "+this.transition+" as a transition");
			}
			// restore the previous matrix
			Gl.glPopMatrix();
			return 0;
		}
		
	}

}
