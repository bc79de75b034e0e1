namespace Microsoft.Msn.Msntb {
	using System;
	using System.Globalization;
	using System.Text;
	using Microsoft.Msn.Msntb.ObsidianCommon;

	/// <summary>
	/// Sub Item of a ButtonState.
	/// Represents a COM Cached Contact, we do this so we avoid constantly calling back into the COM code.
	/// </summary>
	[System.CLSCompliant(false)]
	public class CachedContact {
		/// <summary>
		/// Separates the four fields of one contact. ToString writes them and FromString reads them
		/// in the same order.
		/// </summary>
		public const string CachedContactPropDelimiter	= "~";
		/// <summary>
		/// The Contact Delimiter used to separate Cached Contacts
		/// </summary>
		public const string CachedContactDelimiter			= "^";
		/// <summary>
		/// The CachedContactChunk Id
		/// </summary>
		public const string CachedContacts							= "CachedContacts";

		long index					= -1;
		string signinName		= string.Empty;
		string friendlyName = string.Empty;
		ToolbarConstants.MessengerStatus status;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public CachedContact() {
		}
		/// <summary>
		/// Optimized constructor for fast creation.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="signinName"></param>
		/// <param name="friendlyName"></param>
		/// <param name="status"></param>
		public CachedContact(long index, string signinName, string friendlyName, long status) {
			this.index				= index;
			this.signinName		= signinName;
			this.friendlyName = friendlyName;
			this.status				= (ToolbarConstants.MessengerStatus) status;
		}

		/// <summary>
		/// The Index.
		/// </summary>
		internal long Index {
			get {
				return index;
			}
			set {
				index = value;
			}
		}

		/// <summary>
		/// The Signin Name.
		/// </summary>
		internal string SigninName {
			get {
				return signinName;
			}
			set {
				signinName = value;
			}
		}

		/// <summary>
		/// The Friendly Name.
		/// </summary>
		internal string FriendlyName {
			get {
				return friendlyName;
			}
			set {
				friendlyName = value;
			}
		}

		/// <summary>
		/// The Messenger Status.
		/// </summary>
		internal ToolbarConstants.MessengerStatus Status {
			get {
				return status;
			}
			set {
				status = value;
			}
		}

		/// <summary>
		/// A Static Factory method
		/// </summary>
		/// <param name="serializedString"></param>
		public static CachedContact FromString(string serializedString) {
			CachedContact contact = null;
			try {
				string[] array = serializedString.Split(new string[]{CachedContact.CachedContactPropDelimiter}, StringSplitOptions.None);
				if(array.Length > 0) {
					contact = new CachedContact();
					// Parsed as Int32 although the field is long. An index outside the Int32 range
					// throws, and the entry becomes null.
					contact.Index = Convert.ToInt32(array[0], CultureInfo.InvariantCulture);
					// "&pipe;" is turned back into "|", reversing the escape in ToString.
					contact.SigninName = array[1].Replace("&tilde;", CachedContact.CachedContactPropDelimiter).Replace("&pipe;", "|");
					contact.FriendlyName = array[2].Replace("&tilde;", CachedContact.CachedContactPropDelimiter).Replace("&pipe;", "|");
					// The status number is not checked against the enum, so an unlisted value
					// passes through. An entry with fewer than four fields throws before this
					// point.
					contact.Status = (ToolbarConstants.MessengerStatus) Convert.ToInt32(array[3], CultureInfo.InvariantCulture);
				}
			} catch(Exception) {
				contact = null;
			}

			return contact;
		}


		/// <summary>
		/// The ToString Override
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			string signin = signinName.Replace("|", "&pipe;").Replace(CachedContact.CachedContactPropDelimiter, "&tilde;");
			string friend = friendlyName.Replace("|", "&pipe;").Replace(CachedContact.CachedContactPropDelimiter, "&tilde;");
			
			// For example, index 5, signin "a|b", friendly "Ann" and status 1 give
			// "5~a&pipe;b~Ann~1".
			builder.Append(index.ToString(CultureInfo.InvariantCulture) + CachedContact.CachedContactPropDelimiter);
			builder.Append(signin + CachedContact.CachedContactPropDelimiter);
			builder.Append(friend + CachedContact.CachedContactPropDelimiter);
			builder.Append(((int)status).ToString(CultureInfo.InvariantCulture));
			
			return builder.ToString();
		}
	}
}
