namespace Microsoft.Msn.Msntb
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Microsoft.Msn.Msntb.Config;
    using System;

    /// <summary>
    /// Represents the data associated with a button.
    /// </summary>
    internal class ButtonData
    {
        /// <summary>
        /// Since there are many buttons placed into the toolbar and overflow at any given time we need to
        /// notify all button data classes when the state has been changed.  We use a static event for this which
        /// allows enough of a dispatch to occur to tell all other ButtonData classes to update their state.
        /// </summary>
        public static event Action StateUpdated {
            // Synchronized on a static accessor locks on the type, so concurrent add and remove
            // calls cannot lose a handler from the combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                stateUpdated += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                stateUpdated -= value;
            }
        }
        /// <summary>
        /// Represents the container this button is in.  This is used to place restrictions on where
        /// an item can be dragged within a container.
        /// </summary>
        internal enum ButtonContainer 
        {
            /// <summary>
            /// Unknown container type
            /// </summary>
            Unknown,

            /// <summary>
            /// Button is located in the toolbar.
            /// </summary>
            Toolbar,

            /// <summary>
            /// Button is located in the menu.
            /// </summary>
            Overflow
        };

        /// <summary>
        /// From the browser toolbar this is identical to a button config.  In obsidian we want
        /// users to be able to uninstall buttons, so there is a dependency between this class and
        /// ButtonConfig.  To work around this dependency, we just have a reference.
        /// </summary>
        private ButtonConfigBase config;

        /// <summary>
        /// Each button has state associated it when placed into a container.  All buttons have
        /// the position info, custom buttons also have an additional parameter such as the custom button id.
        /// </summary>
        private IDictionary<string, string> state;
        
        /// <summary>
        /// Button position in it's container.  This is necessary to deal with drag/drop
        /// </summary>
        private int buttonPosition;

        /// <summary>
        /// Indicates which container this button is a part of.
        /// </summary>
        private ButtonContainer container;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonData"/> class.
        /// </summary>
        public ButtonData()
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonData"/> class.
        /// </summary>
        /// <param name="buttonState">
        /// The state associated with this button and it's container.
        /// </param>
        public ButtonData(IDictionary<string, string> buttonState)
        {
            // buttonState must not be null, since it is read at once. It is kept by reference, so
            // later changes by the caller show through ButtonState.
            this.state = buttonState;

            string buttonPosString;
            int pos;
            // A missing or non-numeric ButtonPosition leaves the position at 0.
            if (this.state.TryGetValue("ButtonPosition", out buttonPosString)
                && int.TryParse(buttonPosString, out pos))
            {
                this.buttonPosition = pos;
            }

            if (this.state.TryGetValue("ButtonConfigId", out buttonPosString))
            {
                // Button configs are checked before the jewel settings. An id matching neither
                // leaves Config null.
                if (SettingsConfig.Instance.Buttons.ContainsKey(buttonPosString))
                {
                    this.config = SettingsConfig.Instance.Buttons[buttonPosString];
                }
                else if (string.Equals(SettingsConfig.Instance.JewelSettingsConfig.Id, buttonPosString, StringComparison.OrdinalIgnoreCase))
                {
                    this.config = SettingsConfig.Instance.JewelSettingsConfig;
                }
            }
        }

        /// <summary>
        /// Gets or sets the button's associated button config.
        /// </summary>
        public ButtonConfigBase Config
        {
            get
            {
                return this.config;
            }

            set
            {
                this.config = value;
            }
        }

        /// <summary>
        /// Gets or sets the button position for this button.
        /// </summary>
        internal int ButtonPosition
        {
            get
            {
                return this.buttonPosition;
            }

            set
            {
                this.buttonPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets the button's state
        /// </summary>
        internal IDictionary<string, string> ButtonState
        {
            get
            {
                return this.state;
            }

            set
            {
                this.state = value;
            }
        }

        /// <summary>
        /// Gets or sets the container this button is located in.
        /// </summary>
        internal ButtonContainer Container
        {
            get
            {
                return this.container;
            }

            set
            {
                this.container = value;
            }
        }

        /// <summary>
        /// Handlers run on the calling thread in subscription order. One that throws stops the
        /// rest, and the exception reaches the caller.
        /// </summary>
        public static void FireStateUpdated() {
            stateUpdated();
        }
        /// <summary>
        /// Starting with an empty delegate means FireStateUpdated never invokes null, even with no
        /// subscribers or after all of them have unsubscribed.
        /// </summary>
        private static Action stateUpdated = delegate { };
    }
}
