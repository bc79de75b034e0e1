namespace Microsoft.Msn.Msntb.AutoFill
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Form fields.
    /// </summary>
    public class FormFields : List<FieldInfo>
    {
        /// <summary>
        /// Indicates whether or not the collection has fields.
        /// </summary>
        private bool hasFields;

        /// <summary>
        /// Initializes a new instance of the FormFields class.
        /// </summary>
        public FormFields()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the collection has fields. 
        /// </summary>
        public bool HasFields
        {
            // Set true only by ParseFormData. ParsePostData always leaves it false, and a cleared
            // list has no fields.
            get
            {
                return this.hasFields && this.Count > 0;
            }
        }

        /// <summary>
        /// Parses the XML containing information about the fields shown in an HTML page
        /// </summary>
        /// <param name="data">The XML string.</param>
        /// <param name="fieldList">Destination for the fields post data.</param>
        /// <returns>True if there are fields in the data, false otherwise.</returns>
        public static bool ParseFormData(string data, FormFields fieldList)
        {
            // Clearing comes first, so the list never keeps fields from an earlier call, even when
            // the parse below throws.
            fieldList.Clear();
            fieldList.hasFields = false;

            // Malformed XML, or a document without a FormFields root, throws out of this method
            // with the list already empty. Only failures inside a single field are caught.
            XDocument ParsedXml = XDocument.Parse(data);

            var NodeList = from item in ParsedXml.Element("FormFields").Elements("Field")
                           select item;

            FieldType FieldT;
            foreach (XElement NodeElement in NodeList)
            {
                // A field that fails to convert is written to debug output and skipped. The
                // remaining fields are still read.
                try
                {
                    // A missing type attribute yields null here. A missing name attribute yields a
                    // null Name below.
                    string fieldType = (string)NodeElement.Attribute("type");
                    FieldT = new FieldConverter(fieldType);

                    // Other and Invalid fields are still added, so the list keeps every parsed
                    // field in page order.
                    fieldList.Add(new FieldInfo((string)NodeElement.Attribute("name"), FieldT, string.Empty));
                    // Only recognised types count toward HasFields. A page with only Other or
                    // Invalid fields returns false while the list is still filled.
                    if (FieldType.Other != FieldT && FieldType.Invalid != FieldT)
                    {
                        fieldList.hasFields = true;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }

            return fieldList.HasFields;
        }

        /// <summary>
        /// Parse the XML containing information about the post data for a page with a form
        /// </summary>
        /// <param name="data">The XML string.</param>
        /// <param name="fieldList">Destination for the fields post data.</param>
        public static void ParsePostData(string data, FormFields fieldList)
        {
            try
            {
                XDocument ParsedXml = XDocument.Parse(data);

                var NodeList = from item in ParsedXml.Element("PostData").Elements("Field")
                               select item;

                foreach (XElement NodeElement in NodeList)
                {
                    // post data not used in this version, may be used in subsequent version
                }
            }
            catch (XmlException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            // This runs whether or not the parse succeeded, so afterwards the list is always empty
            // and HasFields is false.
            fieldList.Clear();
            fieldList.hasFields = false;
        }

        /// <summary>
        /// Construct and return an XML data string containing the form fields data.
        /// </summary>
        /// <param name="fieldList">FieldInfo List</param>
        /// <returns>String reresenting XML string containing form fields data</returns>
        public static string ConstructAutoFillXml(FormFields fieldList)
        {
            // Stays empty for a null list or when building fails.
            string xmlFields = string.Empty;

            if (fieldList != null)
            {
                // The profile is looked up once, so every field in one call reads the same
                // profile.
                ProfileManager profileManager = new ProfileManager();

                // Get the active profile
                string currentProfile = profileManager.LoadLastProfile();

                // Used for combining Address 1 and Address2 if they appear in reverse order on the page
                string address1Name = null;
                // Address1 is not written at its own turn. It is held until a later Address2 or
                // City field. If neither follows it, no Address1 element is written.
                string address1Value = null;
                bool combineAddress = false;

                try
                {
                    XElement data = new XElement("FormFields");

                    foreach (FieldInfo fieldInfo in fieldList)
                    {
                        string fieldValue = string.Empty;

                        // Types with no case here leave fieldValue empty, so they are left out of
                        // the output.
                        switch (fieldInfo.Field)
                        {
                            case FieldType.FullName:
                                {
                                    string firstName = profileManager.GetValue(currentProfile, FieldType.FirstName.ToString());
                                    string lastName = profileManager.GetValue(currentProfile, FieldType.LastName.ToString());
                                    // First "Ann", last "Lee" gives "Ann Lee". With both empty the
                                    // value is " ", which is not empty, so it is still written.
                                    fieldValue = firstName + " " + lastName;
                                    break;
                                }

                            case FieldType.FirstName:
                                {
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.FirstName.ToString());
                                    break;
                                }

                            case FieldType.LastName:
                                {
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.LastName.ToString());
                                    break;
                                }

                            case FieldType.Address1:
                                {
                                    // Save the field name for the Address1 field
                                    address1Name = fieldInfo.Name;

                                    // Save the value of Address1 in case Address2 appears in reverse order on the page
                                    address1Value = profileManager.GetValue(currentProfile, FieldType.Address1.ToString());
                                    break;
                                }

                            case FieldType.Address2:
                                {
                                    // Fill form with Address2
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.Address2.ToString());

                                    // Set combineAddress to true so that on City field we will know to combine the 2 addresses
                                    combineAddress = true;
                                    break;
                                }

                            // Could be a HTHML textarea with the information pre-populated with city/state where the user must edit to change city
                            // The above pre-populate field is only used in the Profile HTML page
                            case FieldType.City:
                                {
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.City.ToString());

                                    // If combineAddress is false and Address1 field match was found then combine Address1 and Address2
                                    if ((combineAddress == false) && (string.IsNullOrEmpty(address1Name) == false))
                                    {
                                        // City came before any Address2, so the profile's Address2
                                        // is merged into Address1. "1 Main St" and "Apt 2" give "1
                                        // Main St Apt 2". An empty Address2 leaves a trailing
                                        // space.
                                        address1Value = address1Value + " " + profileManager.GetValue(currentProfile, FieldType.Address2.ToString());
                                        combineAddress = true;
                                    }
                                    break;
                                }

                            case FieldType.StateRegion:
                                {
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.StateRegion.ToString());
                                    break;
                                }

                            case FieldType.PostalCode:
                                {
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.PostalCode.ToString());
                                    break;
                                }

                            case FieldType.CityAndState:
                                {
                                    string city = profileManager.GetValue(currentProfile, FieldType.City.ToString());
                                    string state = profileManager.GetValue(currentProfile, FieldType.StateRegion.ToString());
                                    // City "Austin", state "TX" gives "Austin, TX". With both
                                    // empty the value is ", ", which is still written.
                                    fieldValue = city + ", " + state;
                                    break;
                                }

                            case FieldType.EmailAddress:
                                {
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.EmailAddress.ToString());
                                    break;
                                }

                            case FieldType.HomePhone:
                                {
                                    // If page has just a single telephone number field then enter the entire thing
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.HomePhone1_3.ToString());
                                    fieldValue += profileManager.GetValue(currentProfile, FieldType.HomePhone2_3.ToString());
                                    fieldValue += profileManager.GetValue(currentProfile, FieldType.HomePhone3_3.ToString());
                                    break;
                                }

                            case FieldType.HomePhone1_2: // 3-3 option
                                {
                                    // If page has 2 telephone number fields then enter 3 digits in first and 7 in second one
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.HomePhone1_3.ToString());
                                    break;
                                }

                            case FieldType.HomePhone2_2: // 3-3 option
                                {
                                    // If page has 2 telephone number fields then enter 3 digits in first and 7 in second one
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.HomePhone2_3.ToString());
                                    // "555" + "0100" gives "5550100".
                                    fieldValue += profileManager.GetValue(currentProfile, FieldType.HomePhone3_3.ToString());
                                    break;
                                }
                            case FieldType.HomePhone1_3:
                                {
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.HomePhone1_3.ToString());
                                    break;
                                }

                            case FieldType.HomePhone2_3:
                                {
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.HomePhone2_3.ToString());
                                    break;
                                }

                            case FieldType.HomePhone3_3:
                                {
                                    // Rest of the phone number
                                    fieldValue = profileManager.GetValue(currentProfile, FieldType.HomePhone3_3.ToString());
                                    break;
                                }
                        }
                        
                        // Add the Address line field before appending other fields below as this would be Address1
                        // Include only if not empty
                        if ((string.IsNullOrEmpty(address1Name) == false) && (combineAddress == true) && (string.IsNullOrEmpty(address1Value) == false))
                        {
                            // Written just before the Address2 or City field that triggered it, so
                            // Address1 precedes them in the output. If the profile's Address1 is
                            // empty, nothing is written and the pending state stays set.
                            XElement address1Data = new XElement("Field");
                            address1Data.SetAttributeValue("name", address1Name);
                            address1Data.SetAttributeValue("value", address1Value);
                            // The type is written as the enum's integer in invariant culture, so
                            // the number reads the same under any locale.
                            address1Data.SetAttributeValue("type", ((int)FieldType.Address1).ToString(CultureInfo.InvariantCulture));
                            data.Add(address1Data);

                            // Clear out the combineAddress and address1 variable so we do not add this again for each field, and the 
                            // Address1 value is not used in other fields.
                            combineAddress = false;
                            address1Name = null;
                            address1Value = null;
                        }

                        // Include only if not empty
                        if (string.IsNullOrEmpty(fieldValue) == false)
                        {
                            // Fields with no profile value are left out of the output.
                            XElement fieldData = new XElement("Field");
                            fieldData.SetAttributeValue("name", fieldInfo.Name);
                            fieldData.SetAttributeValue("value", fieldValue);
                            fieldData.SetAttributeValue("type", ((int)fieldInfo.Field).ToString(CultureInfo.InvariantCulture));
                            data.Add(fieldData);
                        }
                    }

                    // Assigned only after every field is built, so any exception below returns an
                    // empty string rather than partial XML.
                    xmlFields = data.ToString();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }

            return xmlFields;
        }
    }
}
