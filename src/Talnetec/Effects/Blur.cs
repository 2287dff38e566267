/*
 * Reads the bound texture back from OpenGL, blends each pixel toward its left and upper neighbours
 * in one in-place pass, and uploads the result to that texture. Both weights come from expression
 * parsers given the timer as variable 0. The pixel buffer is kept between calls and replaced only
 * when too small.
 */
using System;

namespace Talnetec.Effects {

  public class Blur : Glue.Effect {
    // member variables
    [Talnetec.Glue.Parameter]
    public Glue.Texture texture;
    [Talnetec.Glue.Parameter]
    public float timer;
    [Talnetec.Glue.Parameter]
    public Glue.Parser lengthX = new Glue.Parser("1"), lengthY = new Glue.Parser("1");

    uint[] data = new uint[512 * 512];

    public override object Draw() {

      // set parameters
      lengthX.SetVar(0, timer);
      lengthY.SetVar(0, timer);

      texture.Bind();

      int[] width = new int[1], height = new int[1];

      Tao.OpenGl.Gl.glGetTexLevelParameteriv(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0, Tao.OpenGl.Gl.GL_TEXTURE_WIDTH, width);
      Tao.OpenGl.Gl.glGetTexLevelParameteriv(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0, Tao.OpenGl.Gl.GL_TEXTURE_HEIGHT, height);

      // The buffer grows to hold the whole texture.
      if (data.Length < width[0] * height[0]) data = new uint[width[0] * height[0]];

      Tao.OpenGl.Gl.glGetTexImage(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0, Tao.OpenGl.Gl.GL_RGBA, Tao.OpenGl.Gl.GL_UNSIGNED_INT_8_8_8_8, data);

      // Weights are in 256ths: 256 takes the neighbour fully, 128 gives the midpoint, and the
      // default 1 barely changes anything.
      int X = Convert.ToInt16(lengthX.Calculate()), Y = Convert.ToInt32(lengthY.Calculate());



      // The pre-increment first lands on row 1, column 1; row 0 and column 0 stay unchanged, and
      // already blended pixels feed later ones.
      int pos = width[0];
      for (int i = 1; i < height[0]; i++) {
        for (int j = 1; j < width[0]; j++) {
          pos++;
          // Masking leaves a free byte above each channel, so one multiply and shift blends two
          // channels.
          uint rgba1X = data[pos-1] & 0x00FF00FF;
          uint rgba2X = data[pos] & 0x00FF00FF;
          uint rgba3X = data[pos-width[0]] & 0x00FF00FF;

          uint rgba1Y = (data[pos-1] & 0xFF00FF00) >> 8;
          uint rgba2Y = (data[pos] & 0xFF00FF00) >> 8;
          uint rgba3Y = (data[pos-width[0]] & 0xFF00FF00) >> 8;


          uint tempX = (uint)(((rgba1X-rgba2X) * X >> 8) + rgba2X) & 0x00FF00FF;
          uint tempY = (uint)(((rgba1Y-rgba2Y) * X >> 8) + rgba2Y) & 0x00FF00FF;
          uint realtempX = (uint)(((tempX-rgba3X) * Y >> 8) + rgba3X) & 0x00FF00FF;
          uint realtempY = (uint)(((tempY-rgba3Y) * Y >> 8) + rgba3Y) & 0x00FF00FF;

          data[pos] = realtempX | (realtempY << 8);

        }
        // Skips column 0 of the next row.
        pos++;
      }


      Tao.OpenGl.Gl.glTexImage2D(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0, Tao.OpenGl.Gl.GL_RGBA, width[0], height[0], 0, Tao.OpenGl.Gl.GL_RGBA, Tao.OpenGl.Gl.GL_UNSIGNED_INT_8_8_8_8, data);

      return 0;

    }
  }
}
