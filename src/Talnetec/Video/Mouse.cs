using System;

namespace Talnetec.Video
{
    /// <summary>
    /// Static relay for mouse input: a driver calls the wrapper methods and subscribers receive the
    /// events.
    /// </summary>
    public static class Mouse
    {
        #region MouseEvents


        /// <summary>
        /// Mouse event wrapper for KeyBoard classes
        /// </summary>
        public delegate void MouseMovementEventHandler(object sender, MouseMovementEventArgs e);

        /// <summary>
        /// Mouse event wrapper for KeyBoard classes
        /// </summary>
        public delegate void MouseButtonDownEventHandler(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// Mouse event wrapper for KeyBoard classes
        /// </summary>
        public delegate void MouseButtonUpEventHandler(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// Position and per-event movement delta; units and origin come from whichever driver
        /// raises the event.
        /// </summary>
        public class MouseMovementEventArgs : System.EventArgs
        {
            public float X;
            public float Y;
            public float DX;
            public float DY;

            public MouseMovementEventArgs()
            {
            }

            public MouseMovementEventArgs(float x, float y, float dx, float dy)
            {
                DX = dx;
                DY = dy;
                X = x;
                Y = y;
            }

            /// <summary>
            /// human readable state of the event args
            /// </summary>
            public override string ToString()
            {
                return "(dx = " + DX + ",dy = " + DY + ",x = " + X + ",y = " + Y + ")";
            }

        }

        /// <summary>
        /// Mouse event arguments, telling you the button that it effected.
        /// </summary>
        public class MouseButtonEventArgs : System.EventArgs
        {
            public MouseButtons Button;
            /// <summary>
            /// Set on a release, so a handler on both events can tell them apart.
            /// </summary>
            public bool Up;

            public MouseButtonEventArgs()
            {
            }

            /// <summary>
            /// constructor
            /// </summary>
            public MouseButtonEventArgs(MouseButtons buttons)
            {
                Button = buttons;
            }

            /// <summary>
            /// human readable state of the event args
            /// </summary>
            public override string ToString()
            {
                return "(buttons = " + Button + ")";
            }
        }
        #endregion

        #region registration


        public static event MouseMovementEventHandler MouseMovement;

        public static event MouseButtonDownEventHandler MouseButtonDown;

        public static event MouseButtonUpEventHandler MouseButtonUp;

        /// <summary>
        /// Flags, so several buttons can be combined in one value; All covers Left, Middle and
        /// Right but not the wheel directions.
        /// </summary>
        [Flags]
        public enum MouseButtons
        {
            Left = 1,

            Middle = 2,

            Right = 4,

            WheelUp = 8,

            WheelDown = 16,

            All = 1 | 2 | 4
        }

        #endregion

        #region wrappers
        /// <summary>
        /// The null checks let drivers raise these events with no subscribers.
        /// </summary>
        public static void MouseMovementEvent(object sender,
                                              Mouse.MouseMovementEventArgs args)
        {
            if (MouseMovement != null)
            {
                MouseMovement(sender, args);
            }
        }

        public static void MouseButtonDownEvent(object sender,
                                                MouseButtonEventArgs args)
        {
            if (MouseButtonDown != null)
            {
                MouseButtonDown(sender, args);
            }
        }

        public static void MouseButtonUpEvent(object sender,
                                              MouseButtonEventArgs args)
        {
            if (MouseButtonUp != null)
            {
                MouseButtonUp(sender, args);
            }
        }
        #endregion
    }
}
