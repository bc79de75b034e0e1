namespace Microsoft.Msn.PlatformExtension
{
    using System;

    /// <summary>
    /// The Component has one (and only) ExtensionEntryPoint
    /// The protocol handler knows how to load this
    /// </summary>
    public sealed class ComponentEntryPointAttribute : Attribute
    {
        /// <summary>
        /// Component Entry Point Type
        /// </summary>
        private readonly string entryType;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentEntryPointAttribute"/> class. 
        /// </summary>
        /// <param name="entryPointType">enty point to component</param>
        public ComponentEntryPointAttribute(string entryPointType)
        {
            // Entry point type name stored as given; it may be null.
            this.entryType = entryPointType;
        }

        /// <summary>
        /// Gets the EntryType of this ComponentEntryPointAttribute
        /// </summary>
        public string EntryType
        {
            get
            {
                return this.entryType;
            }
        }
    }
}
