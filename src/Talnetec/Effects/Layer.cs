/*
 * Draws one textured quad whose size, rotation, position, texture window and opacity come from
 * expressions evaluated against the timer parameter. Draw first stores the timer in each
 * expression's variable slot 0, then builds a fresh transform inside a pushed matrix, chooses a
 * blend mode from the type string, sets the colour alpha, binds the texture and emits the quad.
 */
using Tao.OpenGl;

using Talnetec.Glue;
using Talnetec.Glue.Log;

namespace Talnetec.Effects
{
	public class Layer : Effect
	{
		Logger console = Logger.GetLogger("mesh");

		[ Parameter ] public Texture texture;

		[ Parameter ] public float timer;

		[ Parameter ] public Parser width = Parser1;
		[ Parameter ] public Parser height = Parser1;

		[ Parameter ] public Parser x = Parser0;
		[ Parameter ] public Parser y = Parser0;

		[ Parameter ] public Parser u = Parser0;
		[ Parameter ] public Parser v = Parser0;

		[ Parameter ] public Parser rotateX = Parser0;
		[ Parameter ] public Parser rotateY = Parser0;
		[ Parameter ] public Parser rotateZ = Parser0;

		[ Parameter ] public Parser uScale = Parser1;
		[ Parameter ] public Parser vScale = Parser1;

		[ Parameter( Strings = new string[]{ "blend", "add", "mul" }
		           )] public string type = "blend";

		[ Parameter ] public Parser alpha = new Parser("0.9");

		public Layer()
		{
			console.WriteLine("Layer constructor called");
		}

		~Layer()
		{
			console.WriteLine("deinit called");
		}

		public override object Draw()
		{	
			// Every expression gets the current timer before any Calculate call below, so all
			// values in one frame use the same time.
			width.SetVar (0, timer);
			height.SetVar (0, timer);
			x.SetVar (0, timer);
			y.SetVar (0, timer);
			u.SetVar (0, timer);
			v.SetVar (0, timer);
			uScale.SetVar (0, timer);
			vScale.SetVar (0, timer);
			alpha.SetVar (0, timer);
			rotateX.SetVar (0, timer);
			rotateY.SetVar (0, timer);
			rotateZ.SetVar (0, timer);
	
			Gl.glPushMatrix();
			{
				// Loading identity discards the caller's modelview transform for this quad;
				// glPopMatrix restores it afterwards.
				Gl.glLoadIdentity();
				
				Gl.glScaled(width.Calculate(), height.Calculate(), 1);
				
				Gl.glRotated(rotateX.Calculate(), 1,0,0);
				Gl.glRotated(rotateY.Calculate(), 0,1,0);
				Gl.glRotated(rotateZ.Calculate(), 0,0,1);
				
				// OpenGL applies these in reverse order, so vertices are translated, then rotated,
				// then scaled: with x=0.5 and width=2, vertex x=1 becomes 1.5, then 3.
				Gl.glTranslated(x.Calculate(), y.Calculate(), 0);
				
				Gl.glEnable(Gl.GL_BLEND);

				switch (type)
				{
					case "sub":
						Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
						Gl.glBlendEquation(Gl.GL_FUNC_SUBTRACT);
			            		break;
					case "rsub":
						Gl.glBlendFunc(Gl.GL_ONE, Gl.GL_ONE);
						Gl.glBlendEquation(Gl.GL_FUNC_REVERSE_SUBTRACT);
			            		break;
					case "add": 
			            		Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE);
			            		break;
			        		case "mul": 
			            		Gl.glBlendFunc(Gl.GL_ZERO, Gl.GL_SRC_COLOR);
			            		break;
			        		case "blend": 
			            		Gl.glBlendFunc (Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
			            		break;

			        		// Any type string other than the five cases above throws.
			        		default: throw( new Error("you can't do : " + type) );
					  
			    		}
			    
				// A null alpha expression falls back to a fixed opacity of 0.9.
				if (alpha != null)
				{
					Gl.glColor4d(1,1,1, alpha.Calculate());
				}
				else
				{
					Gl.glColor4d(1,1,1,0.9);
				}
				
				double cu,cv,cw,ch;
				
				cu = u.Calculate();
				cv = v.Calculate();
				cw = uScale.Calculate();
				ch = vScale.Calculate();
				
				texture.Bind();
				Gl.glEnable(Gl.GL_TEXTURE_2D);
				Gl.glBegin( Gl.GL_QUADS );
				{
					// u and v set the texture window's corner, and uScale and vScale set its size.
					// With u=0.25 and uScale=0.5, the left edge samples 0.25 and the right edge
					// samples 0.75.
					Gl.glTexCoord2d(cu,cv); Gl.glVertex2d(-1,  1);
					Gl.glTexCoord2d(cw+cu,cv); Gl.glVertex2d( 1,  1);
					Gl.glTexCoord2d(cw+cu,ch+cv); Gl.glVertex2d( 1, -1);
					Gl.glTexCoord2d(cu,ch+cv); Gl.glVertex2d(-1, -1);
				}
				Gl.glEnd();
			}
			Gl.glPopMatrix();
			return 0;
			
		}
	}
}
