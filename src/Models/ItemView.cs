/*
 * Row data: four free text lines, plus a status, a delivery type, a driver name and an optional
 * on-site time.
 */
using System;

namespace FusionClientApp.Models
{
    /// <summary>
    /// One row of the events and locations pages.
    /// </summary>
    public class ItemView
    {
        public int Id { get; set; }
        public string LineOne { get; set; }
        public string LineTwo { get; set; }
        public string LineThree { get; set; }
        public string LineFour { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string DriverName { get; set; }
        /// <summary>
        /// Nullable, so a row without a time holds null.
        /// </summary>
        public DateTime? OnSite { get; set; }
    }
}
