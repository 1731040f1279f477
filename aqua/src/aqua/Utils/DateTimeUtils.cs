using System;

namespace aqua.Utils
{
    /// <summary>
    /// Helpers for showing dates and times to a reader
    /// </summary>
    public static class DateTimeUtils
    {
        /// <summary>
        /// A readable duration: "1d 02:03:04", or "02:03:04" under a day
        /// </summary>
        public static String FormatAsDuration(TimeSpan _duration)
        {
            String _time = String.Format("{0:00}:{1:00}:{2:00}", _duration.Hours, _duration.Minutes, _duration.Seconds);
            if (_duration.Days > 0)
                return String.Format("{0}d {1}", _duration.Days, _time);
            return _time;
        }
    }
}
