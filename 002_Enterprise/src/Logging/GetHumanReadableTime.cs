/*
 * Formats a millisecond duration as text in the largest unit reached. Under 1000 ms it prints
 * milliseconds, then whole seconds, then minutes with leftover seconds, and then hours with
 * leftover minutes. Every helper uses integer division, so fractions are dropped.
 */
namespace Enterprise.Logging
{
    public class GetHumanReadableTime
    {
        public static string Get(long timeInMs)
        {
            if (timeInMs >= 1000) // greater than sec 
            {
                if (_GetSeconds(timeInMs) >= 60) // greater than min 
                {
                    if (_GetMinutes(_GetSeconds(timeInMs)) >= 60) // greater than hour 
                    {   
                        // Example: 3,725,000 ms is 3725 s, which is 62 min, so the result is "1
                        // hour 2 min" (62/60 = 1, 62%60 = 2). Leftover seconds are not shown at
                        // the hour level.
                        return $"{_GetHours(_GetMinutes(_GetSeconds(timeInMs)))} hour {(_GetMinutes(_GetSeconds(timeInMs)))%60} min";
                    }
                    else
                    {
                        return $"{_GetMinutes(_GetSeconds(timeInMs))} min {(_GetSeconds(timeInMs))%60} s";
                    }
                }
                return $"{_GetSeconds(timeInMs)} s";
            }
            return $"{timeInMs} ms";
        }
        public static long _GetSeconds(long timeInMs)
        {
            return timeInMs / 1000;
        }
        public static long _GetMinutes(long seconds)
        {
            return seconds / 60;
        }
        public static long _GetHours(long minutes)
        {
            return minutes / 60;
        }
    }
}
