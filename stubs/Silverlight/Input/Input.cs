// Plain stand-in for the Silverlight runtime: keyboard and mouse input types.
namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1 = 21, D2 = 22, D3 = 23, D4 = 24, D5 = 25, D6 = 26, D7 = 27, D8 = 28, D9 = 29,
        A = 30, B = 31, C = 32, D = 33, E = 34, F = 35, G = 36, H = 37, I = 38, J = 39, K = 40, L = 41, M = 42,
        N = 43, O = 44, P = 45, Q = 46, R = 47, S = 48, T = 49, U = 50, V = 51, W = 52, X = 53, Y = 54, Z = 55,
        F1 = 56, F2 = 57, F3 = 58, F4 = 59, F5 = 60, F6 = 61, F7 = 62, F8 = 63, F9 = 64, F10 = 65, F11 = 66, F12 = 67,
        NumPad0 = 68, NumPad1 = 69, NumPad2 = 70, NumPad3 = 71, NumPad4 = 72, NumPad5 = 73, NumPad6 = 74, NumPad7 = 75,
        NumPad8 = 76, NumPad9 = 77, Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82, Unknown = 255
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8
    }

    public static class Keyboard
    {
        /// <summary>
        /// Modifiers returns StandInModifiers as last set, which is None until set, whereas
        /// Silverlight reports the modifier keys actually held.
        /// </summary>
        public static ModifierKeys Modifiers
        {
            get { return StandInModifiers; }
        }

        // The modifier keys held while the host raises a key event.
        internal static ModifierKeys StandInModifiers { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    /// <summary>
    /// There is no GetPosition here, unlike Silverlight's MouseEventArgs, which can give the
    /// pointer position relative to an element.
    /// </summary>
    public class MouseEventArgs : RoutedEventArgs
    {
        internal MouseEventArgs()
        {
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs()
        {
        }

        public bool Handled { get; set; }
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key, int platformKeyCode)
        {
            this.Key = key;
            this.PlatformKeyCode = platformKeyCode;
        }

        public bool Handled { get; set; }
        public Key Key { get; private set; }
        public int PlatformKeyCode { get; private set; }

        // The Windows virtual-key code of a key, as the browser plug-in reports it.
        internal static int VirtualKeyOf(Key key)
        {
            if (key >= Key.D0 && key <= Key.D9)
                return 0x30 + (key - Key.D0);
            if (key >= Key.A && key <= Key.Z)
                return 0x41 + (key - Key.A);
            if (key >= Key.F1 && key <= Key.F12)
                return 0x70 + (key - Key.F1);
            if (key >= Key.NumPad0 && key <= Key.NumPad9)
                return 0x60 + (key - Key.NumPad0);
            switch (key)
            {
                case Key.Back: return 0x08;
                case Key.Tab: return 0x09;
                case Key.Enter: return 0x0D;
                case Key.Shift: return 0x10;
                case Key.Ctrl: return 0x11;
                case Key.Alt: return 0x12;
                case Key.CapsLock: return 0x14;
                case Key.Escape: return 0x1B;
                case Key.Space: return 0x20;
                case Key.PageUp: return 0x21;
                case Key.PageDown: return 0x22;
                case Key.End: return 0x23;
                case Key.Home: return 0x24;
                case Key.Left: return 0x25;
                case Key.Up: return 0x26;
                case Key.Right: return 0x27;
                case Key.Down: return 0x28;
                case Key.Insert: return 0x2D;
                case Key.Delete: return 0x2E;
                case Key.Multiply: return 0x6A;
                case Key.Add: return 0x6B;
                case Key.Subtract: return 0x6D;
                case Key.Decimal: return 0x6E;
                case Key.Divide: return 0x6F;
                default: return 0;
            }
        }

        // The key and virtual-key code a typed character comes from (Key.Unknown for punctuation).
        internal static KeyEventArgs ForCharacter(char c)
        {
            Key key = Key.Unknown;
            int code = 0;
            if (c >= 'a' && c <= 'z')
                key = Key.A + (c - 'a');
            else if (c >= 'A' && c <= 'Z')
                key = Key.A + (c - 'A');
            else if (c >= '0' && c <= '9')
                key = Key.D0 + (c - '0');
            else if (c == ' ')
                key = Key.Space;
            else if (c == '\n' || c == '\r')
                key = Key.Enter;
            else if (c == '\t')
                key = Key.Tab;
            // For Key.Unknown the code is the character value itself, so ';' gives 59 rather than
            // a Windows virtual-key code.
            code = key == Key.Unknown ? (int)c : VirtualKeyOf(key);
            return new KeyEventArgs(key, code);
        }
    }

    public sealed class Cursor
    {
        internal Cursor(string name)
        {
            this.Name = name;
        }

        internal string Name { get; private set; }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// This stub has only Arrow and Hand, while Silverlight's Cursors also has others such as IBeam
    /// and Wait.
    /// </summary>
    public static class Cursors
    {
        private static readonly Cursor ArrowCursor = new Cursor("Arrow");
        private static readonly Cursor HandCursor = new Cursor("Hand");

        public static Cursor Arrow { get { return ArrowCursor; } }
        public static Cursor Hand { get { return HandCursor; } }
    }
}
