/*
 * Extension that returns an enum value's Description attribute text. It finds the member whose
 * name equals the value's ToString and falls back to that name.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace AppClient.Helpers
{
    public static class EnumExtensionMethods
    {
        public static string GetDescription(this Enum GenericEnum)
        {
            Type genericEnumType = GenericEnum.GetType();
            var memberInfo = genericEnumType.GetMember(GenericEnum.ToString());
            if ((memberInfo != null && memberInfo.Length > 0))
            {
                var attribs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if ((attribs != null && attribs.Count() > 0))
                {
                    return ((DescriptionAttribute)attribs.ElementAt(0)).Description;
                }
            }
            // Reached when no member carries a Description attribute, or when no member matches at
            // all, such as an undefined numeric value.
            return GenericEnum.ToString();
        }
    }
}
