using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace fCMS.Tests
{
	/// <summary>
	/// A temporary copy of src/Web, bin/ included, served by start.sh on free ports.
	/// </summary>
	public sealed class Site : IDisposable
	{
		public static readonly string Repo = FindRepo();
		public readonly string Root = CopyWeb();
		public readonly string Address;
		private readonly Process server;

		public Site()
		{
			int[] ports = FreePorts(2);
			int port = ports[0], fastcgiPort = ports[1];
			Address = "http://127.0.0.1:" + port + "/Index.aspx";
			var start = new ProcessStartInfo("bash", "\"" + Path.Combine(Repo, "start.sh") + "\"") { UseShellExecute = false };
			start.EnvironmentVariables["PORT"] = port.ToString();
			start.EnvironmentVariables["FASTCGI_PORT"] = fastcgiPort.ToString();
			start.EnvironmentVariables["SITE"] = Root;
			server = Process.Start(start);
			using (var client = new HttpClient())
				for (int i = 0; ; i++)
				{
					try
					{
						if (client.GetAsync(Address + "?display=about").Result.StatusCode == HttpStatusCode.OK)
							break;
					}
					catch (AggregateException) { }
					if (i == 120 || server.HasExited)
						throw new InvalidOperationException("The site did not answer at " + Address);
					Thread.Sleep(500);
				}
		}

		/// <summary>A client that keeps the session cookie, as the browser does for the Flash movie.</summary>
		public HttpClient NewClient()
		{
			return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
		}

		/// <summary>Posts an XML command the way the Flash client does and returns the answer's root.</summary>
		public async Task<XElement> PostAsync(HttpClient client, string xml)
		{
			var body = new StringContent(xml, Encoding.UTF8, "application/x-www-form-urlencoded");
			HttpResponseMessage answer = await client.PostAsync(Address, body);
			return XDocument.Parse(await answer.Content.ReadAsStringAsync()).Root;
		}

		/// <summary>Logs in as the user in users.config and returns the SID.</summary>
		public async Task<string> LogInAsync(HttpClient client)
		{
			return (string)(await PostAsync(client, "<fb action=\"login\" username=\"admin\" password=\"admin\"/>")).Attribute("SID");
		}

		/// <summary>The message the site's config.xml gives for an error code.</summary>
		public string Message(string key)
		{
			return XDocument.Load(Path.Combine(Root, "config", "config.xml")).Descendants("e").Single(e => (string)e.Attribute("key") == key).Value;
		}

		/// <summary>A copy of src/Web in a new temporary folder.</summary>
		public static string CopyWeb()
		{
			string web = Path.Combine(Repo, "src", "Web");
			string root = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			foreach (string dir in Directory.GetDirectories(web, "*", SearchOption.AllDirectories))
				Directory.CreateDirectory(root + dir.Substring(web.Length));
			foreach (string file in Directory.GetFiles(web, "*", SearchOption.AllDirectories))
				File.Copy(file, root + file.Substring(web.Length));
			return root;
		}

		private static string FindRepo()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "start.sh")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			return dir;
		}

		private static int[] FreePorts(int count)
		{
			TcpListener[] listeners = Enumerable.Range(0, count).Select(i => new TcpListener(IPAddress.Loopback, 0)).ToArray();
			foreach (TcpListener listener in listeners)
				listener.Start();
			int[] ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
			foreach (TcpListener listener in listeners)
				listener.Stop();
			return ports;
		}

		public void Dispose()
		{
			// start.sh stops both servers when it is ended with TERM.
			Process.Start("kill", "-TERM " + server.Id).WaitForExit();
			server.WaitForExit(20000);
			Directory.Delete(Root, true);
		}
	}

	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<Site> { }
}
