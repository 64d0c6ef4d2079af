using System;

namespace ZenneLix
{
    public static class Extension
    {
        public static bool Compare(this DateTime dt1, DateTime dt2)
        {
            // Two times count as equal when they differ by less than one second, in either
            // direction.
            if (Math.Abs(dt2.Subtract(dt1).TotalMilliseconds) < 1000)
            {
                return true;
            }

            return false;
        }

    }
}
