/*
 * Runs end-to-end tests against the live site over HTTP. A shared Site fixture starts the site
 * and, when disposed, deletes the log folders named after its random host. Each test logs accesses
 * to its own page under that host through Write.aspx, where the Referer header names the logged
 * page. It reads them back through WebForm1.aspx, and posts the form back to sort rows or download
 * CSV. The tests cover row order, sorting, concurrent requests, Shift-JIS CSV, path confinement
 * and the 5000-row limit.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using tAccessLogSystem;
using Xunit;

// Starts the site with its own start script, in a session of its own, and stops its process group.
public class Site : IDisposable
{
	/// <summary>
	/// Climbs four levels up from the test output folder to the site's src folder, where the
	/// logdata folder and log XML files are checked.
	/// </summary>
	public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../tAccessLogSystem/src/"));
	public const string Address = "http://127.0.0.1:8080/";
	/// <summary>
	/// The random host starts every logged URL, so Dispose can find and delete only this run's
	/// logdata folders by that prefix.
	/// </summary>
	public readonly string Host = "t" + Guid.NewGuid().ToString("N");
	readonly Process process;

	public Site()
	{
		// setsid puts the script in a new session, so its process id also names the process group
		// that Dispose signals.
		process = Process.Start(new ProcessStartInfo("setsid", "bash ../start.sh") { WorkingDirectory = Root, UseShellExecute = false });
		// Polls once a second until the page answers, and rethrows on the 121st failure, after
		// about two minutes.
		for (int i = 0; ; i++)
		{
			try { new WebClient().DownloadString(Address + "WebForm1.aspx"); return; }
			catch (WebException) { if (i == 120) throw; Thread.Sleep(1000); }
		}
	}

	public void Dispose()
	{
		// The negative id after "--" makes kill signal the whole process group. WaitForExit waits
		// only for kill itself.
		Process.Start("kill", "-TERM -- -" + process.Id).WaitForExit();
		foreach (string folder in Directory.GetDirectories(Path.Combine(Root, "logdata"), Host + "*"))
			Directory.Delete(folder, true);
	}
}

public class SiteTests : IClassFixture<Site>
{
	readonly Site site;
	readonly string page;

	public SiteTests(Site site)
	{
		this.site = site;
		// xUnit builds a new instance for each test while the Site fixture is shared, so each test
		// gets a fresh page and sees only its own rows.
		page = "http://" + site.Host + "/" + Guid.NewGuid().ToString("N") + ".html";
	}

	static WebClient Client(string referer)
	{
		WebClient client = new WebClient { Encoding = Encoding.UTF8 };
		client.Headers["User-Agent"] = "SiteTests";
		// With a null referer the header is left out, which WritesNothingWithoutAReferer relies
		// on.
		if (referer != null) client.Headers["Referer"] = referer;
		return client;
	}

	static void Write(string referer, string refer)
	{
		Client(referer).DownloadString(Site.Address + "Write.aspx?refer=" + Uri.EscapeDataString(refer));
	}

	static string View(string url)
	{
		return Client(null).DownloadString(Site.Address + "WebForm1.aspx?url=" + Uri.EscapeDataString(url));
	}

	// Posts the page's form back, as a browser does, with the extra fields given.
	byte[] PostBack(WebClient client, string html, string name, string value)
	{
		NameValueCollection form = new NameValueCollection();
		// Copies each hidden input written as name, id, value, so the post carries the page's
		// current state. A repeated name keeps its last value.
		foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"(\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
			form[m.Groups[1].Value] = m.Groups[2].Value;
		form[name] = value;
		// Posts to the same page URL, so the response shows the same log.
		return client.UploadValues(Site.Address + "WebForm1.aspx?url=" + Uri.EscapeDataString(page), form);
	}

	// The order in which the rows show their refer, e.g. "ba" for rows refer-b then refer-a.
	static string Order(string html)
	{
		return string.Concat(Regex.Matches(html, "<td>refer-(\\w)</td>").Cast<Match>().Select(m => m.Groups[1].Value));
	}

	[Fact]
	public void RecordsAccessesAndShowsThemNewestFirst()
	{
		Write(page, "refer-a");
		Write(page, "refer-b");

		string html = View(page);
		Assert.Contains("<span id=\"LabelTargetURL\">" + page + "</span>", html);
		Assert.Equal("ba", Order(html));
		// A row's cells are host, user agent (set by Client), refer, and a time shaped like
		// 1/2/2024 3:04:05.
		Assert.Matches("<td>[^<]+</td><td>SiteTests</td><td>refer-b</td><td>\\d+/\\d+/\\d{4} \\d+:\\d+:\\d+</td>", html);
	}

	[Fact]
	public void RecordsAndShowsAnHttpsPageWithAPortAndAQuery()
	{
		string url = "https://" + site.Host + ":8443/page.aspx?id=1&lang=ja";
		Write(url, "refer-a");

		string html = View(url);
		// The label HTML-encodes the ampersand in the query.
		Assert.Contains("<span id=\"LabelTargetURL\">" + url.Replace("&", "&amp;") + "</span>", html);
		Assert.Equal("a", Order(html));
	}

	[Fact]
	public void KeepsEveryAccessWhenRequestsComeAtOnce()
	{
		ServicePointManager.DefaultConnectionLimit = 40;
		// Runs 20 writes and 20 views at once, with the connection limit raised so all 40 can be
		// in flight. Exactly 20 rows afterwards means no write was lost.
		Enumerable.Range(0, 40).AsParallel().WithDegreeOfParallelism(40).ForAll(i => { if (i % 2 == 0) Write(page, "refer-x"); else View(page); });
		Assert.Equal(20, Order(View(page)).Length);
	}

	[Fact]
	public void SortsByAClickedColumnAscendingThenDescending()
	{
		Write(page, "refer-b");
		Write(page, "refer-c");
		Write(page, "refer-a");
		string html = View(page);
		Assert.Equal("acb", Order(html));
		// Takes the postback target of the HTTP_REFERER header link out of the HTML-encoded
		// __doPostBack call.
		string header = Regex.Match(html, "__doPostBack\\(&#39;([^&]+)&#39;,&#39;&#39;\\)\">HTTP_REFERER<").Groups[1].Value;

		WebClient client = Client(null);
		// Each post sends the previous response's hidden state. The first click sorts ascending
		// ("abc") and a second click on the same column sorts descending ("cba").
		html = client.Encoding.GetString(PostBack(client, html, "__EVENTTARGET", header));
		Assert.Equal("abc", Order(html));
		html = client.Encoding.GetString(PostBack(client, html, "__EVENTTARGET", header));
		Assert.Equal("cba", Order(html));
	}

	[Fact]
	public void DownloadsTheLogAsShiftJisCsv()
	{
		Write(page, "東京から");
		WebClient client = Client(null);

		// The button name is used as it stands, and the field is sent just as the button would be.
		byte[] csv = PostBack(client, View(page), "ButtonDonwloadCsv", "CSV");
		Assert.Equal("attachment;filename=tAccessLogSystem.csv", client.ResponseHeaders["Content-Disposition"]);
		// Decoding as Shift-JIS checks that the Japanese refer survives the round trip. Splitting
		// on CRLF with empty entries removed drops the trailing blank line.
		string[] lines = Encoding.GetEncoding("Shift-JIS").GetString(csv).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal(2, lines.Length);
		Assert.Equal("REMOTE_HOST,HTTP_USER_AGENT,HTTP_REFERER,AccessTime", lines[0]);
		Assert.Contains(",SiteTests,東京から,", lines[1]);
	}

	[Fact]
	public void WritesNothingWithoutAReferer()
	{
		// Snapshots every file under Root, so an equal list afterwards shows that nothing was
		// created.
		string[] before = Directory.GetFiles(Site.Root, "*", SearchOption.AllDirectories);
		Write(null, "refer-a");
		Assert.Equal(before, Directory.GetFiles(Site.Root, "*", SearchOption.AllDirectories));
	}

	[Fact]
	public void WritesNoLogOutsideLogdata()
	{
		// The "../../" segments try to climb out of logdata. The check is that no log lands
		// directly in Root.
		Write("http://" + site.Host + "/../../" + site.Host + ".html", "refer-a");
		Assert.False(File.Exists(Path.Combine(Site.Root, site.Host + ".html.xml")));
	}

	[Fact]
	public void LogsAnIndexPageUnderItsFolder()
	{
		// Index.html is read back through its folder URL with a trailing slash, so both URLs must
		// map to one log.
		Write("http://" + site.Host + "/folded/Index.html", "refer-a");
		Assert.Equal("a", Order(View("http://" + site.Host + "/folded/")));
	}

	[Fact]
	public void KeepsTheNewest5000Rows()
	{
		// Url2XmlPath gives a backslash path, so it is switched to forward slashes before joining
		// with Root.
		string path = Path.Combine(Site.Root, AppLib.Url2XmlPath(page).Replace('\\', '/'));
		DataSet dataSet = AppLib.CreateDataSet();
		// Seeds exactly 5000 old rows. After one more write the count must stay 5000, with the new
		// row at index 0.
		for (int i = 0; i < 5000; i++)
			dataSet.Tables[0].Rows.Add("host", "agent", "old", DateTime.Now);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		dataSet.WriteXml(path, XmlWriteMode.WriteSchema);

		Write(page, "new");

		dataSet = AppLib.CreateDataSet();
		dataSet.ReadXml(path);
		Assert.Equal(5000, dataSet.Tables[0].Rows.Count);
		Assert.Equal("new", dataSet.Tables[0].Rows[0]["HTTP_REFERER"]);
	}
}
