using System;

namespace Torrimex.Navsuite.Common.UnitConversion
{
    public static class Constants
    {
        public static class Conversion
        {
            /// <summary>
            /// Time datum of stored times and GPS UTC seconds.
            /// </summary>
            public static readonly DateTime UTCTimeDatum = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }
    }
}
