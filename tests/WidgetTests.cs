using System;
using System.Drawing;
using Talnetec.Glue;
using Talnetec.Glue.Math3d;
using Talnetec.Glue.Widgets;
using Talnetec.Video;
using Tao.OpenGl;
using Xunit;

namespace Talnetec.Tests
{
	/// <summary>
	/// The overlay driven through Core.Application by Mouse events as a driver raises them: y is
	/// counted from the bottom of the 256x256 window; positions below are from its top left.
	/// </summary>
	public class WidgetTests
	{
		private static void move(float x, float y)
		{
			Mouse.MouseMovementEvent(null, new Mouse.MouseMovementEventArgs(x, 256 - y, 0, 0));
		}

		private static void press(float x, float y)
		{
			move(x, y);
			Mouse.MouseButtonDownEvent(null, new Mouse.MouseButtonEventArgs(Mouse.MouseButtons.Left) { Up = false });
		}

		private static void release(float x, float y)
		{
			move(x, y);
			Mouse.MouseButtonUpEvent(null, new Mouse.MouseButtonEventArgs(Mouse.MouseButtons.Left) { Up = true });
		}

		/// <summary>
		/// A 150x120 window at (20, 20) on the overlay, shown, with the test's widgets in it.
		/// </summary>
		private static void withWindow(Action<Window> test)
		{
			Engine.Run(() => {
				Window window = new Window(Core.RootWidget);
				window.Position = new Vec2(20, 20);
				window.Size = new Vec2(150, 120);
				try
				{
					test(window);
				}
				finally
				{
					Core.RootWidget.RemoveChild(window);
					Core.RootWidget.Visible = false;
				}
			});
		}

		[Fact]
		public void ButtonClicksOnlyWhenReleasedOverIt()
		{
			withWindow(window => {
				// The button's top left is at window + frame (1, 21) + (10, 10) = (31, 51).
				Button button = new Button(window);
				button.Position = new Vec2(10, 10);
				int pressed = 0, released = 0, clicked = 0;
				button.PressedEvent += (s, e) => pressed++;
				button.ReleasedEvent += (s, e) => released++;
				button.ClickedEvent += (s, e) => clicked++;
				Core.RootWidget.Visible = true;

				press(40, 55);
				release(45, 60);
				Assert.Equal(new[] { 1, 1, 1 }, new[] { pressed, released, clicked });

				press(40, 55);
				release(240, 240);
				Assert.Equal(new[] { 2, 2, 1 }, new[] { pressed, released, clicked });

				press(10, 200);
				release(40, 55);
				Assert.Equal(new[] { 2, 2, 1 }, new[] { pressed, released, clicked });

				// A press outside the button goes on to its children: one placed below it.
				Button inner = new Button(button);
				inner.Position = new Vec2(0, 30);
				int innerPressed = 0;
				inner.PressedEvent += (s, e) => innerPressed++;
				Core.RootWidget.Visible = true;
				press(40, 85);
				release(40, 85);
				Assert.Equal(1, innerPressed);
			});
		}

		[Fact]
		public void CheckButtonToggles()
		{
			withWindow(window => {
				CheckButton check = new CheckButton(window);
				Core.RootWidget.Visible = true;
				press(40, 45);
				release(40, 45);
				Assert.True(check.Checked);
				press(40, 45);
				release(40, 45);
				Assert.False(check.Checked);
			});
		}

		[Fact]
		public void DraggingTheTitleMovesTheWindow()
		{
			withWindow(window => {
				Core.RootWidget.Visible = true;
				press(60, 25);
				move(100, 65);
				move(110, 70);
				release(110, 70);
				Assert.Equal(70, window.Position.X);
				Assert.Equal(65, window.Position.Y);
				// Away from the title nothing moves.
				press(100, 150);
				move(10, 10);
				release(10, 10);
				Assert.Equal(70, window.Position.X);
			});
		}

		[Fact]
		public void DraggingTheResizerResizes()
		{
			withWindow(window => {
				Core.RootWidget.Visible = true;
				// The 20x20 resizer sits in the corner, at window + (129, 99).
				press(159, 129);
				move(189, 149);
				Assert.Equal(179, window.Size.X);
				Assert.Equal(139, window.Size.Y);
				// Never below twice the resizer's size.
				move(30, 30);
				release(30, 30);
				Assert.Equal(179, window.Size.X);
				Assert.Equal(139, window.Size.Y);
			});
		}

		[Fact]
		public void TextureWidgetWithoutTextureDrawsMagenta()
		{
			Engine.Run(() => {
				TextureWidget widget = new TextureWidget(Core.RootWidget);
				try
				{
					widget.Position = new Vec2(100, 100);
					widget.Size = new Vec2(50, 50);
					Core.RootWidget.Visible = true;
					Core.Application.RunIteration();
					Engine.IsColour(Color.FromArgb(255, 128, 255), 125, 256 - 125);
				}
				finally
				{
					Core.RootWidget.RemoveChild(widget);
					Core.RootWidget.Visible = false;
				}
			});
		}

		[Fact]
		public void TextLabelDrawsItsText()
		{
			Engine.Run(() => {
				TextLabel label = new TextLabel(Core.RootWidget);
				try
				{
					Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
					label.Text = "";
					Core.RootWidget.Visible = true;
					Core.Application.RunIteration();
					Assert.Equal(0, Engine.BrightPixels());
					label.Text = "WWWWWWWWWW";
					Core.Application.RunIteration();
					Assert.True(Engine.BrightPixels() > 30, "the text shows");
				}
				finally
				{
					Core.RootWidget.RemoveChild(label);
					Core.RootWidget.Visible = false;
				}
			});
		}
	}
}
