namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents a project in RQM that is accessible to the Spira user
    /// </summary>
    public class RqmProject : RqmBaseEntity
    {
        /// <summary>
        /// The path segment the Get methods place after /resources/.
        /// </summary>
        public string Alias { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
    }
}
