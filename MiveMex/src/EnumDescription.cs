using System;
using System.ComponentModel;

namespace MiveMex
{
    public static class EnumDescription
    {
        public static string GetDescription<T>(this T enumerationValue)
            where T : struct
        {
            // The struct constraint cannot limit T to enums, so this is checked at run time.
            Type type = enumerationValue.GetType();
            if (!type.IsEnum)
            {
                throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
            }

            //Tries to find a DescriptionAttribute for a potential friendly name
            //for the enum
            var memberInfo = type.GetMember(enumerationValue.ToString());
            // Only the first member with this name is inspected.
            if (memberInfo != null && memberInfo.Length > 0)
            {
                var attrs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                // Values without a DescriptionAttribute, or values that match no member, such as
                // combined flags, fall back to their ToString text.
                if (attrs != null && attrs.Length > 0)
                {
                    //Pull out the description value
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            //If we have no description attribute, just return the ToString of the enum
            return enumerationValue.ToString();

        }
    }
}
