/*
 * Turns a numeric string into a FieldType for autofill, and the implicit conversion hands that
 * value to code expecting a FieldType. Parsing uses the invariant culture; zero, negative or null
 * input leaves Other, 43 or more gives Invalid, and 1 to 42 are cast directly except the cases in
 * the switch, which fall back to Other.
 */
namespace Microsoft.Msn.Msntb.AutoFill
{
    using System;
    using System.Globalization;

    public class FieldConverter
    {
        /// <summary>
        /// Stays Other unless the constructor picks a field; this is the value the implicit
        /// operator returns.
        /// </summary>
        private FieldType field = FieldType.Other;

        public FieldConverter(string number)
        {
            int i = -1;
            // With no catch, a string that cannot be parsed still throws out of the constructor
            // once the finally block has run.
            try
            {
                i = System.Convert.ToInt32(number, CultureInfo.InvariantCulture);
            }
            finally
            {
                // Example: "5" keeps (FieldType)5 unless it is a listed case, "50" stays Invalid
                // because the range check fails, and "0" stays Other.
                if (0 < i)
                {
                    field = FieldType.Invalid;
                    //FieldType has only 43 fields
                    if (43 > i)
                    {
                        field = (FieldType)i;
                        switch (field)
                        {
                            //Fields that we need to disable on Autofill.
                            case FieldType.Username:
                            case FieldType.Password:
                            case FieldType.MiddleName:
                            case FieldType.Company:
                            case FieldType.CityAndState:
                            case FieldType.CountryCode:
                            case FieldType.MobilePhone:
                            case FieldType.MobilePhone1_2:
                            case FieldType.MobilePhone2_2:
                            case FieldType.MobilePhone1_3:
                            case FieldType.MobilePhone2_3:
                            case FieldType.MobilePhone3_3:
                            case FieldType.WorkPhone:
                            case FieldType.WorkPhone1_2:
                            case FieldType.WorkPhone2_2:
                            case FieldType.WorkPhone1_3:
                            case FieldType.WorkPhone2_3:
                            case FieldType.WorkPhone3_3:
                            case FieldType.FaxNumber:
                            case FieldType.FaxNumber1_2:
                            case FieldType.FaxNumber2_2:
                            case FieldType.FaxNumber1_3:
                            case FieldType.FaxNumber2_3:
                            case FieldType.FaxNumber3_3:
                            case FieldType.Gender:
                            case FieldType.BirthDate:
                                field = FieldType.Other;
                                break;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// A null converter throws NullReferenceException here.
		/// </summary>
		public static implicit operator FieldType(FieldConverter fc)
        {
			return fc.field;
        }

    }
}
