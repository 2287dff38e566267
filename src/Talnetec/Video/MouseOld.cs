/*
 * Relays mouse movement and button presses from input code to subscribers through three static
 * events. Input code calls MouseMovementEvent, MouseButtonDownEvent or MouseButtonUpEvent with its
 * own sender and argument object. Each method passes both unchanged to the handlers stored in the
 * matching private delegate field, and does nothing when no handler is registered. Subscribing and
 * unsubscribing go through custom accessors that lock on the Mouse type.
 */
using System;

namespace Talnetec.Video
{
	public static class Mouse
	{
		#region Nested type: MouseButtonEventArgs

		public class MouseButtonEventArgs : EventArgs
		{
			public MouseButtons Button;
			/// <summary>
			/// Up is not set by either constructor, so it stays false unless the caller assigns it.
			/// </summary>
			public bool Up;

			public MouseButtonEventArgs() {}

			public MouseButtonEventArgs(MouseButtons buttons)
			{
				Button = buttons;
			}

			public override string ToString()
			{
				return "(buttons = " + Button + ")";
			}
		} ;

		#endregion

		#region Nested type: MouseMovementEventArgs

		public class MouseMovementEventArgs : EventArgs
		{
			public float X;
			public float Y;
			/// <summary>
			/// DX and DY are kept apart from the X, Y position, and the four-value constructor
			/// takes position first, then the deltas.
			/// </summary>
			public float DX;
			public float DY;

			public MouseMovementEventArgs() {}

			public MouseMovementEventArgs(float x, float y, float dx, float dy)
			{
				DX = dx;
				DY = dy;
				X = x;
				Y = y;
			}

			public override string ToString()
			{
				return "(dx = " + DX + ",dy = " + DY + ",x = " + X + ",y = " + Y + ")";
			}
		} ;

		#endregion

		#region delegates

		public delegate void MouseButtonDownEventHandler(object sender, MouseButtonEventArgs e);

		public delegate void MouseButtonUpEventHandler(object sender, MouseButtonEventArgs e);

		public delegate void MouseMovementEventHandler(object sender, MouseMovementEventArgs e);

		#endregion

		#region enum

		[Flags]
		public enum MouseButtons
		{
			Left = 1,
			Middle = 2,
			Right = 4,
			WheelUp = 8,
			WheelDown = 16,
			/// <summary>
			/// All combines Left, Middle and Right into the value 7 and leaves out both wheel
			/// flags, so buttons &amp; All drops WheelUp and WheelDown.
			/// </summary>
			All = Left | Right | Middle
		}

		#endregion

		#region events

		private static MouseMovementEventHandler MMe;
		private static MouseButtonDownEventHandler BDe;
		private static MouseButtonUpEventHandler BUe;

		public static event MouseMovementEventHandler MouseMovement
		{
			add
			{
				lock (typeof (Mouse))
				{
					MMe += value;
				}
			}
			remove
			{
				lock (typeof (Mouse))
				{
					MMe -= value;
				}
			}
		}

		public static event MouseButtonDownEventHandler MouseButtonDown
		{
			add
			{
				lock (typeof (Mouse))
				{
					BDe += value;
				}
			}
			remove
			{
				lock (typeof (Mouse))
				{
					BDe -= value;
				}
			}
		}

		public static event MouseButtonUpEventHandler MouseButtonUp
		{
			add
			{
				lock (typeof (Mouse))
				{
					BUe += value;
				}
			}
			remove
			{
				lock (typeof (Mouse))
				{
					BUe -= value;
				}
			}
		}

		#endregion

		public static void MouseMovementEvent(object sender, MouseMovementEventArgs args)
		{
			if (MMe != null)
			{
				MMe(sender, args);
			}
		}

		public static void MouseButtonDownEvent(object sender, MouseButtonEventArgs args)
		{
			if (BDe != null)
			{
				BDe(sender, args);
			}
		}

		public static void MouseButtonUpEvent(object sender, MouseButtonEventArgs args)
		{
			if (BUe != null)
			{
				BUe(sender, args);
			}
		}
	}
}
