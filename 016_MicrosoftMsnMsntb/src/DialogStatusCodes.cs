namespace Microsoft.Msn.Msntb
{
    using System.Globalization;

    /// <summary>
    /// Enumeration of status codes and corresponding dialogs
    /// </summary>
    public class DialogStatusCodes
    {
        /// <summary>
        /// Messenger is running with a different Login ID
        /// </summary>
        private static DialogStatusCodes messengerRunningWithDifferentId = new DialogStatusCodes(2);

        /// <summary>
        /// Messenger is not signed in
        /// </summary>
        private static DialogStatusCodes messengerNotSignedIn = new DialogStatusCodes(1);

        /// <summary>
        /// Supported version is not found
        /// </summary>
        private static DialogStatusCodes messengerSupportedVersionNotFound = new DialogStatusCodes(0);

        /// <summary>
        /// Sign-in helper service is stopped
        /// </summary>
        private static DialogStatusCodes signinAssistantServiceStopped = new DialogStatusCodes(3);

        /// <summary>
        /// Sign-in helper not installed
        /// </summary>
        private static DialogStatusCodes signinAssistantNotInstalled = new DialogStatusCodes(4);

        /// <summary>
        /// A high integrity process is running and blocking messenger
        /// </summary>
        private static DialogStatusCodes messengerRunningInHighIL = new DialogStatusCodes(5);

        /// <summary>
        /// start/enable in-private browsing for IE
        /// </summary>
        private static DialogStatusCodes startPrivateBrowsingIE = new DialogStatusCodes(6);

        /// <summary>
        /// start/enable in-private browsing for FF
        /// </summary>
        private static DialogStatusCodes startPrivateBrowsingFF = new DialogStatusCodes(7);

        /// <summary>
        /// stop/disable in-private browsing for IE
        /// </summary>
        private static DialogStatusCodes stopPrivateBrowsingIE = new DialogStatusCodes(8);

        /// <summary>
        /// stop in-private browsing (once per session) for FF
        /// </summary>
        private static DialogStatusCodes stopPrivateBrowsingFF = new DialogStatusCodes(9);

        /// <summary>
        /// In-private browsing not supported
        /// </summary>
        private static DialogStatusCodes privateBrowsingNotSupported = new DialogStatusCodes(10);

        /// <summary>
        /// stop/disable in-private browsing for FF (user clicked 'dont show again' button)
        /// </summary>
        private static DialogStatusCodes stopPrivateBrowsingFFperm = new DialogStatusCodes(11);

        /// <summary>
        /// brc error - state unknown
        /// </summary>
        private static DialogStatusCodes brcStateUnknown = new DialogStatusCodes(12);

        /// <summary>
        /// brc error - initializing
        /// </summary>
        private static DialogStatusCodes brcInitializing = new DialogStatusCodes(13);

        /// <summary>
        /// brc error - tou changed
        /// </summary>
        private static DialogStatusCodes brcTOUChanged = new DialogStatusCodes(14);

        /// <summary>
        /// brc error - Rod elapsed
        /// </summary>
        private static DialogStatusCodes brcRODElapsed = new DialogStatusCodes(15);

        /// <summary>
        /// brc error - watchdog process killed
        /// </summary>
        private static DialogStatusCodes brcKilled = new DialogStatusCodes(16);

        /// <summary>
        /// brc error - client error
        /// </summary>
        private static DialogStatusCodes brcClientError = new DialogStatusCodes(17);

        /// <summary>
        /// Numeric value of this status code
        /// </summary>
        private int statusCode;

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="statusCode">Enumerated status code</param>
        private DialogStatusCodes(int statusCode)
        {
            // Only this class can construct instances, so the set of codes is exactly the static
            // fields above. Each number is the text written by DialogStatusCodeToString and read
            // back by StringToDialogStatusCode. A value changed here must also change in the
            // switch below, or the round trip yields a different instance or null.
            this.statusCode = statusCode;
        }

        /// <summary>
        /// Gets the status code for Messenger running with a different Login ID
        /// </summary>
        internal static DialogStatusCodes MessengerRunningWithDifferentId
        {
            get
            {
                // Each property returns the one instance built by its field initializer. No code
                // here reassigns these fields, so repeated reads give the same reference.
                return messengerRunningWithDifferentId;
            }
        }

        /// <summary>
        /// Gets the status code for 'Supported version not found'
        /// </summary>
        internal static DialogStatusCodes MessengerSupportedVersionNotFound
        {
            get
            {
                return messengerSupportedVersionNotFound;
            }
        }

        /// <summary>
        /// Gets the status code for 'Messenger not signed in'
        /// </summary>
        internal static DialogStatusCodes MessengerNotSignedIn
        {
            get
            {
                return messengerNotSignedIn;
            }
        }

        /// <summary>
        /// Gets the status code for 'Sign-in helper service is stopped'
        /// </summary>
        internal static DialogStatusCodes SigninAssistantServiceStopped
        {
            get
            {
                return signinAssistantServiceStopped;
            }
        }

        /// <summary>
        /// Gets status code for 'Sign-in helper not installed'
        /// </summary>
        internal static DialogStatusCodes SigninAssistantNotInstalled
        {
            get
            {
                return signinAssistantNotInstalled;
            }
        }

        /// <summary>
        /// Gets status code for 'A high integrity process is running and blocking messenger'
        /// </summary>
        internal static DialogStatusCodes MessengerRunningInHighIL
        {
            get
            {
                return messengerRunningInHighIL;
            }
        }

        /// <summary>
        /// Gets status code for 'start in-private browsing for IE'
        /// </summary>
        internal static DialogStatusCodes StartPrivateBrowsingIE
        {
            get
            {
                return startPrivateBrowsingIE;
            }
        }

        /// <summary>
        /// Gets status code for 'start in-private browsing for FF'
        /// </summary>
        internal static DialogStatusCodes StartPrivateBrowsingFF
        {
            get
            {
                return startPrivateBrowsingFF;
            }
        }

        /// <summary>
        /// Gets status code for 'stop in-private browsing for IE'
        /// </summary>
        internal static DialogStatusCodes StopPrivateBrowsingIE
        {
            get
            {
                return stopPrivateBrowsingIE;
            }
        }

        /// <summary>
        /// Gets status code for 'stop in-private browsing for FF'
        /// </summary>
        internal static DialogStatusCodes StopPrivateBrowsingFF
        {
            get
            {
                return stopPrivateBrowsingFF;
            }
        }

        /// <summary>
        /// Gets status code for 'private browsing not supported'
        /// </summary>
        internal static DialogStatusCodes PrivateBrowsingNotSupported
        {
            get
            {
                return privateBrowsingNotSupported;
            }
        }

        /// <summary>
        /// Gets status code for 'stop in-private browsing for FF'
        /// </summary>
        internal static DialogStatusCodes StopPrivateBrowsingFFperm
        {
            get
            {
                return stopPrivateBrowsingFFperm;
            }
        }

        /// <summary>
        /// Gets status code for 'brc state unknown'
        /// </summary>
        internal static DialogStatusCodes BRCStateUnknown
        {
            get
            {
                return brcStateUnknown;
            }
        }

        /// <summary>
        /// Gets status code for 'brc initializing'
        /// </summary>
        internal static DialogStatusCodes BRCInitializing
        {
            get
            {
                return brcInitializing;
            }
        }

       /// <summary>
        /// Gets status code for 'brc tou changed'
        /// </summary>
        internal static DialogStatusCodes BRCTOUChanged
        {
            get
            {
                return brcTOUChanged;
            }
        }

        /// <summary>
        /// Gets status code for 'brc ROD Elapsed'
        /// </summary>
        internal static DialogStatusCodes BRCRODElapsed
        {
            get
            {
                return brcRODElapsed;
            }
        }

        /// <summary>
        /// Gets status code for 'brc watchdog process killed'
        /// </summary>
        internal static DialogStatusCodes BRCKilled
        {
            get
            {
                return brcKilled;
            }
        }

        /// <summary>
        /// Gets status code for 'brc client error'
        /// </summary>
        internal static DialogStatusCodes BRCClientError
        {
            get
            {
                return brcClientError;
            }
        }

        /// <summary>
        /// Conversion from enum DialogStatusCode to a string
        /// </summary>
        /// <param name="dialogStatusCode">DialogStatusCodee</param>
        /// <returns>string</returns>
        internal static string DialogStatusCodeToString(DialogStatusCodes dialogStatusCode)
        {
            // Invariant culture keeps the text as plain digits whatever the user's locale, so code
            // 12 always becomes "12" and parses back below. A null argument throws
            // NullReferenceException.
            return dialogStatusCode.statusCode.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Conversion from string to DialogStatusCode enum
        /// </summary>
        /// <param name="statusCode">string</param>
        /// <returns>DialogStatusCode</returns>
        internal static DialogStatusCodes StringToDialogStatusCode(string statusCode)
        {
            // NumberStyles.Integer accepts surrounding white space and a leading sign, so " 7 "
            // parses to 7. Null throws ArgumentNullException, non-integer text throws
            // FormatException and a value beyond the int range throws OverflowException; none of
            // these are caught here.
            int statusCodeInt = int.Parse(statusCode, NumberStyles.Integer, CultureInfo.InvariantCulture);
            // Stays null for any number without a case, such as 18 or -1. Callers must check the
            // result before passing it to Compare or DialogStatusCodeToString.
            DialogStatusCodes returnStatus = null;

            // Each case maps a number to the instance whose field was constructed with that same
            // number. Cases 12 to 15 go through the properties, which return the same instances as
            // the fields.
            switch (statusCodeInt)
            {
                case 1:
                    returnStatus = DialogStatusCodes.messengerNotSignedIn;
                    break;

                case 2:
                    returnStatus = DialogStatusCodes.messengerRunningWithDifferentId;
                    break;

                case 0:
                    returnStatus = DialogStatusCodes.messengerSupportedVersionNotFound;
                    break;

                case 3:
                    returnStatus = DialogStatusCodes.signinAssistantServiceStopped;
                    break;

                case 4:
                    returnStatus = DialogStatusCodes.signinAssistantNotInstalled;
                    break;

                case 5:
                    returnStatus = DialogStatusCodes.messengerRunningInHighIL;
                    break;

                case 6:
                    returnStatus = DialogStatusCodes.startPrivateBrowsingIE;
                    break;

                case 7:
                    returnStatus = DialogStatusCodes.startPrivateBrowsingFF;
                    break;

                case 8:
                    returnStatus = DialogStatusCodes.stopPrivateBrowsingIE;
                    break;

                case 9:
                    returnStatus = DialogStatusCodes.stopPrivateBrowsingFF;
                    break;

                case 10:
                    returnStatus = DialogStatusCodes.privateBrowsingNotSupported;
                    break;

                case 11:
                    returnStatus = DialogStatusCodes.stopPrivateBrowsingFFperm;
                    break;

                case 12:
                    returnStatus = DialogStatusCodes.BRCStateUnknown;
                    break;

                case 13:
                    returnStatus = DialogStatusCodes.BRCInitializing;
                    break;

                case 14:
                    returnStatus = DialogStatusCodes.BRCTOUChanged;
                    break;

                case 15:
                    returnStatus = DialogStatusCodes.BRCRODElapsed;
                    break;

                case 16:
                    returnStatus = DialogStatusCodes.brcKilled;
                    break;

                case 17:
                    returnStatus = DialogStatusCodes.brcClientError;
                    break;
            }

            return returnStatus;
        }

        /// <summary>
        /// Checks whether the status of contained element 'this'
        /// is same as the passed status
        /// </summary>
        /// <param name="dialogStatus">DialogStatusCode</param>
        /// <returns>boolean</returns>
        internal bool Compare(DialogStatusCodes dialogStatus)
        {
            bool equals = false;

            // Compares the numeric codes, not references, so two instances carrying the same
            // number are equal. The argument must not be null; a null dialogStatus throws
            // NullReferenceException.
            if (dialogStatus.statusCode == this.statusCode)
            {
                equals = true;
            }

            return equals;
        }
    }
}
