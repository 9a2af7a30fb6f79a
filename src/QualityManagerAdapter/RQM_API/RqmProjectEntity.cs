namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents an RQM entity that is under a project
    /// </summary>
    public class RqmProjectEntity : RqmBaseEntity
    {
        /// <summary>
        /// Filled for every plan, suite, case, script and execution converted.
        /// </summary>
        public string WebId { get; set; }
        public string Title { get; set; }
    }
}
