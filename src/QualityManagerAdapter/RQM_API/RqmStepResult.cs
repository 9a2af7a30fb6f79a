using System;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents a test result at the step level for an RQM test execution
    /// </summary>
    public class RqmStepResult
    {
        /// <summary>
        /// Parsed from the stepIndex text. Description and ActualResult hold HTML from
        /// ConvertJson2HTML, "" when absent.
        /// </summary>
        public int StepIndex { get; set; }
        public string Result { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Description { get; set; }
        public string ActualResult { get; set; }
    }
}
