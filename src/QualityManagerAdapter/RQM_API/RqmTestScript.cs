using System.Collections.Generic;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents the test script of an RQM tests case
    /// </summary>
    public class RqmTestScript : RqmProjectEntity
    {
        public string Description { get; set; }
        public string ScriptType { get; set; }
        /// <summary>
        /// Null rather than empty when the script has no steps.
        /// </summary>
        public List<RqmTestScriptStep> Steps { get; set; }
    }
}
