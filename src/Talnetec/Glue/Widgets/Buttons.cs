/*
 * Button is a widget with a child text label, and it reports press, release and click through
 * events. A click fires only when button 1 goes down over the button and comes up again over it,
 * and the click also starts the fade-out. CheckButton flips Checked on each click and draws only
 * its background and border.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Talnetec.Glue.Widgets;
using Talnetec.Glue.Math3d;
using Tao.OpenGl;

namespace Talnetec.Glue.Widgets
{
	// user clicks buttons to issue commands
	//    -- Button, Clicked
	//    -- CheckButton, Toggle

	// sets Button values
	public class Button : Widget
	{
		public delegate void ButtonEventHandler(object sender, System.EventArgs args);

		public event ButtonEventHandler ClickedEvent;
		public event ButtonEventHandler PressedEvent;
		public event ButtonEventHandler ReleasedEvent;

		protected bool pressed;

		protected TextLabel textLabel;

		public string Text
		{
			set { textLabel.Text = value; }
		}

		public Button(Widget parent)
		: base(parent)
		{
			textLabel = new TextLabel(this);

			textLabel.Position = new Vec2(1.0f, 1.0f);

			// Subscribing dummyHandler keeps every event non-null, so raising the events below
			// without a null check does not throw.
			ClickedEvent += dummyHandler;
			PressedEvent += dummyHandler;
			ReleasedEvent += dummyHandler;

			DrawBackground = true;
			DrawBorder = true;

			Size = Style.LabelSize;
		}

		public override void Render()
		{
			if(!Visible) return;

			// A pressed button shows the light background. Otherwise FadeOutColor picks the colour
			// between light and dark.
			if(pressed) Style.BackgroundColor = Style.BackgroundLight;
			else 		Style.BackgroundColor = FadeOutColor(Style.BackgroundLight, Style.BackgroundDark);

			base.Render();
		}

		public override void OnMouseButtonDown(Vec2 pos, MouseButtonState state)
		{
			if(!Visible) return;

			// Only button 1 inside the local area starts a press, and any other press is passed on
			// to base.
			if(state.Button1Down && LocalArea.Hit(pos))
			{
				pressed = true;
				PressedEvent(this, new System.EventArgs());
			}

			else base.OnMouseButtonDown(pos, state);
		}

		public override void OnMouseButtonUp(Vec2 pos, MouseButtonState state)
		{
			if(!Visible) return;

			// Releasing anywhere ends the press and fires ReleasedEvent, but ClickedEvent fires
			// only when the pointer is still over the button. Unlike a press, a release is not
			// passed to base.
			if(!state.Button1Down && pressed)
			{
				pressed = false;
				ReleasedEvent(this, new System.EventArgs());

				if(LocalArea.Hit(pos))
				{
					ClickedEvent(this, new System.EventArgs());
					FadeOutStart();
				}
			}
		}

		public override void OnResize()
		{
			// The label is inset by one unit on every side to match its position of (1,1), so a
			// 128x20 button gets a 126x18 label.
			textLabel.Size = new Vec2(Size.X - 2.0f, Size.Y - 2.0f);
		}
	}

	// non momentar toggle button
	public class CheckButton : Button
	{
		protected bool check;

		public bool Checked
		{
			get { return check; }
			set { check = value; }
		}

		public CheckButton(Widget parent)
		: base(parent)
		{
			// The toggle hooks into ClickedEvent, so it flips only after a complete click, not on
			// press.
			ClickedEvent += handleClick;
		}

		private void handleClick(object sender, System.EventArgs args)
		{
			check = !check;
		}

		public override void Render()
		{
			if(!Visible) return;

			if(check) Style.BackgroundColor = Style.BackgroundLight;
			else 	  Style.BackgroundColor = FadeOutColor(Style.BackgroundLight, Style.BackgroundDark);

			// ignore inherited drawing
			Gl.glPushMatrix();
				if(parent != null) Gl.glTranslatef(parent.ScreenPosition.X, parent.ScreenPosition.Y, 0);

				RenderBackground();
				RenderBorder();

			Gl.glPopMatrix();
		}
	}
}
