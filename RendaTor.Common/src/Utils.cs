using System;
using System.Linq;

namespace RendaTor.Common
{
    public static class Utils
    {
        /// <summary>
        /// Current time in DateTime ticks, so the difference of two stamps makes a TimeSpan.
        /// </summary>
        public static long GetTimeStamp() => DateTime.Now.Ticks;

        /// <summary>
        /// Formats a North American number for display, such as 18005550100 as +1 (800) 555-0100;
        /// other numbers are returned as they are.
        /// </summary>
        public static string FormatPhoneNumber(string phoneNumber)
        {
            var digits = new string(phoneNumber.Where(char.IsDigit).ToArray());
            if (digits.Length == 11 && digits[0] == '1')
                return $"+1 ({digits.Substring(1, 3)}) {digits.Substring(4, 3)}-{digits.Substring(7)}";
            if (digits.Length == 10)
                return $"({digits.Substring(0, 3)}) {digits.Substring(3, 3)}-{digits.Substring(6)}";
            return phoneNumber;
        }
    }
}
