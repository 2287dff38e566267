/*
 * A movable window built from three parts: a title label, a frame for content and a resizer in the
 * bottom-right corner. AddChild and RemoveChild are redirected to the frame, so content goes below
 * the title, while the window's own parts are added with base.AddChild. Dragging the title with
 * button 1 moves the window.
 */
using Talnetec.Glue.Math3d;

namespace Talnetec.Glue.Widgets
{
	public class Window : Widget
	{
		public string Title
		{
			get { return title.Text; }
			set { title.Text = value; }
		}
		private bool dragging;
		private Vec2 dragPos;
		/// <summary>
		/// Field initializers run before the constructor, so the parts already exist when the
		/// constructor attaches them.
		/// </summary>
		private TextLabel title = new TextLabel();
		private Widget frame = new Widget();
		private Resizer resizer = new Resizer();

		public Window(Widget parent)
		: base(parent)
		{
			base.AddChild(title);

			title.Name            = "WindowTitle";
			title.Text            = "Window " + Name;
			title.Position        = new Vec2(1.0f, 1.0f);
			title.Style.BackgroundColor = title.Style.BackgroundLight;
			title.Style.FontSize  = 14.0f;
			title.DrawBackground  = true;

			base.AddChild(frame);

			// The frame starts one unit below the title's height, which is 20 units with the
			// default label size.
			frame.Position = new Vec2(1.0f, title.Size.Y + 1);
			frame.Name = "WindowFrame";

			frame.DrawBackground = true;

			DrawBorder = true;

			base.AddChild(resizer);
		}

		public override void OnMouseButtonDown(Vec2 pos, MouseButtonState state)
		{
			if(!Visible) return;

			base.OnMouseButtonDown(pos, state);

			// The test uses the title's area in window coordinates, so only a press on the title
			// bar starts a drag.
			if(state.Button1Down && title.ParentArea.Hit(pos))
			{
				dragPos = pos;
				dragging = true;
			}
		}

		public override void OnMouseButtonUp(Vec2 pos, MouseButtonState state)
		{
			if(!Visible) return;

			base.OnMouseButtonUp(pos, state);

			if(!state.Button1Down && dragging)
			{
				dragging = false;
				FadeOutStart();
			}
		}

		public override void OnMouseMove(Vec2 pos, MouseButtonState state)
		{
			if(!Visible) return;

			base.OnMouseMove(pos, state); // propagate to children

			if(dragging)
			{
				// The window moves by the offset between the current pointer and the point where
				// it was pressed.
				Position = Position + pos - dragPos;
			}
		}

		public override void Render()
		{
			if(!Visible) return;

			// force border to fade out if window isn't being dragged
			if(dragging) Style.BorderColor = Style.BorderColorLight;
			else Style.BorderColor = FadeOutColor();

			base.Render();
		}

		public override void OnResize()
		{
			title.Size = new Vec2(Size.X - 2, 20);

			Vec2 topRight = new Vec2(1.0f, 1.0f);
			// For a 200x150 window with a title 20 high, the frame sits at (1,21) with size
			// (198,128), and the 20x20 resizer goes to (179,129).
			frame.Size             = Size - frame.Position - topRight;
			resizer.Position       = Size - resizer.Size - topRight;
		}

		public override void AddChild(Widget widget)
		{
			frame.AddChild(widget);
		}

		public override void RemoveChild(Widget widget)
		{
			frame.RemoveChild(widget);
		}
	}
}
