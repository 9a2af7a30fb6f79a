using System.Collections.Generic;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents a test case in RQM
    /// </summary>
    public class RqmTestCase : RqmProjectEntity
    {
        //Holds the List of references to the test scripts that
        //belong to this test case
        public List<string> TestScripts { get; set; }
    }
}
