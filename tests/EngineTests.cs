/*
 * Runs end-to-end tests that drive Engine.aspx over HTTP and check the XML it returns. Each test
 * builds a request through Get or Browser, parses the reply into an XmlDocument with Xml, and
 * reads nodes by XPath, often through Text. Cookies in a CookieContainer carry a session between
 * requests, so tests that reuse one client depend on the order of their calls. The mail test also
 * reads delivered messages from disk.
 */
using System.Net;
using System.Xml;

// Speaks HTTP to the site that tests/run serves at 127.0.0.1:8080, as a browser would.
public class EngineTests
{
    static readonly Uri Site = new Uri("http://127.0.0.1:8080/");

    // A new client is a new browser, and so a new session.
    static HttpClient Browser(CookieContainer cookies = null) =>
        new HttpClient(new HttpClientHandler { CookieContainer = cookies ?? new CookieContainer() }) { BaseAddress = Site };

    /// <summary>
    /// Blocks on .Result, and LoadXml throws if the body is not well-formed XML, so a non-XML reply
    /// fails the test here rather than at an assertion.
    /// </summary>
    static XmlDocument Xml(HttpResponseMessage response)
    {
        var doc = new XmlDocument();
        doc.LoadXml(response.Content.ReadAsStringAsync().Result);
        return doc;
    }

    /// <summary>
    /// The query is appended straight to "Engine.aspx", so callers pass "" or a string that starts
    /// with "?"; without a browser each call gets a fresh session.
    /// </summary>
    static XmlDocument Get(string query, HttpClient browser = null) =>
        Xml((browser ?? Browser()).GetAsync("Engine.aspx" + query).Result);

    static string Text(XmlDocument doc, string xpath) => doc.SelectSingleNode(xpath)?.InnerXml;

    [Fact]
    public void DefaultPageIsIndexUntilTheSessionAsksForAnother()
    {
        var browser = Browser();
        Assert.Equal("Hello from index.xml", Text(Get("", browser), "/resultset/command[@name='index']//cell"));
        // The reply is ignored; only the session state this request leaves behind matters to the
        // next call.
        Get("?page=commands", browser);
        Assert.NotNull(Get("", browser).SelectSingleNode("/resultset/command[@name='empty']"));
    }

    [Fact]
    public void NamedPageRunsItsQueryFileAndAMissingOneIsAnError()
    {
        Assert.Equal(4, Get("?page=commands").SelectNodes("/resultset/command").Count);
        Assert.StartsWith("\nCan not load nosuch.xml", Text(Get("?page=nosuch"), "/error"));
        // The query decodes to R&D, and InnerText is used because InnerXml would give the
        // ampersand as &amp;.
        Assert.StartsWith("\nCan not load R&D.xml", Get("?page=R%26D").SelectSingleNode("/error").InnerText);
    }

    [Fact]
    public void BindingTakesEachVariableFromTheFirstSourceInEngineOrder()
    {
        var cookies = new CookieContainer();
        var browser = Browser(cookies);
        // Uses GET when form is null; otherwise it POSTs a single name field to the same URL.
        XmlDocument Vars(string query, string form = null) => Xml(form == null
            ? browser.GetAsync("Engine.aspx?page=vars" + query).Result
            : browser.PostAsync("Engine.aspx?page=vars" + query, new FormUrlEncodedContent(new Dictionary<string, string> { ["name"] = form })).Result);
        string Name(string query, string form = null) => Text(Vars(query, form), "//statement[@name='name']//cell");

        Assert.Equal("xmlbysql", Text(Vars("&title=one"), "//statement[@name='title']//cell")); // appSettings over GET
        Assert.Equal("one", Name("&name=one"));         // GET
        Assert.Equal("one", Name(""));                  // the session keeps it
        cookies.Add(Site, new Cookie("name", "two"));
        Assert.Equal("two", Name(""));                  // cookie over session
        Assert.Equal("three", Name("", "three"));       // POST over cookie
        Assert.Equal("four", Name("&name=four", "three")); // GET over POST
    }

    [Fact]
    public void BindingThatCannotLoadIsAnError()
    {
        Assert.NotNull(Get("?page=badbinding").SelectSingleNode("/resultset/error"));
    }

    [Fact]
    public void StyleAloneIsAStylesheetInstruction()
    {
        // The XPath has no leading slash and is evaluated from the document node, so it finds a
        // processing instruction at the document's top level.
        var pi = Get("?page=style").SelectSingleNode("processing-instruction('xml-stylesheet')");
        Assert.Equal("type=\"text/xsl\" href=\"count.xslt\"", pi.Value.Trim());
    }

