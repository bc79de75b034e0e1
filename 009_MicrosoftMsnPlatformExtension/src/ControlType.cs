namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Kinds of control a component can create. The parts name the same kind in three ways (the
    /// ClientData codes, the Chameleon names ending in Control, and the component names), so each
    /// kind has one value and the other names are aliases of it.
    /// </summary>
    public enum ControlType
    {
        /// <summary>
        /// Background task, code "T".
        /// </summary>
        Task = 0,
        BackgroundControl = Task,
        SettingsPanel = Task,

        /// <summary>
        /// Placeholder control, code "D".
        /// </summary>
        Dummy = 1,
        DummyControl = Dummy,

        /// <summary>
        /// Jewel button, code "J".
        /// </summary>
        Jewel = 2,
        JewelControl = Jewel,

        /// <summary>
        /// Flyout content, code "F".
        /// </summary>
        Flyout = 3,
        FlyoutControl = Flyout,

        /// <summary>
        /// Search box, code "S".
        /// </summary>
        Search = 4,
        SearchControl = Search,

        /// <summary>
        /// Toolbar panel, code "P".
        /// </summary>
        Panel = 5,
        ApplicationControl = Panel,

        /// <summary>
        /// Sign-in button, code "SI".
        /// </summary>
        SignIn = 6,
        SigninControl = SignIn,
        SignInButton = SignIn,

        /// <summary>
        /// First run page, code "FR".
        /// </summary>
        FirstRun = 7,
        FirstRunControl = FirstRun,

        /// <summary>
        /// AutoFill settings tab, code "AO".
        /// </summary>
        AutoFillOptions = 8,
        AutoFill = AutoFillOptions,
        SettingsFlyoutAutofill = AutoFillOptions,

        /// <summary>
        /// Button customization settings tab, code "BO".
        /// </summary>
        ButtonOptions = 9,
        Buttons = ButtonOptions,
        SettingsFlyoutButtonCustomization = ButtonOptions,

        /// <summary>
        /// Search settings tab, code "SO".
        /// </summary>
        SearchOptions = 10,

        /// <summary>
        /// Security button, code "SE".
        /// </summary>
        Security = 11,
        SlidingSecurityControl = Security,
        Button = Security
    }
}
