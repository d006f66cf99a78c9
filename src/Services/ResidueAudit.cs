/*
 * Plain data holders: each ResidueItem records one found entry with its size and outcome, and
 * ResidueReport gathers these entries alongside totals.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Ralsario.RogueCleaner.Services
{
    public class ResidueItem
    {
        public string Category { get; set; }
        public string Name { get; set; }
        public string Detail { get; set; }
        public string Action { get; set; }
        public bool Confident { get; set; }
        public long SizeBytes { get; set; }
        public bool Cleaned { get; set; }
        public string Result { get; set; }
    }

    public class ResidueReport
    {
        /// <summary>
        /// Starts as an empty list, so entries can be added straight away.
        /// </summary>
        public List<ResidueItem> Items { get; set; } = new List<ResidueItem>();
        /// <summary>
        /// The totals are stored separately, and nothing here derives them from Items.
        /// </summary>
        public int CleanedCount { get; set; }
        public long FreedBytes { get; set; }
        public int FailedCount { get; set; }
    }
}
