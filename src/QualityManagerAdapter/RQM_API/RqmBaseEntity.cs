namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Base class for all RQM entities that we care about
    /// </summary>
    public class RqmBaseEntity
    {
        /// <summary>
        /// Copied as is from the "identifier" field; no format is assumed.
        /// </summary>
        public string Identifier { get; set; }
    }
}
