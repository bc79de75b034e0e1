/*
 * Implements the autofill profile form: text boxes for name, email, a three-part phone number,
 * address and zip code, plus a state combo box, read and written through the internal string
 * properties. Phone and zip boxes are filtered per key in KeyDown and again in TextChanged, which
 * trims the text to its valid prefix. In the state combo box, currentlyFocusedItemIndex marks the
 * one item that is a tab stop; the letter, arrow, Escape, Tab, selection and mouse-wheel handlers
 * move it through ResetCurrentlyFocusedItem or UpdateCurrentlyFocusedItem, which also refresh the
 * accessible name.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Msn.PlatformExtension;
using Microsoft.Msn.Toolbar.Common.ToolbarControls;

namespace Microsoft.Msn.Msntb
{
    /// <summary>
    /// Autofill UI control
    /// </summary>
    public partial class AutofillProfileInfoControl : UserControl 
    {
        #region private variables
        /// <summary>
        /// Compared against PlatformKeyCode in ZipCodeKeyFilter to let the dash key through after
        /// five digits.
        /// </summary>
        const int VKOEMMINUS = 189;
        /// <summary>
        /// Together with continuousKeysPressed, remembers the last letter typed in the state box
        /// and how often it was repeated, so repeated presses step through states sharing that
        /// first letter.
        /// </summary>
        private char lastStateKey;
		private int continuousKeysPressed = 0;
        /// <summary>
        /// Index of the single state item whose IsTabStop is true; starts at 0 to match the
        /// constructor making only the first item a tab stop.
        /// </summary>
        private int currentlyFocusedItemIndex;
        /// <summary>
        /// Drop-down height forced only when the vertical DPI scale is above 1.
        /// </summary>
        const double StateControlScrollViewerHeight = 260;
        /// <summary>
        /// Cache for StateControlScrollViewer, filled on the first successful template lookup.
        /// </summary>
        private ScrollViewer stateControlScrollViewer;
        #endregion

        #region Constructor
        public AutofillProfileInfoControl()
        {
            InitializeComponent();
            ClearAll.Click += new RoutedEventHandler(ClearAllClick);
            // Unlike the other boxes, which are LabeledBy their labels, the first name box gets a
            // composed name prefixed with the autofill description.
            AutomationProperties.SetName(this.FirstNameControl, ObsidianCommon.AppStrings.Instance.GetString("AutofillDescription") + " " + this.FirstNameLabel.Text);
            AutomationProperties.SetLabeledBy(this.LastNameControl, this.LastNameLabel);
            AutomationProperties.SetLabeledBy(this.EmailControl, this.EmailLabel);
            AutomationProperties.SetLabeledBy(this.Phone1Control, this.PhoneLabel);
            AutomationProperties.SetLabeledBy(this.Phone2Control, this.PhoneLabel);
            AutomationProperties.SetLabeledBy(this.Phone3Control, this.PhoneLabel);
            AutomationProperties.SetLabeledBy(this.Address1Control, this.Address1Label);
            AutomationProperties.SetLabeledBy(this.Address2Control, this.Address1Label);
            AutomationProperties.SetLabeledBy(this.CityControl, this.CityLabel);
            AutomationProperties.SetLabeledBy(this.ZipCodeControl, this.ZipLabel);

            string stateLabel = this.StateLabel.Text;

            // The state's accessible name is the label text followed directly by the selected
            // state, with no separator; the same form is rebuilt wherever the focused item
            // changes.
            if (this.StateControl.SelectedItem != null)
            {
                ComboBoxItem item = this.StateControl.SelectedItem as ComboBoxItem;
                stateLabel += item.Content.ToString();
            }

            AutomationProperties.SetName(this.StateControl, stateLabel);            
            
            string clearAllText = String.Empty;

            // A NullReferenceException from the lookup is swallowed and the Clear All text keeps
            // whatever the markup set.
            try
            {
                clearAllText = ObsidianCommon.AppStrings.Instance.GetString("AutofillClearAll");
                this.tbClearAll.Text = clearAllText;
            }
            catch (NullReferenceException)
            {                
            } 

            this.StateControl.IsTabStop = true;
            this.StateControl.SelectionChanged += new SelectionChangedEventHandler(StateControl_SelectionChanged);
            this.StateControl.KeyDown += new KeyEventHandler(StateControl_KeyDown);

            // Each item handles KeyDown like the combo box and starts as a non-tab-stop, so Tab
            // moves past the list instead of through every state; item 0 then gets the one tab
            // stop.
            foreach (ComboBoxItem item in this.StateControl.Items)
            {
                item.KeyDown += new KeyEventHandler(StateControl_KeyDown);
                item.IsTabStop = false;
            }

            if (this.StateControl.Items.Count > 0)
            {
                ComboBoxItem item = this.StateControl.Items[0] as ComboBoxItem;                
                item.IsTabStop = true;
            }
            
            // The wheel handler is global, so it is attached only while the list is open.
            this.StateControl.DropDownOpened += new System.EventHandler(StateControl_DropDownOpened);
            this.StateControl.DropDownClosed += new System.EventHandler(StateControl_DropDownClosed);
            // Phone1 and Phone2 accept up to 3 digits and Phone3 up to 4; the TextChanged handlers
            // then drop everything from the first non-digit on.
            this.Phone1Control.KeyDown += new KeyEventHandler(Numeric3_KeyDown);
            this.Phone1Control.TextChanged += new TextChangedEventHandler(Phone1Control_TextChanged);
            this.Phone2Control.KeyDown += new KeyEventHandler(Numeric3_KeyDown);
            this.Phone2Control.TextChanged += new TextChangedEventHandler(Phone2Control_TextChanged);
            this.Phone3Control.KeyDown += new KeyEventHandler(Numeric4_KeyDown);
            this.Phone3Control.TextChanged += new TextChangedEventHandler(Phone3Control_TextChanged);           
            this.ZipCodeControl.KeyDown += new KeyEventHandler(ZipCodeKeyFilter);
            this.ZipCodeControl.TextChanged += new TextChangedEventHandler(ZipCodeControl_TextChanged);
        }
        #endregion

        #region control properties
        /// <summary>
        /// Write-only switch for the form's tab navigation; it also enables or disables the state
        /// combo box, which no other field gets.
        /// </summary>
        internal bool EnableTabStops
        {
            set
            {
                this.FirstNameControl.IsTabStop = value;
                this.LastNameControl.IsTabStop = value;
                this.EmailControl.IsTabStop = value;
                this.Phone1Control.IsTabStop = value;
                this.Phone2Control.IsTabStop = value;
                this.Phone3Control.IsTabStop = value;
                this.Address1Control.IsTabStop = value;
                this.Address2Control.IsTabStop = value;
                this.CityControl.IsTabStop = value;
                this.StateControl.IsTabStop = value;
                this.StateControl.IsEnabled = value;
                this.ZipCodeControl.IsTabStop = value;                
                this.ClearAll.IsTabStop = value;
            }
        }

        internal string FirstName
        {
            get { return this.FirstNameControl.Text; }
            set { this.FirstNameControl.Text = value; }
        }

        internal string LastName
        {
            get { return this.LastNameControl.Text; }
            set { this.LastNameControl.Text = value; }
        }
        
        internal string Address1
        {
            get { return this.Address1Control.Text; }
            set { this.Address1Control.Text = value; }
        }

        internal string Address2
        {
            get { return this.Address2Control.Text; }
            set { this.Address2Control.Text = value; }
        }

        internal string City
        {
            get { return this.CityControl.Text; }
            set { this.CityControl.Text = value; }
        }

        /// <summary>
        /// Empty when nothing is selected; the setter selects the first item whose text equals the
        /// value exactly and leaves the selection untouched when none matches.
        /// </summary>
        internal string State
        {
            get
            {
                if (this.StateControl.SelectedItem == null)
                {
                    return String.Empty;
                }
                else
                {
                    return ((ComboBoxItem)this.StateControl.SelectedItem).Content.ToString();
                }
            }
            set
            {
                foreach (ComboBoxItem item in this.StateControl.Items)
                {
                    if (item.Content.ToString() == value)
                    {
                        this.StateControl.SelectedItem = item;
                        break;
                    }
                }
            }
        }

        internal string ZipCode
        {
            get { return this.ZipCodeControl.Text; }
            set { this.ZipCodeControl.Text = value; }
        }

        internal string Email
        {
            get { return this.EmailControl.Text; }
            set { this.EmailControl.Text = value; }
        }

        internal string Phone1
        {
            get { return this.Phone1Control.Text; }
            set { this.Phone1Control.Text = value; }
        }

        internal string Phone2
        {
            get { return this.Phone2Control.Text; }
            set { this.Phone2Control.Text = value; }
        }

        internal string Phone3
        {
            get { return this.Phone3Control.Text; }
            set { this.Phone3Control.Text = value; }
        }

        /// <summary>
        /// Looks up the template part named ScrollViewer on demand; a null result is not cached, so
        /// the lookup repeats until the template supplies one.
        /// </summary>
        private ScrollViewer StateControlScrollViewer
        {
            get
            {
                if (this.stateControlScrollViewer == null)
                {
                    this.stateControlScrollViewer = this.StateControl.GetTemplateChildOverride("ScrollViewer") as ScrollViewer;
                }

                return this.stateControlScrollViewer;
            }
        }
        #endregion

        #region Control event handlers
        private void Phone1Control_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateTextInput(this.Phone1Control);
        }

        /// <summary>
        /// Keeps only the leading run of digits, so "12a3" becomes "12". The result is all digits,
        /// so if writing Text raises TextChanged again the second pass leaves it unchanged.
        /// </summary>
        private static void ValidateTextInput(TextBox control)
        {
            string validatedText = string.Empty;

            foreach(char currentCharacter in control.Text)
            {
                if (!Char.IsDigit(currentCharacter))
                {
                    break;
                }
                validatedText += currentCharacter;
            }

            control.Text = validatedText;
        }

        private void ClearAllClick(object sender, RoutedEventArgs e)
        {
            //Clear Email, Firstname and Lastname fileds first
            FirstNameControl.Text = String.Empty;
            LastNameControl.Text = String.Empty;
            EmailControl.Text = String.Empty;

            //Clear address1, address2, city , select none for state combo and clear Zip code
            Address1Control.Text = String.Empty;
            Address2Control.Text = String.Empty;
            CityControl.Text = String.Empty;
            StateControl.SelectedIndex = -1;

            ZipCodeControl.Text = String.Empty;

            //Clear all phone controls that have been implemented so far.
            Phone1Control.Text = String.Empty;
            Phone2Control.Text = String.Empty;
            Phone3Control.Text = String.Empty;

            // Resets the letter-cycling state so the next letter typed in the state box selects
            // its first match.
            this.continuousKeysPressed = 0;
            this.lastStateKey = ' ';

            // Runs after clearing the selection so the accessible name ends as the bare label,
            // replacing any label-plus-state name set while the selection changed.
            AutomationProperties.SetName(this.StateControl, this.StateLabel.Text);
        }

        /// <summary>
        /// Setting Handled to true drops the key; 3 and 4 are the length limits for the phone
        /// parts.
        /// </summary>
        private static void Numeric3_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = FilterNumericInput(e.OriginalSource as TextBox, e.Key, 3);
        }

        private static void Numeric4_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = FilterNumericInput(e.OriginalSource as TextBox, e.Key, 4);
        }

        /// <summary>
        /// Returns true to block a key. Only top-row and numpad digits, Backspace, Tab and Escape
        /// pass; once the box holds maxCharacters with nothing selected, digits are blocked too.
        /// Example with limit 3: on "555" a 4 is blocked, but with "55" selected it passes because
        /// it replaces the selection. Shift with a digit key still passes here, which is why
        /// TextChanged trims again.
        /// </summary>
        private static bool FilterNumericInput(TextBox control, Key key, int maxCharacters)
        {
            bool handled = false;
            if ((key >= Key.D0 && key <= Key.D9) ||
                (key >= Key.NumPad0 && key <= Key.NumPad9) ||
                (key == Key.Back || key == Key.Tab || key == Key.Escape))
            {
                handled = false;
            }
            else
            {
                handled = true;
            }

            if (control.Text.Length >= maxCharacters && control.SelectedText.Length == 0 &&
                key != Key.Tab && key != Key.Back && key != Key.Escape)
            {
                handled = true;
            }

            return handled;
        }

        private void StateControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    //If the user hits escape after opening, but not changing a state, then we reset the index
                    if (this.currentlyFocusedItemIndex != this.StateControl.SelectedIndex)
                    {
                        ResetCurrentlyFocusedItem();
                    }
                    break;

                // Tab returns focus to the combo box and drops any focus move that did not change
                // the selection, as Escape does.
                case Key.Tab:
                    this.StateControl.Focus();
                    if (this.currentlyFocusedItemIndex != this.StateControl.SelectedIndex)
                    {
                        ResetCurrentlyFocusedItem();
                    }

                    break;

                // Arrows shift the tracked focused item by one, clamped at the list ends.
                case Key.Up:
                    UpdateCurrentlyFocusedItem(-1);
                    break;

                case Key.Down:
                    UpdateCurrentlyFocusedItem(1);
                    break;

                default:                    
                    //Key value for A is 30.  Key value for Z is 55.
                    if (e.Key >= Key.A && e.Key <= Key.Z)
                    {
                        int lastKeyPressCount = 0;
                        // For letter keys the platform key code is the uppercase ASCII letter,
                        // matched against each state's uppercased first character.
                        char stateKey = (char) e.PlatformKeyCode;
                        // Trace with Maine, Maryland, Massachusetts: a first M selects Maine with
                        // count 0; a second M skips one match and selects Maryland with count 1; a
                        // third selects Massachusetts with count 2. A fourth M finds no further
                        // match, so the selection stays until another letter is pressed or Clear
                        // All resets the state.
                        foreach (ComboBoxItem item in this.StateControl.Items)
                        {
                            if (char.ToUpper(item.Content.ToString()[0], CultureInfo.InvariantCulture) == stateKey)
                            {
                                if (this.lastStateKey == stateKey)
                                {
                                    if (lastKeyPressCount > this.continuousKeysPressed)
                                    {
                                        this.continuousKeysPressed++;
                                        StateControl.SelectedItem = item;
                                        break;
                                    }
                                    else
                                    {
                                        lastKeyPressCount++;
                                    }
                                }
                                else
                                {
                                    this.continuousKeysPressed = 0;
                                    this.lastStateKey = stateKey;
                                    StateControl.SelectedItem = item;
                                    break;
                                }
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Allows the dash only at exactly five characters, digits whenever the length is not five,
        /// and Backspace, Tab and Escape always; from ten characters on, with nothing selected, all
        /// else is blocked. Example: on "12345" a digit is blocked and a dash passes; on "12345-"
        /// digits pass until "12345-6789" reaches ten.
        /// </summary>
        private void ZipCodeKeyFilter(object sender, KeyEventArgs e)
        {
            bool handled = false;
            bool numeric = (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                           (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);

            if (e.PlatformKeyCode == VKOEMMINUS && ZipCodeControl.Text.Length == 5)
            {
                handled = false;
            }
            else if (numeric && ZipCodeControl.Text.Length != 5 ||
                    (e.Key == Key.Back || e.Key == Key.Tab || e.Key == Key.Escape))
            {
                handled = false;
            }
            else
            {
                handled = true;
            }

            if (ZipCodeControl.Text.Length >= 10 && ZipCodeControl.SelectedText.Length == 0 &&
                e.Key != Key.Tab && e.Key != Key.Back && e.Key != Key.Escape)
            {
                handled = true;
            }

            e.Handled = handled;
        }

        private void Phone2Control_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateTextInput(Phone2Control);
        }

        private void Phone3Control_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateTextInput(Phone3Control);
        }

        /// <summary>
        /// Rebuilds the text from its valid prefix: up to five digits, a dash only at position six,
        /// then more digits. "123456" becomes "12345" and "12-3" becomes "12"; length past ten is
        /// not trimmed here, only blocked per key.
        /// </summary>
        private void ZipCodeControl_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Mask input for numbers, and a dash
            string validatedText = string.Empty;

            foreach (char currentCharacter in ZipCodeControl.Text)
            {
                if (Char.IsDigit(currentCharacter) && validatedText.Length != 5)
                {
                    validatedText += currentCharacter;
                }
                else if (validatedText.Length == 5 && currentCharacter == '-')
                {
                    validatedText += currentCharacter;
                }
                else
                {
                    break;
                }

            }

            ZipCodeControl.Text = validatedText;
        }

        private void StateControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Moves the tab stop and tracked index to the new selection, or to item 0 when the
            // selection was cleared, then focuses that item.
            ComboBoxItem item = this.ResetCurrentlyFocusedItem();
            AutomationProperties.SetName(this.StateControl, StateLabel.Text + item.Content.ToString());
            item.Focus();
        }

        /// <summary>
        /// Indexes Items directly, so the combo box needs at least one item. The old index loses
        /// its tab stop before the new one gains it, keeping a single tab-stop item.
        /// </summary>
        private ComboBoxItem ResetCurrentlyFocusedItem()
        {
            ComboBoxItem item = this.StateControl.Items[this.currentlyFocusedItemIndex] as ComboBoxItem;
            item.IsTabStop = false;

            if (this.StateControl.SelectedItem == null)
            {
                this.currentlyFocusedItemIndex = 0;
            }
            else
            {
                this.currentlyFocusedItemIndex = this.StateControl.SelectedIndex;
            }

            item = this.StateControl.Items[this.currentlyFocusedItemIndex] as ComboBoxItem;
            item.IsTabStop = true;
            AutomationProperties.SetName(this.StateControl, StateLabel.Text + item.Content.ToString());
            return item;
        }

        /// <summary>
        /// Clamps the move: from index 0 an offset of -1 stays at 0 and from the last item +1 stays
        /// there, in which case only the accessible name is refreshed and the same item is
        /// returned.
        /// </summary>
        private ComboBoxItem UpdateCurrentlyFocusedItem(int offset)
        {
            int newCurrentlyFocusedItemIndex = this.currentlyFocusedItemIndex + offset;

            if (newCurrentlyFocusedItemIndex < 0)
            {
                newCurrentlyFocusedItemIndex = 0;
            }
            else if (newCurrentlyFocusedItemIndex > (this.StateControl.Items.Count - 1))
            {
                newCurrentlyFocusedItemIndex = this.StateControl.Items.Count - 1;
            }
            
            ComboBoxItem item = this.StateControl.Items[this.currentlyFocusedItemIndex] as ComboBoxItem;
            if (this.currentlyFocusedItemIndex != newCurrentlyFocusedItemIndex)
            {
                item.IsTabStop = false;
                this.currentlyFocusedItemIndex = newCurrentlyFocusedItemIndex;
                item = this.StateControl.Items[this.currentlyFocusedItemIndex] as ComboBoxItem;
                item.IsTabStop = true;
            }
                        
            AutomationProperties.SetName(this.StateControl, StateLabel.Text + item.Content.ToString());
            return item;
        }

        /// <summary>
        /// Moves the focused item, not the selection, and scrolls only when it leaves the visible
        /// area, taking every item to have the returned item's height.
        /// </summary>
        private void StateControl_MouseWheel(object sender, Microsoft.Msn.PlatformExtension.MouseWheelEventArgs e)
        {
            ScrollViewer stateControlScrollViewer = this.StateControlScrollViewer;
            if (stateControlScrollViewer != null)
            {
                if (e.ZDelta < 0)
                {
                    // Mouse scrolling down
                    ComboBoxItem item = this.UpdateCurrentlyFocusedItem(1);
                    item.Focus();

                    // Bottom edge of the item. Example: 20-pixel items in a 260-pixel viewer at
                    // offset 0; moving to index 13 gives 280, past 260, so the view scrolls to 20
                    // and the item sits at the bottom.
                    double currentOffset = ((this.currentlyFocusedItemIndex + 1) * item.ActualHeight);
                    if (currentOffset > stateControlScrollViewer.VerticalOffset + stateControlScrollViewer.ActualHeight)
                    {
                        stateControlScrollViewer.ScrollToVerticalOffset(currentOffset - stateControlScrollViewer.ActualHeight);
                    }
                }
                else
                {
                    // Mouse scrolling up
                    ComboBoxItem item = this.UpdateCurrentlyFocusedItem(-1);
                    item.Focus();

                    // Top edge of the item; if it is above the visible area the view scrolls to
                    // put it at the top.
                    double currentOffset = this.currentlyFocusedItemIndex * item.ActualHeight;
                    if (currentOffset < stateControlScrollViewer.VerticalOffset)
                    {
                        stateControlScrollViewer.ScrollToVerticalOffset(currentOffset);
                    }
                }
            }
        }

        private void StateControl_DropDownClosed(object sender, System.EventArgs e)
        {
            // Removing a new delegate for the same method and target detaches the one added in
            // DropDownOpened, so the wheel stops moving state focus once the list closes.
            WindowEvents.Instance.MouseWheel -= new WindowEvents.MouseWheelHandler(StateControl_MouseWheel);
        }

        private void StateControl_DropDownOpened(object sender, System.EventArgs e)
        {
            if (PlatformApplicationBase.Current.DpiYscale > 1)
            {
                this.StateControlScrollViewer.Height = StateControlScrollViewerHeight;
            }

            WindowEvents.Instance.MouseWheel += new WindowEvents.MouseWheelHandler(StateControl_MouseWheel);
        }
        #endregion
    }
}
