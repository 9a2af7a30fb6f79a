namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents one test script step in RQM
    /// </summary>
    public class RqmTestScriptStep
    {
        /// <summary>
        /// Parsed with Int32.Parse. Description and ExpectedResult hold HTML built by
        /// ConvertJson2HTML.
        /// </summary>
        public int StepIndex { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ExpectedResult { get; set; }
    }
}
