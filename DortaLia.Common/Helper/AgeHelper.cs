using System;

namespace DortaLia.Common.Helper
{
    public static class AgeHelper
    {
        /// <summary>
        /// 周岁: whole years, one less before this year's birthday.
        /// </summary>
        public static int GetAgeYear(DateTime birthday, DateTime now)
        {
            int age = now.Year - birthday.Year;
            if (now.Month < birthday.Month || (now.Month == birthday.Month && now.Day < birthday.Day))
            {
                age--;
            }
            return age;
        }
    }
}
