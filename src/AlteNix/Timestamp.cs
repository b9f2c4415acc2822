/*
 * Supplies a fixed UTC build time from a constant tick count, plus an author string from
 * UiStrings.
 */
using System;

namespace AlteNix
{
    public static class Timestamp
    {
        public static DateTime BuildAt
        {
            get
            {
                return new DateTime(638435850051390361L, DateTimeKind.Utc);
            }
        }

        public static string TimeStampedBy { get { return App2.UiStrings.TimeStampAuthor(); } }
    }
}