    [Fact]
    public void ServerStyleAnswersTheTransformWithItsMime()
    {
        var response = Browser().GetAsync("Engine.aspx?page=serverstyle").Result;
        Assert.Equal("text/plain", response.Content.Headers.ContentType.MediaType);
        Assert.Equal("commands: 1", response.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void EmptyEchoesTheStatement()
    {
        Assert.Equal("text and <b>markup</b>", Text(Get("?page=commands"), "//command[@name='empty']//cell"));
    }

    [Fact]
    public void FolderListsMatchingFilesWithSizes()
    {
        var rows = Get("?page=commands").SelectNodes("//command[@name='folder']//row");
        Assert.Single(rows);
        Assert.Equal("hello.html", rows[0].SelectSingleNode("cell[@name='file name']").InnerText);
        Assert.Equal("13", rows[0].SelectSingleNode("cell[@name='file size']").InnerText);
    }

    [Fact]
    public void DirListsMatchingSubfolders()
    {
        var cells = Get("?page=commands").SelectNodes("//command[@name='dir']//cell");
        // Cast turns XmlNodeList into a typed sequence for LINQ, and Assert.Equal then compares
        // the two sequences element by element.
        Assert.Equal(new[] { "bin" }, cells.Cast<XmlNode>().Select(c => c.InnerText));
    }

    [Fact]
    public void UnknownTypeIsAnErrorInItsCommand()
    {
        Assert.Equal("unknown type: nosuch", Text(Get("?page=commands"), "//command[@name='unknown']/error"));
    }

    // A statement's columns and rows, as "id,name|1,apple|2,pear".
    static string Table(XmlNode statement) => string.Join("|",
        statement.SelectNodes("columns|records/row").Cast<XmlNode>().Select(r => string.Join(",",
            r.ChildNodes.Cast<XmlNode>().Select(c => r.Name == "columns" ? c.Attributes["name"].Value : c.InnerText))));

    [Fact]
    public void OdbcGivesTheTablesRows()
    {
        Assert.Equal("id,name|1,apple|2,pear", Table(Get("?page=db").SelectSingleNode("//command[@name='odbc']/statement[@name='rows']")));
    }

    [Fact]
    public void OledbGivesTheTablesRowsThroughOdbc()
    {
        Assert.Equal("id,name|1,apple|2,pear", Table(Get("?page=db").SelectSingleNode("//command[@name='oledb']/statement[@name='rows']")));
    }

    [Fact]
    public void OdbcEscapesResultSetsAndErrors()
    {
        var odbc = Get("?page=db").SelectSingleNode("//command[@name='odbc']");
        Assert.Equal("&lt;b&gt;red&lt;/b&gt;", Text(odbc.OwnerDocument, "//statement[@name='escaped']//cell"));
        Assert.Equal("<b>red</b>", Text(odbc.OwnerDocument, "//statement[@name='unsafe']//cell"));
        // Two statements share the name two, and each must give its own table in document order.
        Assert.Equal(new[] { "one|1", "two|2" }, odbc.SelectNodes("statement[@name='two']").Cast<XmlNode>().Select(Table));
        Assert.NotNull(odbc.SelectSingleNode("statement[@name='failing']/error"));
        // A statement after a failing one must still return its rows.
        Assert.Equal("three|3", Table(odbc.SelectSingleNode("statement[@name='after']")));
        Assert.Contains("nosuch", Text(odbc.OwnerDocument, "//command[@name='closed']/error"));
    }

    [Fact]
    public void WebFetchesEachUrlEscapedOrAsXml()
    {
        var web = Get("?page=web").SelectSingleNode("//command[@name='web']");
        // The escaped body keeps a trailing newline, while the unsafe cell on the next line has
        // none.
        Assert.Equal("&lt;p&gt;hello&lt;/p&gt;\n", web.SelectSingleNode("statement[@name='escaped']//cell").InnerXml);
        Assert.Equal("<p>hello</p>", web.SelectSingleNode("statement[@name='unsafe']//cell").InnerXml);
        Assert.NotNull(web.SelectSingleNode("statement[@name='closed']/error"));
    }

    [Fact]
    public void MailSendsEachStatementThroughTheSmtpServer()
    {
        var mail = Get("?page=mail").SelectSingleNode("//command[@name='mail']");
        Assert.Equal("ok", mail.SelectSingleNode("statement[@name='plain']//cell").InnerText);
        Assert.Equal("ok", mail.SelectSingleNode("statement[@name='html']//cell").InnerText);
        Assert.NotNull(mail.SelectSingleNode("statement[@name='nobody']/error"));

        // Reads every file in the new folder under MAILDIR; if that variable is unset,
        // Path.Combine throws ArgumentNullException.
        var received = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("MAILDIR"), "new")).Select(File.ReadAllText).ToList();
        // Single requires exactly one match, and the trailing newline stops a subject from
        // matching a longer one.
        string Arrived(string subject) => received.Single(m => m.Contains("Subject: " + subject + "\n"));
        foreach (var (subject, type, body) in new[] { ("Plain", "text/plain", "Hello, Tom & Jerry"), ("Html", "text/html", "<p>Hello, <b>user</b></p>") })
        {
            var m = Arrived(subject);
            Assert.Contains("From: <site@example.com>\n", m);
            Assert.Contains("To: <user@example.com>\n", m);
            // The semicolon requires parameters after the media type.
            Assert.Contains("Content-Type: " + type + ";", m);
            // The body must come right after the blank line that ends the headers; TrimEnd drops
            // trailing whitespace first.
            Assert.EndsWith("\n\n" + body, m.TrimEnd());
        }
    }
}
