/*
 * Shared clock object whose Now and UtcNow pass straight through to the system's local and UTC
 * time.
 */
using System;

namespace Torrimex.Navsuite.Common.DateTimeProvider
{
    /// <summary>
    /// The product's clock.
    /// </summary>
    public class NSDateTime
    {
        private static readonly NSDateTime _Instance = new NSDateTime();

        public static NSDateTime Instance
        {
            get { return _Instance; }
        }

        public DateTime Now
        {
            get { return DateTime.Now; }
        }

        public DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }
    }
}
