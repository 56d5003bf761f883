using System;

namespace MitaRel.Common.Helpers
{
    public static class TsParsingHelpers
    {
        /// <summary>
        /// Only values that exactly match a declared member succeed, so combined flag values that
        /// have no member of their own return false and leave retVal at its default.
        /// </summary>
        public static bool TryParseEnum<TEnum>(int enumValue, out TEnum retVal)
        {
            retVal = default(TEnum);

            // IsDefined takes the value in the enum's own underlying type (byte, short, long...);
            // a number that does not fit that type is not defined.
            object value = Enum.ToObject(typeof(TEnum), enumValue);
            bool isDefined = Enum.IsDefined(typeof(TEnum), value) && Convert.ToDecimal(value) == enumValue;
            if (isDefined)
            {
                retVal = (TEnum)value;
            }
            return isDefined;
        }

        public static TEnum ParseEnum<TEnum>(int enumValue)
        {
            TEnum retVal;
            if (!TryParseEnum<TEnum>(enumValue, out retVal))
            {
                // The message carries both the rejected number and the enum type, so callers can
                // tell which mapping failed.
                throw new ArgumentException(string.Format("Could not parse value {0} into enum of type {1}", enumValue, typeof(TEnum)));
            }
            return retVal;
        }
    }
}
