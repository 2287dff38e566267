/*
 * Sets the default look of widgets: RGBA colours as Vec4 in the range 0 to 1, fade durations in
 * milliseconds, a font and a default label size. BackgroundColor and BorderColor are working
 * colours that Button, CheckButton and Window overwrite every frame from the light and dark
 * variants.
 */
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Log;

namespace Talnetec.Glue.Widgets
{
	public class BaseStyle
	{
		public Vec4 BackgroundLight    = new Vec4(0.4f, 0.4f, 0.5f, 0.8f);
		public Vec4 BackgroundDark     = new Vec4(0.2f, 0.2f, 0.3f, 0.8f);
		public Vec4 BackgroundColor    = new Vec4(0.2f, 0.2f, 0.3f, 0.8f);

		public Vec4 TextColor          = new Vec4(0.9f, 0.9f, 0.9f, 1.0f);

		public Vec4 BorderColorDark    = new Vec4(0.3f, 0.3f, 0.4f, 1.0f);
		public Vec4 BorderColorLight   = new Vec4(0.6f, 0.6f, 0.7f, 1.0f);
		public Vec4 BorderColor        = new Vec4(0.3f, 0.3f, 0.4f, 1.0f);

		public float FadeOutDuration   = 300.0f; // ms
		public float FadeInDuration    = 500.0f; // ms

		// labels
		public string FontFamily = "Courier New";
		public float  FontSize   = 9.0f;

		public Vec2 LabelSize = new Vec2(128, 20); // size of textlabel (default width 128, default text height 16)
	}
}
