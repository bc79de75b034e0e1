using System;

namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Event arguments for mouse wheel event
    /// </summary>
    public class MouseWheelEventArgs : EventArgs
    {
        /// <summary>
        /// Bit flags: 1 is the left button, 2 the right, 4 shift, 8 control and 16 the middle
        /// button. Each property tests one bit.
        /// </summary>
        private int keys;

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseWheelEventArgs"/> class.
        /// </summary>
        /// <param name="mousekeys">pressed mouse buttons</param>
        /// <param name="delta">wheel movement</param>
        /// <param name="xposition">x position of the cursor</param>
        /// <param name="yposition">y position of the curosr</param>
        public MouseWheelEventArgs(int mousekeys, int delta, int xposition, int yposition)
        {
            this.keys = mousekeys;
            this.ZDelta = delta;
            this.Xpos = xposition;
            this.Ypos = yposition;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseWheelEventArgs"/> class.
        /// </summary>
        public MouseWheelEventArgs()
        {
            this.Xpos = 0;
            this.Ypos = 0;
            this.ZDelta = 0;
        }

        /// <summary>
        /// Gets a value indicating whether button controlPressed is pressed
        /// </summary>
        public bool ControlPressed
        {
            get
            {
                if ((this.keys & 8) == 8)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether button LeftButtonPressed is pressed
        /// </summary>
        public bool LeftButtonPressed
        {
            get
            {
                if ((this.keys & 1) == 1)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether button RightButtonPressed is pressed
        /// </summary>
        public bool RightButtonPressed
        {
            get
            {
                if ((this.keys & 2) == 2)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether button MiddleButtonPressed is pressed
        /// </summary>
        public bool MiddleButtonPressed
        {
            get
            {
                if ((this.keys & 16) == 16)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether button ShiftButtonPressed is pressed
        /// </summary>
        public bool ShiftButtonPressed
        {
            get
            {
                if ((this.keys & 4) == 4)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating Wheel movement
        /// </summary>
        public int ZDelta { get; set; }

        /// <summary>
        /// Gets or sets a value indicating x position
        /// </summary>
        public int Xpos { get; set; }

        /// <summary>
        /// Gets or sets a value indicating y position
        /// </summary>
        public int Ypos { get; set; }
    }
}
