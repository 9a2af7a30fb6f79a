using System;
using System.Collections.Generic;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Represents a test suite in RQM
    /// </summary>
    public class RqmTestSuite : RqmProjectEntity
    {
        //Holds the List of references to the test cases that
        //belong to this test suite
        public List<String> TestCases { get; set; }
    }
}
