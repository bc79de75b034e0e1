namespace Microsoft.Msn.Msntb.AutoFill
{
    /// <summary>
    /// Used to transfer field information to the control
    /// </summary>
	public struct FieldInfo
	{
		public string Name;
		public FieldType Field;
		public string Value;

		/// <summary>
		/// A mutable struct; each copy holds its own Name, Field and Value.
		/// </summary>
		public FieldInfo(string name, FieldType field, string value)
		{
			this.Name = name;
			this.Field = field;
			this.Value = value;
		}
	}
}
