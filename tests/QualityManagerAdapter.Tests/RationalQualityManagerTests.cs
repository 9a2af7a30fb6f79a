/*
 * Tests RationalQualityManager end to end against an RqmServer on a free loopback port, started
 * with SampleData.json in the constructor and stopped in Dispose, so each test gets its own server
 * because xUnit builds a new class instance per test. Most tests make a client with the shared
 * credentials and compare the parsed fields with the sample data. Others start a second server on
 * a temporary data file, send a wrong password, or run a bare HTTPS listener with a self-signed
 * certificate to check the failure paths. The client gets baseUrl without a trailing slash, and
 * the server gets the same URL with one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Branonor.ElsaLix.AddOns.RationalQualityManager.Stubs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.QualityManagerApi.Tests
{
    /// <summary>
    /// Drives RationalQualityManager against the stand-in RQM server, started on a free port with the sample data
    /// </summary>
    public class RationalQualityManagerTests : IDisposable
    {
        /// <summary>
        /// These must match the server's credentials, because it compares the Basic Authorization
        /// header with exactly these values and answers 401 otherwise.
        /// </summary>
        private const string Username = "tester";
        private const string Password = "secret";

        /// <summary>
        /// Set anew for every test; baseUrl ends in /qm with no slash.
        /// </summary>
        private RqmServer server;
        private string baseUrl;

        public RationalQualityManagerTests()
        {
            // AppContext.BaseDirectory is the test output folder, so SampleData.json has to be
            // copied there at build time.
            server = StartServer(Path.Combine(AppContext.BaseDirectory, "SampleData.json"), out baseUrl);
        }

        public void Dispose()
        {
            // Closing the listener makes the server's GetContext throw, which ends its background
            // loop.
            server.Stop();
        }

        private static int GetFreePort()
        {
            // Port 0 lets the operating system choose a free port, which is read back and released
            // so that HttpListener can bind it.
            TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();
            int port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
            tcpListener.Stop();
            return port;
        }

        private static RqmServer StartServer(string dataFile, out string serverUrl)
        {
            // HttpListener prefixes must end in a slash, so only the prefix given to the server
            // gets one.
            serverUrl = "http://127.0.0.1:" + GetFreePort() + "/qm";
            RqmServer rqmServer = new RqmServer(serverUrl + "/", Username, Password, dataFile);
            rqmServer.Start();
            return rqmServer;
        }

        /// <summary>
        /// logStream defaults to null, so most tests run without a log.
        /// </summary>
        private RationalQualityManager CreateClient(StreamWriter logStream = null)
        {
            return new RationalQualityManager(Username, Password, baseUrl, logStream);
        }

        [Fact]
        public void GetProjects_ReadsEveryProject()
        {
            List<RqmProject> projects = CreateClient().GetProjects();

            // JKE and Solo are the two projects in the sample data, in file order.
            Assert.Equal(new[] { "JKE", "Solo" }, projects.Select(project => project.Alias));
            Assert.Equal("urn:com.ibm.rqm:project:JKE", projects[0].Identifier);
            Assert.Equal("JKE Banking", projects[0].Title);
            Assert.Equal("Online banking tests", projects[0].Description);
        }

        [Fact]
        public void GetTestPlans_ReadsTestCaseReferences_FromSeveralAndFromOne()
        {
            RationalQualityManager rqm = CreateClient();
            List<RqmTestPlan> testPlans = rqm.GetTestPlans("JKE");
            // Solo has one test plan, which the server sends as a lone entry object instead of an
            // array, so this checks that the client reads both shapes.
            RqmTestPlan soloPlan = Assert.Single(rqm.GetTestPlans("Solo"));

            Assert.Equal(new[] { "urn:com.ibm.rqm:testplan:1", "urn:com.ibm.rqm:testplan:2" }, testPlans.Select(testPlan => testPlan.Identifier));
            Assert.Equal(new[] { "urn:com.ibm.rqm:testcase:1", "urn:com.ibm.rqm:testcase:2" }, testPlans[0].TestCases);
            Assert.Equal("Solo plan", soloPlan.Title);
            Assert.Equal("3", soloPlan.WebId);
            // The single test case reference also comes as one value, not a list.
            Assert.Equal(new[] { "urn:com.ibm.rqm:testcase:3" }, soloPlan.TestCases);
        }

        [Fact]
        public void GetTestSuites_ReadsTestCasesOfTheSuiteElements()
        {
            RationalQualityManager rqm = CreateClient();
            List<RqmTestSuite> testSuites = rqm.GetTestSuites("JKE");

            Assert.Equal(new[] { "urn:com.ibm.rqm:testcase:1", "urn:com.ibm.rqm:testcase:2" }, testSuites[0].TestCases);
            // The second JKE suite has no test cases, and the client leaves TestCases null instead
            // of giving an empty list.
            Assert.Null(testSuites[1].TestCases);
            Assert.Equal(new[] { "urn:com.ibm.rqm:testcase:3" }, rqm.GetTestSuites("Solo")[0].TestCases);
        }

        [Fact]
        public void GetTestCases_ReadsTestScriptReferences()
        {
            List<RqmTestCase> testCases = CreateClient().GetTestCases("JKE");

            Assert.Equal("Log in", testCases[0].Title);
            Assert.Equal(new[] { "urn:com.ibm.rqm:testscript:1", "urn:com.ibm.rqm:testscript:2" }, testCases[0].TestScripts);
            Assert.Equal(new[] { "urn:com.ibm.rqm:testscript:2" }, testCases[1].TestScripts);
        }

        [Fact]
        public void GetTestScripts_ReadsStepsAsHtml()
        {
            RationalQualityManager rqm = CreateClient();
            RqmTestScript testScript = rqm.GetTestScripts("JKE")[0];
            // Assert.Single both checks that there is exactly one step and returns it.
            RqmTestScriptStep soloStep = Assert.Single(rqm.GetTestScripts("Solo")[0].Steps);

            Assert.Equal("Manual", testScript.ScriptType);
            Assert.Equal("Logs in as a customer", testScript.Description);
            Assert.Equal(new[] { 1, 2 }, testScript.Steps.Select(step => step.StepIndex));
            Assert.Equal("Enter credentials", testScript.Steps[1].Name);
            // Step text comes back as HTML, with sibling elements joined without separators.
            Assert.Equal("<li>Enter the user</li><li>Enter the password</li>", testScript.Steps[1].Description);
            Assert.Equal("<p>The login page shows</p>", testScript.Steps[0].ExpectedResult);
            Assert.Equal("<p>It starts</p>", soloStep.ExpectedResult);
        }

        [Fact]
        public void GetTestExecutions_ReadsStateTimesAndStepResults()
        {
            RationalQualityManager rqm = CreateClient();
            List<RqmTestExecution> testExecutions = rqm.GetTestExecutions("JKE");
            RqmTestExecution testExecution = testExecutions[0];
            RqmStepResult stepResult = testExecution.StepResults[0];

            Assert.Equal("Passed", testExecution.State);
            Assert.Equal(new DateTime(2026, 11, 2, 10, 5, 0), testExecution.Updated);
            Assert.Equal(new DateTime(2026, 11, 2, 10, 0, 0), testExecution.StartTime);
            Assert.Equal(new DateTime(2026, 11, 2, 10, 4, 0), testExecution.EndTime);
            Assert.Equal("urn:com.ibm.rqm:testcase:1", testExecution.TestCase);
            Assert.Equal(new[] { 1, 2 }, testExecution.StepResults.Select(result => result.StepIndex));
            Assert.Equal("Passed", stepResult.Result);
            Assert.Equal(new DateTime(2026, 11, 2, 10, 0, 0), stepResult.StartTime);
            Assert.Equal(new DateTime(2026, 11, 2, 10, 1, 0), stepResult.EndTime);
            Assert.Equal("<p>Open the login page</p>", stepResult.Description);
            Assert.Equal("<p>Page shown</p><p>No errors</p>", stepResult.ActualResult);
            // An execution without step results has a null StepResults, which is why Program
            // guards it.
            Assert.Null(testExecutions[1].StepResults);
            Assert.Equal("Blocked", Assert.Single(rqm.GetTestExecutions("Solo")[0].StepResults).Result);
        }

        [Fact]
        public void ConvertJson2HTML_WrapsStringsInTheirTagAndWalksObjectsAndArrays()
        {
            // Traced against the expected output: the div object adds no tag, its p array wraps
            // "One" in p, the nested b object wraps "Two", and i wraps "Three"; a bare string with
            // no enclosing property stays plain.
            JToken richText = JToken.Parse("{\"div\": {\"p\": [\"One\", {\"b\": \"Two\"}], \"i\": \"Three\"}}");

            Assert.Equal("Plain", RationalQualityManager.ConvertJson2HTML(new JValue("Plain")));
            Assert.Equal("<p>One</p><b>Two</b><i>Three</i>", RationalQualityManager.ConvertJson2HTML(richText));
        }

        [Fact]
        public void LogStream_GetsEachRequestUriAndResponseBody()
        {
            MemoryStream memoryStream = new MemoryStream();
            // The writer is disposed before reading so that its buffered text is flushed into
            // memoryStream; MemoryStream.ToArray still works after the stream is closed.
            using (StreamWriter logStream = new StreamWriter(memoryStream))
            {
                CreateClient(logStream).GetProjects();
            }
            string log = Encoding.UTF8.GetString(memoryStream.ToArray());

            // The request URI is baseUrl followed by the integration service path and "projects".
            Assert.Contains("Request URI: " + baseUrl + "/service/com.ibm.rqm.integration.service.IIntegrationService/projects", log);
            Assert.Contains("Response Body: {", log);
            Assert.Contains("JKE Banking", log);
        }

        [Fact]
        public void WrongPassword_ThrowsWebExceptionOf401()
        {
            RationalQualityManager rqm = new RationalQualityManager(Username, "wrong", baseUrl, null);

            WebException exception = Assert.Throws<WebException>(() => rqm.GetTestCases("JKE"));
            // The status is read from the exception's Response, which the server ended with 401
            // and no body.
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)exception.Response).StatusCode);
        }

        [Fact]
        public void ProjectWithoutItemsOfAType_GivesAnEmptyList()
        {
            string dataFile = Path.GetTempFileName();
            // resources is empty, so the server finds no items for Empty's testplan path and sends
            // a feed without any entry, the zero-item shape.
            File.WriteAllText(dataFile, "{\"projects\": [{\"identifier\": \"urn:empty\", \"alias\": {\"content\": \"Empty\"}, \"title\": \"Empty\", \"description\": \"\"}], \"resources\": {}}");
            RqmServer emptyServer = StartServer(dataFile, out string emptyUrl);
            try
            {
                Assert.Empty(new RationalQualityManager(Username, Password, emptyUrl, null).GetTestPlans("Empty"));
            }
            finally
            {
                // finally stops the extra server and deletes the temporary file even when the
                // assertion fails.
                emptyServer.Stop();
                File.Delete(dataFile);
            }
        }

        [Fact]
        public async Task SelfSignedServerCertificate_IsRefused()
        {
            using RSA key = RSA.Create(2048);
            // The subject names the same host the client connects to, and the certificate is valid
            // from a day before to a day after now, so only its self-signed trust is left to make
            // the client refuse it.
            CertificateRequest certificateRequest = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 certificate = certificateRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            // Port 0 gets a free port, which is read from LocalEndpoint to build the client URL.
            TcpListener tcpListener = new TcpListener(IPAddress.Loopback, 0);
            tcpListener.Start();

            //An HTTPS server that answers an empty feed, so the call only fails when the certificate is refused
            Task httpsServer = Task.Run(() =>
            {
                using TcpClient tcpClient = tcpListener.AcceptTcpClient();
                using SslStream sslStream = new SslStream(tcpClient.GetStream());
                // If the client rejects the certificate, AuthenticateAsServer throws; the catch
                // swallows that so that awaiting the task does not fail the test.
                try
                {
                    sslStream.AuthenticateAsServer(certificate);
                    StreamReader reader = new StreamReader(sslStream);
                    // Reads the request headers up to the blank line that ends them; ReadLine
                    // returns null at end of stream, which also ends the loop.
                    while (!String.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    // Content-Length 11 is the byte count of {"feed":{}}, and Connection: close
                    // tells the client not to reuse the socket.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 11\r\nConnection: close\r\n\r\n{\"feed\":{}}");
                    sslStream.Write(answer);
                }
                catch (Exception)
                {
                    //The client refused the certificate
                }
            });
            // The https scheme makes the client run a TLS handshake against the certificate above.
            RationalQualityManager rqm = new RationalQualityManager(Username, Password, "https://127.0.0.1:" + ((IPEndPoint)tcpListener.LocalEndpoint).Port + "/qm", null);

            // A WebException can only come from the refused certificate, because the server would
            // otherwise answer with a valid empty feed.
            Assert.Throws<WebException>(() => rqm.GetProjects());
            // Awaiting lets the server task finish before the listener is stopped.
            await httpsServer;
            tcpListener.Stop();
        }
    }
}
