using System;
using System.Collections.Generic;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents a test plan in RQM
    /// </summary>
    public class RqmTestPlan : RqmProjectEntity
    {
        //Holds the List of references to the test cases that
        //belong to this test plan
        public List<String> TestCases { get; set; }
    }
}
