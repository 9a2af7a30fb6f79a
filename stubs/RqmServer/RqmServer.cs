//=========================================================
//  Stand-in for an IBM Rational Quality Manager (RQM) server, not the real product.
//  Serves the integration service's project and resource feeds from a JSON data file
//  over Basic authentication, so that RationalQualityManager has a server to run against.
//=========================================================
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Branonor.ElsaLix.AddOns.RationalQualityManager.Stubs
{
    public class RqmServer
    {
        //Service path relative to the prefix
        private const string SERVICE_PATH = "service/com.ibm.rqm.integration.service.IIntegrationService/";

        //The resource types that the integration service serves under a project
        private static readonly string[] ResourceTypes = { "testplan", "testsuite", "testcase", "testscript", "executionresult" };

        private HttpListener listener;
        private string servicePath;
        private string expectedAuthorization;
        private JObject data;

        /// <summary>
        /// Creates a server on the prefix (e.g. http://127.0.0.1:9080/qm/) that accepts the given
        /// credentials and serves the projects and resources of the data file
        /// </summary>
        /// <param name="prefix">The URL prefix to listen on, ending in a slash</param>
        /// <param name="username">The login username</param>
        /// <param name="password">The login password</param>
        /// <param name="dataFile">The JSON file holding the projects and their resources</param>
        public RqmServer(string prefix, string username, string password, string dataFile)
        {
            this.listener = new HttpListener();
            this.listener.Prefixes.Add(prefix);
            this.servicePath = new Uri(prefix).AbsolutePath + SERVICE_PATH;
            this.expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
            this.data = JObject.Parse(File.ReadAllText(dataFile));
        }

        /// <summary>
        /// Starts listening and serves the requests on a background thread until stopped
        /// </summary>
        public void Start()
        {
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Stops listening
        /// </summary>
        public void Stop()
        {
            listener.Close();
        }

        /// <summary>
        /// Answers the requests one at a time until the listener is closed
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception exception) when (exception is HttpListenerException || exception is ObjectDisposedException || exception is InvalidOperationException)
                {
                    return;
                }
                using (HttpListenerResponse response = context.Response)
                {
                    Answer(context.Request, response);
                }
            }
        }

        /// <summary>
        /// Answers one request: 401 without the right credentials, 404 for an unknown path or project,
        /// else the feed of the projects or of one project's resources of one type
        /// </summary>
        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.Headers["Authorization"] != expectedAuthorization)
            {
                response.StatusCode = (int)HttpStatusCode.Unauthorized;
                return;
            }

            string path = request.Url.AbsolutePath;
            JObject feed = null;
            if (path == servicePath + "projects")
            {
                feed = CreateFeed("project", data["projects"]);
            }
            else if (path.StartsWith(servicePath + "resources/"))
            {
                //The path ends in <project-alias>/<type>
                string[] parts = path.Substring(servicePath.Length + "resources/".Length).Split('/');
                bool knownProject = parts.Length == 2 && data["projects"].Any(project => (string)project["alias"]["content"] == parts[0]);
                if (knownProject && ResourceTypes.Contains(parts[1]))
                {
                    feed = CreateFeed(parts[1], data["resources"]?[parts[0]]?[parts[1]]);
                }
            }

            if (feed == null)
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            byte[] body = Encoding.UTF8.GetBytes(feed.ToString(Formatting.None));
            response.ContentType = "application/json";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>
        /// Wraps the items in a feed as RQM's JSON form of its Atom feeds does: the entry is an array for
        /// two or more items, a single object for exactly one, and left out for none
        /// </summary>
        /// <param name="tag">The element name of each item under its entry's content</param>
        /// <param name="items">The items, or null for none</param>
        private static JObject CreateFeed(string tag, JToken items)
        {
            JArray entries = new JArray();
            foreach (JToken item in items ?? new JArray())
            {
                entries.Add(new JObject(new JProperty("content", new JObject(new JProperty(tag, item)))));
            }

            JObject jFeed = new JObject();
            if (entries.Count == 1)
            {
                jFeed["entry"] = entries[0];
            }
            else if (entries.Count > 1)
            {
                jFeed["entry"] = entries;
            }
            return new JObject(new JProperty("feed", jFeed));
        }

        /// <summary>
        /// Starts the server from the command line and serves until stopped
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: RqmServer <prefix> <username> <password> <data-file>");
                return 1;
            }
            RqmServer server = new RqmServer(args[0], args[1], args[2], args[3]);
            server.Start();
            Console.WriteLine("Stand-in RQM server listening on " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
