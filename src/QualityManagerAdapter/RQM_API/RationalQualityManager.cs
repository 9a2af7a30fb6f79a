using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi
{
    /// <summary>
    /// Client for the RQM integration service. Each Get method sends one authenticated GET, reads
    /// the whole body into a string and maps the feed/entry JSON to model objects. Creating an
    /// instance enacts a certificate policy with an empty subject, which affects every HTTPS
    /// request in the process.
    /// </summary>
    public class RationalQualityManager
    {
        //Service paths relative to BaseUrl
        private const string SERVICE_PATH   = "/service/com.ibm.rqm.integration.service.IIntegrationService";

        //Public properties
        public string Username { get; set; }                    //RQM login username
        /// <summary>
        /// Kept as given and re-encoded into the Authorization header on every request.
        /// </summary>
        public string Password { get; set; }                    //RQM login password
        public string BaseUrl { get; set; }                     //RQM base server URL
        /// <summary>
        /// Null turns logging off. The caller owns this stream; it is never flushed or disposed
        /// here.
        /// </summary>
        public StreamWriter LogStream { get; set; }             //If specified, logs information about requests and responses made to the server

        /// <summary>
        /// Main constructor that takes in the Basic authentication credentials and server URLs
        /// </summary>
        /// <param name="username">The login username (similar to Spira)</param>
        /// <param name="password">The login password</param>
        /// <param name="baseUrl">The URL for the RQM server</param>
        /// <param name="logStream">An optional stream for logging messages</param>
        public RationalQualityManager(string username, string password, string baseUrl, StreamWriter logStream)
        {
            //Store the username and password
            this.Username = username;
            this.Password = password;
            this.BaseUrl = baseUrl;
            this.LogStream = logStream;

            //Create the certificate policy
            PermissiveCertificatePolicy.Enact("");
        }

        /// <summary>
        /// Returns a list of all the projects on the specified server that the current user has
        /// access to. Should be used to initially populate the project list. From then on, where
        /// there are multiple RQM projects they should be cached.
        /// </summary>
        /// <returns></returns>
        public List<RqmProject> GetProjects()
        {
            //URI is the base servicepath URL + /projects
            string uri = BaseUrl + SERVICE_PATH + "/projects";

            //Create the request
            Uri target = new Uri(uri);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.ContentLength = 0;
            // Accept asks for the JSON form that JObject.Parse below expects.
            request.Accept = "application/json";

            // Only the URI is logged, and before the Authorization header is added, so credentials
            // are not written to the log.
            LogRequest(target);

            //Encode the basic authentication username/password
            string encoded = GetEncodedCredentials(this.Username, this.Password);
            // Basic credentials are sent with the first request instead of waiting for a 401
            // challenge.
            request.Headers.Add("Authorization", "Basic " + encoded);

            //Get the response
            string result;
            // GetResponse throws WebException for error status codes, so a failed call never
            // reaches the parsing below.
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                    LogResponse(result);
                }
            }

            //Covert to object
            JObject jResult = JObject.Parse(result);
            List<RqmProject> projects = new List<RqmProject>();
            // If "feed" is missing, the first indexer returns null and the second throws
            // NullReferenceException.
            JToken jEntries = jResult["feed"]["entry"];
            // The entry may arrive as an array or as a single object, so both shapes are handled.
            // When entry is absent, jEntries is null and an empty list is returned.
            if (jEntries is JArray)
            {
                foreach (JToken jEntry in jEntries)
                {
                    JObject jEntryObj = (JObject)jEntry;
                    RqmProject project = ConvertProject(jEntryObj);
                    projects.Add(project);
                }
            }
            else if (jEntries is JObject)
            {
                RqmProject project = ConvertProject((JObject)jEntries);
                projects.Add(project);
            }

            //Return the results
            return projects;
        }

        /// <summary>
        /// Returns the list of test plans for the specified project
        /// </summary>
        /// <returns></returns>
        public List<RqmTestPlan> GetTestPlans(string projectAlias)
        {
            //URI is the base servicepath URL + projects/<project-alias>/testplan
            string uri = BaseUrl + SERVICE_PATH + "/resources/" + projectAlias + "/testplan?abbreviate=false";

            //Create the request
            Uri target = new Uri(uri);
            // Same request, logging and parsing as GetProjects. projectAlias is inserted as is,
            // e.g. alias "P1" gives ".../resources/P1/testplan?abbreviate=false".
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.ContentLength = 0;
            request.Accept = "application/json";

            LogRequest(target);

            //Encode the basic authentication username/password
            string encoded = GetEncodedCredentials(this.Username, this.Password);
            request.Headers.Add("Authorization", "Basic " + encoded);

            //Get the response
            string result;
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                    LogResponse(result);
                }
            }

            //Covert to object
            JObject jResult = JObject.Parse(result);
            List<RqmTestPlan> testPlans = new List<RqmTestPlan>();
            JToken jEntries = jResult["feed"]["entry"];
            if (jEntries is JArray)
            {
                foreach (JToken jEntry in jEntries)
                {
                    JObject jEntryObj = (JObject)jEntry;
                    RqmTestPlan testPlan = ConvertTestPlan(jEntryObj);
                    testPlans.Add(testPlan);
                }
            }
            else if (jEntries is JObject)
            {
                RqmTestPlan testPlan = ConvertTestPlan((JObject)jEntries);
                testPlans.Add(testPlan);
            }

            //Return the results
            return testPlans;
        }

        /// <summary>
        /// Returns the list of test suites for the specified project
        /// </summary>
        /// <returns></returns>
        public List<RqmTestSuite> GetTestSuites(string projectAlias)
        {
            //URI is the base servicepath URL + projects/<project-alias>/testsuite
            string uri = BaseUrl + SERVICE_PATH + "/resources/" + projectAlias + "/testsuite?abbreviate=false";

            //Create the request
            Uri target = new Uri(uri);
            // Same request pattern as GetTestPlans, against the testsuite feed.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.ContentLength = 0;
            request.Accept = "application/json";

            LogRequest(target);

            //Encode the basic authentication username/password
            string encoded = GetEncodedCredentials(this.Username, this.Password);
            request.Headers.Add("Authorization", "Basic " + encoded);

            //Get the response
            string result;
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                    LogResponse(result);
                }
            }

            //Covert to object
            JObject jResult = JObject.Parse(result);
            List<RqmTestSuite> testSuites = new List<RqmTestSuite>();
            JToken jEntries = jResult["feed"]["entry"];
            if (jEntries is JArray)
            {
                foreach (JToken jEntry in jEntries)
                {
                    JObject jEntryObj = (JObject)jEntry;
                    RqmTestSuite testSuite = ConvertTestSuite(jEntryObj);
                    testSuites.Add(testSuite);
                }
            }
            else if (jEntries is JObject)
            {
                RqmTestSuite testSuite = ConvertTestSuite((JObject)jEntries);
                testSuites.Add(testSuite);
            }

            //Return the results
            return testSuites;
        }

        /// <summary>
        /// Returns the list of test executions for the specified project
        /// </summary>
        /// <returns></returns>
        public List<RqmTestExecution> GetTestExecutions(string projectAlias)
        {
            //URI is the base servicepath URL + projects/<project-alias>/executionresult
            string uri = BaseUrl + SERVICE_PATH + "/resources/" + projectAlias + "/executionresult?abbreviate=false";

            //Create the request
            Uri target = new Uri(uri);
            // Same request pattern as GetTestPlans, against the executionresult feed.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.ContentLength = 0;
            request.Accept = "application/json";

            LogRequest(target);

            //Encode the basic authentication username/password
            string encoded = GetEncodedCredentials(this.Username, this.Password);
            request.Headers.Add("Authorization", "Basic " + encoded);

            //Get the response
            string result;
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                    LogResponse(result);
                }
            }

            //Covert to object
            JObject jResult = JObject.Parse(result);
            List<RqmTestExecution> testExecutions = new List<RqmTestExecution>();
            JToken jEntries = jResult["feed"]["entry"];
            if (jEntries is JArray)
            {
                foreach (JToken jEntry in jEntries)
                {
                    JObject jEntryObj = (JObject)jEntry;
                    RqmTestExecution testExecution = ConvertTestExecution(jEntryObj);
                    testExecutions.Add(testExecution);
                }
            }
            else if (jEntries is JObject)
            {
                RqmTestExecution testExecution = ConvertTestExecution((JObject)jEntries);
                testExecutions.Add(testExecution);
            }

            //Return the results
            return testExecutions;
        }

        /// <summary>
        /// Converts a JSON test execution into a C# object
        /// </summary>
        /// <param name="jEntry"></param>
        /// <returns></returns>
        private RqmTestExecution ConvertTestExecution(JObject jEntry)
        {
            RqmTestExecution testExecution = new RqmTestExecution();
            JObject jTestExecution = (JObject)jEntry["content"]["executionresult"];

            // Each of these fields is required: calling Value on a missing property throws, so one
            // malformed entry fails the whole list.
            testExecution.Updated = jTestExecution["updated"].Value<DateTime>();
            testExecution.WebId = jTestExecution["webId"].Value<string>();
            testExecution.Identifier = jTestExecution["identifier"].Value<string>();
            testExecution.Title = jTestExecution["title"].Value<string>();
            // Stores the test case href reference as is, not the test case Identifier.
            testExecution.TestCase = jTestExecution["testcase"]["href"].Value<string>();
            testExecution.State = jTestExecution["stateLabel"].Value<string>();
            testExecution.StartTime = jTestExecution["starttime"].Value<DateTime>();
            testExecution.EndTime = jTestExecution["endtime"].Value<DateTime>();

            // StepResults stays null, not empty, when stepResults or stepResult is absent, so
            // callers must check for null.
            if (jTestExecution["stepResults"] != null && jTestExecution["stepResults"]["stepResult"] != null)
            {
                testExecution.StepResults = new List<RqmStepResult>();
                if (jTestExecution["stepResults"]["stepResult"] is JArray)
                {
                    // Each array element must be a JSON object, or the foreach cast throws
                    // InvalidCastException.
                    foreach (JObject jStepResult in (JArray)jTestExecution["stepResults"]["stepResult"])
                    {
                        RqmStepResult stepResult = ConvertStepResult(jStepResult);
                        testExecution.StepResults.Add(stepResult);
                    }
                }
                else if (jTestExecution["stepResults"]["stepResult"] is JObject)
                {
                    JObject jStepResult = (JObject)jTestExecution["stepResults"]["stepResult"];
                    RqmStepResult stepResult = ConvertStepResult(jStepResult);
                    testExecution.StepResults.Add(stepResult);
                }
            }

            return testExecution;
        }

        /// <summary>
        /// Returns the list of test cases for the specified project
        /// </summary>
        /// <returns></returns>
        public List<RqmTestCase> GetTestCases(string projectAlias)
        {
            //URI is the base servicepath URL + projects/<project-alias>/testcase
            string uri = BaseUrl + SERVICE_PATH + "/resources/" + projectAlias + "/testcase?abbreviate=false";

            //Create the request
            Uri target = new Uri(uri);
            // Same request pattern as GetTestPlans, against the testcase feed.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.ContentLength = 0;
            request.Accept = "application/json";

            LogRequest(target);

            //Encode the basic authentication username/password
            string encoded = GetEncodedCredentials(this.Username, this.Password);
            request.Headers.Add("Authorization", "Basic " + encoded);

            //Get the response
            string result;
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                    LogResponse(result);
                }
            }

            //Covert to object
            JObject jResult = JObject.Parse(result);
            List<RqmTestCase> testCases = new List<RqmTestCase>();
            JToken jEntries = jResult["feed"]["entry"];
            if (jEntries is JArray)
            {
                foreach (JToken jEntry in jEntries)
                {
                    JObject jEntryObj = (JObject)jEntry;
                    RqmTestCase testCase = ConvertTestCase(jEntryObj);
                    testCases.Add(testCase);
                }
            }
            else if (jEntries is JObject)
            {
                RqmTestCase testCase = ConvertTestCase((JObject)jEntries);
                testCases.Add(testCase);
            }

            //Return the results
            return testCases;
        }

        /// <summary>
        /// Returns the list of test scripts for the specified project
        /// </summary>
        /// <returns></returns>
        public List<RqmTestScript> GetTestScripts(string projectAlias)
        {
            //URI is the base servicepath URL + projects/<project-alias>/testscript
            string uri = BaseUrl + SERVICE_PATH + "/resources/" + projectAlias + "/testscript?abbreviate=false";

            //Create the request
            Uri target = new Uri(uri);
            // Same request pattern as GetTestPlans, against the testscript feed.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
            request.Method = "GET";
            request.ContentType = "application/json";
            request.ContentLength = 0;
            request.Accept = "application/json";

            LogRequest(target);

            //Encode the basic authentication username/password
            string encoded = GetEncodedCredentials(this.Username, this.Password);
            request.Headers.Add("Authorization", "Basic " + encoded);

            //Get the response
            string result;
            using (Stream stream = request.GetResponse().GetResponseStream())
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    result = sr.ReadToEnd();
                    LogResponse(result);
                }
            }

            //Covert to object
            JObject jResult = JObject.Parse(result);
            List<RqmTestScript> testScripts = new List<RqmTestScript>();
            JToken jEntries = jResult["feed"]["entry"];
            if (jEntries is JArray)
            {
                foreach (JToken jEntry in jEntries)
                {
                    JObject jEntryObj = (JObject)jEntry;
                    RqmTestScript testScript = ConvertTestScript(jEntryObj);
                    testScripts.Add(testScript);
                }
            }
            else if (jEntries is JObject)
            {
                RqmTestScript testScript = ConvertTestScript((JObject)jEntries);
                testScripts.Add(testScript);
            }

            //Return the results
            return testScripts;
        }

        /// <summary>
        /// Encodes the credentials into Base64 for RQM
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        /// <remarks>
        /// For the base64 encoding details see here:
        /// http://en.wikipedia.org/wiki/Base64
        /// </remarks>
        private string GetEncodedCredentials(string username, string password)
        {
            // Basic scheme: "user" and "pass" become "user:pass", then "dXNlcjpwYXNz". The server
            // splits on the first colon, so a username must not contain ':'.
            string mergedCredentials = string.Format("{0}:{1}", username, password);
            // UTF-8, so non-ASCII characters become multi-byte sequences before Base64.
            byte[] byteCredentials = UTF8Encoding.UTF8.GetBytes(mergedCredentials);
            return Convert.ToBase64String(byteCredentials);
        }

        /// <summary>
        /// Converts a JSON project into a RqmProject
        /// </summary>
        /// <param name="jEntry"></param>
        /// <returns></returns>
        private RqmProject ConvertProject(JObject jEntry)
        {
            RqmProject project = new RqmProject();
            JObject jProject = (JObject)jEntry["content"]["project"];

            project.Identifier = jProject["identifier"].Value<string>();
            // Alias is nested one level deeper than the other fields, as
            // {"alias":{"content":"..."}}, and is the segment later placed after /resources/.
            project.Alias = jProject["alias"]["content"].Value<string>();
            project.Description = jProject["description"].Value<string>();
            project.Title = jProject["title"].Value<string>();

            return project;
        }

        /// <summary>
        /// Converts a JSON test plan into a RqmTestPlan
        /// </summary>
        /// <param name="jEntry"></param>
        /// <returns></returns>
        private RqmTestPlan ConvertTestPlan(JObject jEntry)
        {
            RqmTestPlan testPlan = new RqmTestPlan();
            JObject jTestPlan = (JObject)jEntry["content"]["testplan"];

            testPlan.Title = jTestPlan["title"].Value<string>();
            testPlan.WebId = jTestPlan["webId"].Value<string>();
            testPlan.Identifier = jTestPlan["identifier"].Value<string>();

            // TestCases stays null when the plan has no testcase property. Each element must be an
            // object with an href.
            if (jTestPlan["testcase"] != null)
            {
                testPlan.TestCases = new List<string>();
                if (jTestPlan["testcase"] is JArray)
                {
                    foreach (JToken jToken in (JArray)jTestPlan["testcase"])
                    {
                        string testCase = ((JObject)jToken)["href"].Value<string>();
                        testPlan.TestCases.Add(testCase);
                    }
                }
                else if (jTestPlan["testcase"] is JObject)
                {
                    string testCase = ((JObject)jTestPlan["testcase"])["href"].Value<string>();
                    testPlan.TestCases.Add(testCase);
                }
            }

            return testPlan;
        }

        /// <summary>
        /// Converts a JSON test script into a RqmTestScript
        /// </summary>
        /// <param name="jEntry"></param>
        /// <returns></returns>
        private RqmTestScript ConvertTestScript(JObject jEntry)
        {
            RqmTestScript testScript = new RqmTestScript();
            JObject jTestScript = (JObject)jEntry["content"]["testscript"];

            testScript.Title = jTestScript["title"].Value<string>();
            testScript.WebId = jTestScript["webId"].Value<string>();
            testScript.Identifier = jTestScript["identifier"].Value<string>();
            testScript.Description = jTestScript["description"].Value<string>();
            testScript.ScriptType = jTestScript["scriptTypeName"].Value<string>();

            // Steps stays null, not empty, when steps or step is absent.
            if (jTestScript["steps"] != null && jTestScript["steps"]["step"] != null)
            {
                testScript.Steps = new List<RqmTestScriptStep>();
                if (jTestScript["steps"]["step"] is JArray)
                {
                    foreach (JObject jStep in (JArray)jTestScript["steps"]["step"])
                    {
                        RqmTestScriptStep testScriptStep = ConvertTestScriptStep(jStep);
                        testScript.Steps.Add(testScriptStep);
                    }
                }
                else if (jTestScript["steps"]["step"] is JObject)
                {
                    JObject jStep = (JObject)jTestScript["steps"]["step"];
                    RqmTestScriptStep testScriptStep = ConvertTestScriptStep(jStep);
                    testScript.Steps.Add(testScriptStep);
                }
            }

            return testScript;
        }

        /// <summary>
        /// Converts a JSON test script step into a RqmTestScriptStep
        /// </summary>
        /// <param name="jEntry"></param>
        /// <returns></returns>
        private RqmTestScriptStep ConvertTestScriptStep(JObject jEntry)
        {
            RqmTestScriptStep testScriptStep = new RqmTestScriptStep();

            //We need to convert from JSON to HTML for the description field
            testScriptStep.Name = jEntry["name"].Value<string>();
            // stepIndex is read as a string and parsed, so a numeric token ("3") and a quoted one
            // both work. Non-numeric text throws FormatException.
            testScriptStep.StepIndex = Int32.Parse(jEntry["stepIndex"].Value<string>());
            // A missing description gives "" because ConvertJson2HTML returns "" for null.
            testScriptStep.Description = ConvertJson2HTML(jEntry["description"]);
            testScriptStep.ExpectedResult = ConvertJson2HTML(jEntry["expectedResult"]);

            return testScriptStep;
        }

        /// <summary>
        /// Converts a JSON step result into a RqmStepResult
        /// </summary>
        /// <param name="jEntry"></param>
        /// <returns></returns>
        private RqmStepResult ConvertStepResult(JObject jEntry)
        {
            RqmStepResult stepResult = new RqmStepResult();

            //We need to convert from JSON to HTML for the description field
            stepResult.StepIndex = Int32.Parse(jEntry["stepIndex"].Value<string>());
            stepResult.Result = jEntry["resultLabel"].Value<string>();
            // startTime and endTime are required. A missing one throws and fails the whole
            // execution list.
            stepResult.StartTime = jEntry["startTime"].Value<DateTime>();
            stepResult.EndTime = jEntry["endTime"].Value<DateTime>();
            stepResult.Description = ConvertJson2HTML(jEntry["description"]);
            stepResult.ActualResult = ConvertJson2HTML(jEntry["actualResult"]);

            return stepResult;
        }

        /// <summary>
        /// Converts a JSON token into an HTML block. Starts with the outer-most element to retain
        /// as much element meta-data as we can.
        /// </summary>
        /// <param name="jToken"></param>
        /// <returns></returns>
        public static string ConvertJson2HTML(JToken jToken, string parentTag = "")
        {
            string html = "";

            // Only objects, strings and arrays add output. Numbers, booleans and nulls add "".
            if (jToken != null)
            {
                if (jToken.Type == JTokenType.Object)
                {
                    //We need to iterate for each of the child nodes
                    foreach (KeyValuePair<String, JToken> propertyToken in (JObject)jToken)
                    {
                        // A key becomes a tag only when its value is a string or an array of
                        // strings. A key whose value is an object adds no tag of its own, so
                        // {"div":{"p":"x"}} gives "<p>x</p>".
                        string childTag = propertyToken.Key;
                        string childHtml = ConvertJson2HTML(propertyToken.Value, childTag);
                        html += childHtml;
                    }
                }
                else if (jToken.Type == JTokenType.String)
                {
                    string content = jToken.Value<string>();

                    //We only need to add the html open/close tags if there is a parent tag
                    if (String.IsNullOrEmpty(parentTag))
                    {
                        // Text reaches here without a parent tag only when a bare string is passed
                        // in at the top level.
                        html += content;
                    }
                    else
                    {
                        // parentTag "b" and content "x" give "<b>x</b>".
                        html += String.Format("<{0}>{1}</{0}>", parentTag, content);
                    }
                }
                else if (jToken.Type == JTokenType.Array)
                {
                    //We need to iterate for each of the child nodes, but combine all into the same parent object to collapse multiple
                    //properties that have the same name into a single HTML tag
                    foreach (JToken childJToken in ((JArray)jToken))
                    {
                        // Elements take the array's name, so {"p":["a","b"]} gives
                        // "<p>a</p><p>b</p>".
                        html += ConvertJson2HTML(childJToken, parentTag);
                    }
                }
            }

            return html;
        }

        /// <summary>
        /// Converts a JSON test case into a RqmTestCase
        /// </summary>
        /// <param name="jEntry"></param>
        /// <returns></returns>
        private RqmTestCase ConvertTestCase(JObject jEntry)
        {
            RqmTestCase testCase = new RqmTestCase();
            JObject jTestCase = (JObject)jEntry["content"]["testcase"];

            testCase.Title = jTestCase["title"].Value<string>();
            testCase.WebId = jTestCase["webId"].Value<string>();
            testCase.Identifier = jTestCase["identifier"].Value<string>();

            // TestScripts stays null when the case has no testscript property.
            if (jTestCase["testscript"] != null)
            {
                testCase.TestScripts = new List<string>();
                if (jTestCase["testscript"] is JArray)
                {
                    foreach (JToken jToken in (JArray)jTestCase["testscript"])
                    {
                        string testScript = ((JObject)jToken)["href"].Value<string>();
                        testCase.TestScripts.Add(testScript);
                    }
                }
                else if (jTestCase["testscript"] is JObject)
                {
                    string testScript = ((JObject)jTestCase["testscript"])["href"].Value<string>();
                    testCase.TestScripts.Add(testScript);
                }
            }

            return testCase;
        }

        /// <summary>
        /// Converts a JSON test suite into a RqmTestSuite
        /// </summary>
        /// <param name="jEntry"></param>
        /// <returns></returns>
        private RqmTestSuite ConvertTestSuite(JObject jEntry)
        {
            RqmTestSuite testSuite = new RqmTestSuite();
            JObject jTestSuite = (JObject)jEntry["content"]["testsuite"];

            //Just add the generic properties
            testSuite.Title = jTestSuite["title"].Value<string>();
            testSuite.WebId = jTestSuite["webId"].Value<string>();
            testSuite.Identifier = jTestSuite["identifier"].Value<string>();

            // TestCases stays null unless both suiteelements and suiteelement are present.
            if (jTestSuite["suiteelements"] != null && jTestSuite["suiteelements"]["suiteelement"] != null)
            {
                testSuite.TestCases = new List<string>();
                if (jTestSuite["suiteelements"]["suiteelement"] is JArray)
                {
                    foreach (JToken jToken in (JArray)jTestSuite["suiteelements"]["suiteelement"])
                    {
                        // Each suite element wraps its test case, so the href is one level deeper
                        // than in test plans.
                        string testCase = ((JObject)jToken)["testcase"]["href"].Value<string>();
                        testSuite.TestCases.Add(testCase);
                    }
                }
                else if (jTestSuite["suiteelements"]["suiteelement"] is JObject)
                {
                    string testCase = ((JObject)jTestSuite["suiteelements"]["suiteelement"])["testcase"]["href"].Value<string>();
                    testSuite.TestCases.Add(testCase);
                }
            }

            return testSuite;
        }

        /// <summary>
        /// Logs an RQM request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="body"></param>
        private void LogRequest(Uri uri, string body = null)
        {
            if (LogStream != null)
            {
                // AbsoluteUri logs the escaped form, e.g. a space in the alias appears as %20.
                LogStream.WriteLine("Request URI: " + uri.AbsoluteUri);
                if (!String.IsNullOrEmpty(body))
                {
                    LogStream.WriteLine("Request Body: " + body);
                }
            }
        }

        /// <summary>
        /// Logs an RQM response
        /// </summary>
        /// <param name="body"></param>
        private void LogResponse(string body)
        {
            if (LogStream != null)
            {
                // Whole response bodies are written, so log size grows with feed size.
                LogStream.WriteLine("Response Body: " + body);
            }
        }
    }
}
