using System;

namespace Log_DataNet2
{
    /// <summary>
    /// The filter that the user sets on the loaded and incoming logs. A new one filters nothing.
    /// </summary>
    public class FilterCollection
    {
        public bool IsDateFilterActive { get; set; }
        public DateTime DateFrom { get; set; } = DateTime.Today;
        public DateTime DateUntil { get; set; } = DateTime.Today;

        /// <summary>
        /// With the date filter on, only entries from DateFrom's day up to DateUntil's day pass.
        /// </summary>
        public bool IsLogValidToFilterCollection(Log log)
        {
            if (IsDateFilterActive)
                return log.Time.DateTime.Date >= DateFrom.Date && log.Time.DateTime.Date <= DateUntil.Date;
            return true;
        }
    }
}
