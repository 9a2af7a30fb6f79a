/*
 * Prints, for every project an RQM server reports, its test plans, test suites, test cases, test
 * scripts with their steps, and test executions with their step results, fetching each kind by the
 * project's alias through one RationalQualityManager client. Main takes the base URL, user name
 * and password, plus an optional log file that is handed to the client as a StreamWriter. It
 * returns 0 when every read succeeds, and 1 on a usage error or a WebException. The log writer is
 * disposed in finally whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi.Example
{
    //=========================================================
    //  Reads every project on an RQM server and all of its test plans, test suites,
    //  test cases, test scripts and test executions, and prints them
    //=========================================================
    public class Program
    {
        public static int Main(string[] args)
        {
            // With fewer than three arguments there is no base URL, user name and password, so the
            // run stops with exit code 1 before any client is made.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("Usage: QualityManagerExample <baseUrl> <username> <password> [logFile]");
                return 1;
            }

            //Log the requests and responses when a log file is named
            StreamWriter logStream = args.Length > 3 ? new StreamWriter(args[3]) : null;
            try
            {
                // The arguments are reordered because the client takes user name, password and
                // then base URL, while the command line puts the base URL first; logStream is
                // passed as null when no log file was named.
                RationalQualityManager rqm = new RationalQualityManager(args[1], args[2], args[0], logStream);
                foreach (RqmProject project in rqm.GetProjects())
                {
                    Console.WriteLine("Project " + project.Alias + ": " + project.Title);
                    foreach (RqmTestPlan testPlan in rqm.GetTestPlans(project.Alias))
                    {
                        Console.WriteLine("  Test plan " + testPlan.Identifier + ": " + testPlan.Title + References(testPlan.TestCases));
                    }
                    foreach (RqmTestSuite testSuite in rqm.GetTestSuites(project.Alias))
                    {
                        Console.WriteLine("  Test suite " + testSuite.Identifier + ": " + testSuite.Title + References(testSuite.TestCases));
                    }
                    foreach (RqmTestCase testCase in rqm.GetTestCases(project.Alias))
                    {
                        Console.WriteLine("  Test case " + testCase.Identifier + ": " + testCase.Title + References(testCase.TestScripts));
                    }
                    foreach (RqmTestScript testScript in rqm.GetTestScripts(project.Alias))
                    {
                        Console.WriteLine("  Test script " + testScript.Identifier + ": " + testScript.Title);
                        // Steps can be null, and a foreach over null throws
                        // NullReferenceException, so an empty list replaces it.
                        foreach (RqmTestScriptStep step in testScript.Steps ?? new List<RqmTestScriptStep>())
                        {
                            Console.WriteLine("    Step " + step.StepIndex + " " + step.Name + ": " + step.Description + " => " + step.ExpectedResult);
                        }
                    }
                    foreach (RqmTestExecution testExecution in rqm.GetTestExecutions(project.Alias))
                    {
                        // The "u" format writes each time as year-month-day hours:minutes:seconds
                        // with a trailing Z, without converting the value to UTC.
                        Console.WriteLine("  Test execution " + testExecution.Identifier + ": " + testExecution.Title + " -> " + testExecution.TestCase
                            + ", " + testExecution.State + " from " + testExecution.StartTime.ToString("u") + " to " + testExecution.EndTime.ToString("u"));
                        // StepResults is null for an execution without results, so the same
                        // empty-list guard applies.
                        foreach (RqmStepResult stepResult in testExecution.StepResults ?? new List<RqmStepResult>())
                        {
                            Console.WriteLine("    Step " + stepResult.StepIndex + " " + stepResult.Result + ": " + stepResult.ActualResult);
                        }
                    }
                }
                return 0;
            }
            catch (WebException exception)
            {
                // Only a WebException, such as a 401 for wrong credentials, becomes a message and
                // exit code 1; any other exception leaves Main after finally has run.
                Console.Error.WriteLine(exception.Message);
                return 1;
            }
            finally
            {
                // logStream is null unless a fourth argument was given; disposing the StreamWriter
                // also flushes whatever the client wrote to it.
                if (logStream != null)
                {
                    logStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists the references that an item holds, or nothing where it holds none
        /// </summary>
        private static string References(List<string> references)
        {
            // Null and empty both give an empty string, so the printed line ends at the title; for
            // example ["a", "b"] gives " -> a, b".
            if (references == null || references.Count == 0)
            {
                return "";
            }
            return " -> " + String.Join(", ", references);
        }
    }
}
