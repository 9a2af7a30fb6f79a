/*
 * Holds one parsed execution result: update and run times, state label, the linked test case href
 * and any step results.
 */
using System;
using System.Collections.Generic;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents a test execution record in RQM
    /// </summary>
    public class RqmTestExecution : RqmProjectEntity
    {
        public DateTime Updated { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string TestCase { get; set; }
        public string State { get; set; }
        /// <summary>
        /// A public field rather than a property, and it stays null when the server response had no
        /// stepResult entry.
        /// </summary>
        public List<RqmStepResult> StepResults;
    }
}
