/*
 * Answers a web request by loading an XML command file chosen by the "page" variable, optionally
 * rewriting it through an XSLT binding stylesheet, running each command against a data source and
 * writing the results as an XML resultset. Page_Load sets the order: createVariables merges app
 * settings, query string, form, cookies and session into parameters, loadQuery reads the command
 * file, setVariables writes the merged values back into session, and execute dispatches each
 * command element by its connection type. Each command handler returns a fragment wrapped in a
 * command element, with its failures written as error elements. The resultset is sent as raw XML
 * carrying an xml-stylesheet instruction, or transformed on the server when the style element asks
 * for it.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using System.Net;
using System.Configuration;
using System.Collections.Specialized;

using System.Data.OleDb;
using System.Data.Odbc;

namespace xmlbysql
{
	public class Engine : System.Web.UI.Page
	{
		/// <summary>
		/// query keeps the command file as loaded; commands starts as a copy of it and may be
		/// replaced by the binding transform's output, so query itself is never rewritten.
		/// </summary>
		private XmlDocument query    = new XmlDocument();
		private XmlDocument commands = new XmlDocument();
		/// <summary>
		/// Holds each variable under its first-seen name only, and only names that pass
		/// XmlConvert.VerifyName, so every key can also be passed as an XSLT parameter.
		/// </summary>
		private NameValueCollection parameters = new NameValueCollection();

		/// <summary>
		/// Set by insertVariable when a variable named "page" arrives; checkPageName turns null or
		/// empty into "index".
		/// </summary>
		private string pageID   = string.Empty;
		private string content = "";
		/// <summary>
		/// Exception text from loadQuery, echoed inside the error document when the command file
		/// can't be read.
		/// </summary>
		private string cantLoad;
		private string bindingName = @"...";

		private void Page_Load(object sender, System.EventArgs e)
		{ 
			bool ok = true;
			// Server caching must be turned off to prevent 
			// database from just outputting first ASPX it receives, 
			// including one dating from long ago.  So there.                   
			Response.Cache.SetNoServerCaching();
			Response.Expires = 0;	

			XmlDocument bind = new XmlDocument();
			XslTransform trans = new XslTransform();

			// Must run before loadQuery, because loadQuery builds the file name from pageID, which
			// createVariables sets.
			createVariables();
			if(loadQuery()){

				// The session is replaced by the merged parameters, so values from this request
				// come back as session variables, the lowest-priority source, on the next request.
				setVariables();
				// Copies query through its serialized text, so the binding transform below can
				// replace commands without touching query.
				commands.LoadXml(query.OuterXml);

				XsltArgumentList xslargs = new XsltArgumentList();

				// The binding element names a stylesheet path, mapped relative to the requested
				// page, that rewrites the command document before it runs.
				if(commands.SelectSingleNode("commands/binding")!=null)
				{
					try{
						bindingName = Server.MapPath(commands.SelectSingleNode("commands/binding").InnerText);
						bind.Load(bindingName);
						// This is getting old XslTransform, but security model of the new XslCompiledTransform is not compatible :-(
						trans.Load(bind, new XmlUrlResolver(), null);
						// bind is reused: once the stylesheet has been compiled into trans, bind
						// is reloaded with the command XML as the transform input.
						bind.LoadXml(commands.OuterXml);

						// insert stylesheet parameters
						foreach(string k in parameters.AllKeys)
							xslargs.AddParam(k, "", parameters[k]);

						// echange commands
						commands.Load(trans.Transform(bind, xslargs, new XmlUrlResolver()));
						commands.LoadXml("<?xml version=\"1.0\" ?>"+commands.OuterXml);
					}
					catch(Exception ex)
					{ 
						// Any failure in the binding step skips execution entirely; the exception
						// text goes through safeString so the reply stays well-formed XML.
						Response.Write("<?xml version=\"1.0\" ?>\n<resultset><error>\n"+safeString(ex.ToString())+"\n</error></resultset>");
						ok = false;
					}
				}
				if(ok)execute(commands);
			}else{
				// Reply when the command file can't be loaded, naming the file and carrying the
				// exception text as a message element.
				content  = "<?xml version=\"1.0\" ?><error>\n";
				content += "Can not load "+safeString(pageID)+".xml\n";
				content += "<message>\n"+safeString(cantLoad)+"\n</message>";
				content += "</error>";
				Response.Write(content);
			}
		}
		private void checkPageName(){
			// A request without a page value loads index.xml.
			if(pageID==null || pageID.Length<1)pageID = "index";
		}
		private bool loadQuery(){
			bool loaded = true;
			try{
				// MapPath resolves the name against the requested page's folder, e.g.
				// page=reports/sales loads reports/sales.xml from there.
				query.Load(Server.MapPath(pageID+".xml"));
			}catch(Exception ex){
				cantLoad = ex.ToString();
				loaded = false;
			}
			return loaded;
		}
		private void insertCookieVariables(){
			foreach(string k in Request.Cookies){
				insertVariable(k, Request.Cookies[k].Value);
			}
		}
		private void insertGetVariables(){
			// GET values arrive decoded by this server
			foreach(string k in Request.QueryString){
				insertVariable(k, Request.QueryString[k]);
			}
		}
		private void insertPostVariables(){
			// POST vars come with no encoding	
			foreach(string k in Request.Form){
				insertVariable(k, Request.Form[k]);
			}
		}
		private void insertSessionVariables(){
			foreach(string k in Page.Session.Keys){
				// Values are stored as strings by setVariables, so ToString returns them unchanged
				// on the next request.
				insertVariable(k, Page.Session[k].ToString());
			}
		}
		private void insertGlobalVariables(){
			foreach(string k in ConfigurationSettings.AppSettings){
				insertVariable(k, ConfigurationSettings.AppSettings[k]);
			}
		}
		private void setVariables(){
			// Clearing the session first means only the current merged parameters persist, not
			// leftovers from older requests.
			this.Page.Session.RemoveAll();
			foreach(string k in parameters.AllKeys){
				this.Page.Session.Add(k, parameters[k]);
			}
		}
		/// <summary>
		/// The call order sets precedence, because insertVariable keeps the first value for a name:
		/// an app setting overrides a query-string value of the same name, and GET overrides POST,
		/// cookies and session.
		/// </summary>
		private void createVariables(){
			insertGlobalVariables();
			insertGetVariables();
			insertPostVariables();
			insertCookieVariables();
			insertSessionVariables();
			checkPageName();
			// Adds "page" only when no earlier source supplied it, so the defaulted pageID is
			// still visible to stylesheets.
			insertVariable("page", pageID);
		}
		private void insertVariable(string varName, string varValue)
		{
			// A name already present is skipped, which is what makes earlier sources win.
			if(varName!=null && parameters[varName]==null)
			{
				// pageID is taken from the first "page" value seen.
				if(varName=="page")pageID=varValue;
				try
				{
					// VerifyName throws for names that aren't valid XML names, such as "1st" or "a
					// b"; the empty catch drops those variables.
					parameters[XmlConvert.VerifyName(varName)] = varValue; 
				}
				catch{}
			}
		}
#region transformations

		private void execute(XmlDocument cmds){
			XmlNode styleTransform = null;
			string style = null;
			string mime  = null;
			XmlDocument doc = new XmlDocument();
			XslTransform trans = new XslTransform();
			string pageContent = "<?xml version=\"1.0\" ?>";

			//<?xml-stylesheet type="text/xsl" href="xslt/identity.xslt" ?>
			if(cmds.SelectSingleNode("commands/style")!=null)
			{
				// The stylesheet instruction is added whenever a style element exists, including
				// when the server also applies the transform.
				pageContent += 
					"\n<?xml-stylesheet type=\"text/xsl\" href=\""+
					cmds.SelectSingleNode("commands/style").InnerText+"\" ?>";

				// Only transform="server" triggers the server-side transform below; any other
				// value, or none, sends the raw resultset.
				styleTransform = cmds.SelectSingleNode("commands/style/@transform");
				try
				{
					// The mime attribute is optional; when it is absent SelectSingleNode returns
					// null, the exception is swallowed and mime stays null.
					mime  = 
						cmds.SelectSingleNode("commands/style/@mime").InnerText;
				}catch{}
				style = cmds.SelectSingleNode("commands/style").InnerText;
			}
			pageContent += "\n<resultset>";

			string c2 = "";


			try
			{
				// GetElementsByTagName finds command elements at any depth, in document order.
				XmlNodeList nodeList = cmds.GetElementsByTagName ("command");
				for (int i=0; i < nodeList.Count; i++) c2+=executeCommand(nodeList [i]);
				pageContent += c2;
			}
			catch (Exception ex)
			{
				// c2 is appended only after the loop completes, so an exception escaping one
				// command, such as a missing connection element, discards the output of commands
				// that already ran.
				pageContent += "\n<error>" + ex.Message + "</error>";
			}


			pageContent += "\n</resultset>";
			// The else below pairs with the inner if, so a transform value other than "server"
			// falls through to a raw write.
			if(styleTransform!=null)
				if(styleTransform.InnerText=="server")
				{
					try {
						if(mime!=null)Response.ContentType = mime;
						doc.Load(Server.MapPath(style));
						trans.Load(doc, new XmlUrlResolver(), null);
						doc.LoadXml(pageContent);
						// The transformed output goes straight to the response stream; the
						// stylesheet instruction in pageContent is part of the transform's input.
						trans.Transform(doc,null,Response.OutputStream, new XmlUrlResolver());
					}catch(Exception ex){
						Response.Write("<?xml version=\"1.0\" ?>\n<resultset><error>\n"+safeString(ex.ToString())+"\n</error></resultset>");
					}
				}else{
					Response.Write(pageContent);
				}
			else
				Response.Write(pageContent);
		}	

#endregion

#region utilites
		/// <summary>
		/// The ampersand is replaced first so that entities produced by the later replacements
		/// aren't escaped twice; "a&lt;b" becomes "a&amp;lt;b".
		/// </summary>
		private string safeString(string s){
			s = s.Replace ("&", "&amp;");
			s = s.Replace ("<", "&lt;");
			s = s.Replace (">", "&gt;");
			s = s.Replace ("\"", "&quot;");
			s = s.Replace ("'", "&apos;");
			return s;
		}
		/// <summary>
		/// Text that parses as a whole XML document is embedded as re-serialized markup, so
		/// "&lt;b&gt;hi&lt;/b&gt;" passes through; anything else is escaped, so "a&lt;b" becomes
		/// "a&amp;lt;b" and plain text such as "hi" comes back unchanged.
		/// </summary>
		private string unsafeString(string s)
		{
			string xmlContent;
			XmlDocument doc=new XmlDocument();
			try
			{
				doc.LoadXml(s);
				xmlContent=doc.OuterXml;
			}
			catch
			{
				xmlContent=safeString(s);
			}
			return xmlContent;
		}

		/// <summary>
		/// Reverses safeString, with the ampersand last so "&amp;amp;lt;" yields "&amp;lt;" and not
		/// "&lt;". Applied to InnerText, which already decodes one level, an "&amp;amp;lt;" written
		/// in a command file reaches the driver as "&lt;".
		/// </summary>
		private string nativeString(string s){
			s = s.Replace ("&lt;", "<");
			s = s.Replace ("&gt;", ">");
			s = s.Replace ("&quot;", "\"");
			s = s.Replace ("&apos;", "'");
			s = s.Replace ("&amp;", "&");
			return s;
		}

#endregion

#region commands
		private string executeCommand(XmlNode cmd){
			string c="";
			// A command without a connection element or type attribute throws here, and the
			// exception propagates to execute.
			switch(cmd.SelectSingleNode("connection").Attributes["type"].Value){
				case "folder":
					c+=executeCommand_folder(cmd); break;
				case "dir":
					c+=executeCommand_dir(cmd); break;
				case "empty":
					c+=executeCommand_empty(cmd); break;
				case "oledb":
					c+=executeCommand_oledb(cmd); break;
				case "odbc":
					c+=executeCommand_odbc(cmd); break;

				case "web":
					c+=executeCommand_web(cmd); break;

				case "mail":
					c+=executeCommand_mail(cmd); break;

				default:
					c+=executeCommand_unknown(cmd); break;
			}
			return c;
		}
		/// <summary>
		/// Sends one message per statement element, using the connection text as the SMTP server
		/// and the from, to and subject attributes; a sent message yields a single "ok" cell.
		/// </summary>
		private string executeCommand_mail(XmlNode cmd){
			string c = "";
			string c2= "";
			string safe = "";
			string mailType="";
			string c3 = null;
			// Select type="mail"->connection /*, query */
			XmlNodeList stmt=cmd.SelectNodes("statement");

			c+="\n<command name=\""+cmd.Attributes["name"].Value+"\">";
			try
			{
				// SmtpServer is a static property, so the server set here applies to every message
				// sent afterwards in the process.
				System.Web.Mail.SmtpMail.SmtpServer = cmd.SelectSingleNode("connection").InnerText;

				for (int i=0; i<stmt.Count; i++)
				{	
					safe = "";
					try{
						// The unsafe and type attributes are optional; when one is missing the
						// exception is swallowed and the empty default is kept.
						safe = stmt[i].Attributes["unsafe"].Value;
					}catch{}

					System.Web.Mail.MailMessage mail=new System.Web.Mail.MailMessage();
					mail.From = stmt[i].Attributes["from"].Value;
					mail.To = stmt[i].Attributes["to"].Value;
					mail.Subject = stmt[i].Attributes["subject"].Value;

					mailType = "";
					try{
						mailType = stmt[i].Attributes["type"].Value;
					}catch{}

					if(mailType=="html")mail.BodyFormat = System.Web.Mail.MailFormat.Html;
						
					c2+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
					c3="";
					try{
							
						c3+="\n<columns><column name=\"mail\" /></columns>";
						c3+="\n<records>";
						c3+="\n<row>";
						// "ok" is written before sending, but c3 joins c2 only after Send returns,
						// so a failed send shows only the error element.
						c3+="<cell name=\"mail\">ok";
										
						// With unsafe="yes" the body is the statement's inner markup passed
						// through unsafeString; otherwise it is the inner text, escaped only for
						// HTML mail.
						if(safe=="yes")
							mail.Body = unsafeString(stmt[i].InnerXml);
						else
							mail.Body = mailType=="html" ? safeString(stmt[i].InnerText) : stmt[i].InnerText;

						System.Web.Mail.SmtpMail.Send(mail);
							
						c3+="</cell>";

						c3+="\n</row>";
						c3+="\n</records>";
						c2+=c3;
					}catch(Exception ex){
						c2+="\n<error>"+safeString(ex.Message)+"</error>";
					}
					c2+="\n</statement>";
				}
				c+=c2;
			}
			catch (Exception ex)
			{
				c += "\n<error>" + safeString(ex.Message) + "</error>";
			}
			c+="\n</command>";
			return c;
		}

		/// <summary>
		/// One connection per command is shared by all its statements; each result set of a
		/// statement becomes its own statement element with the same name.
		/// </summary>
		private string executeCommand_odbc(XmlNode cmd)
		{
			string c = "";
			string c2= "";
			string c3;
			string safe="";
			OdbcConnection conn;
			OdbcCommand odbcCommand;
			OdbcDataReader odbcReader = null;
			XmlNodeList stmt=cmd.SelectNodes("statement");

			c+="\n<command name=\""+cmd.Attributes["name"].Value+"\">";
			try
			{
				string connectString = nativeString(cmd.SelectSingleNode("connection").InnerText);

				conn = new OdbcConnection (connectString);
				conn.Open ();
				for (int i=0; i<stmt.Count; i++)
				{	
					try{
						c3="";
						odbcCommand = new OdbcCommand (nativeString(stmt[i].InnerText), conn);
						odbcReader = odbcCommand.ExecuteReader ();

						int column;
						bool b=true;

						// Every result set except the last closes its statement element inside
						// this loop; the last one is closed by the shared closing tag after the
						// try. With two result sets: open, records, close, open, records, then the
						// shared close.
						while (b)
						{
							safe="";
							try{
								safe = stmt[i].Attributes["unsafe"].Value;
							}catch{}
							c3+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
							c3+="\n<columns>";
							for (column = 0; column < odbcReader.FieldCount; ++column) c3+="<column name=\""+odbcReader.GetName (column)+"\"/>";
							c3+="\n</columns>";
							c3+="\n<records>";
							// for each row
							while (odbcReader.Read ())
							{
								c3+="\n<row>";
								for (column = 0; column < odbcReader.FieldCount; ++column)
								{
									c3+="<cell name=\""+odbcReader.GetName (column)+"\">";
									// With unsafe="yes", a column value holding a well-formed XML
									// document is embedded as markup instead of escaped text.
									if(safe=="yes")
										c3+=unsafeString (odbcReader.GetValue (column).ToString ());
									else
										c3+=safeString (odbcReader.GetValue (column).ToString ());
									c3+="</cell>";
								}
								c3+="\n</row>";
							}
							c3+="\n</records>";
							b = odbcReader.NextResult ();
							if(b)c3+="\n</statement>";
						}
						odbcReader.Close();
						odbcCommand.Dispose();
						c2+=c3;
					}catch(Exception ex){
						// The partly built c3 is dropped; the error gets its own statement
						// element, closed by the shared closing tag below.
						if(odbcReader!=null)odbcReader.Close();
						c2+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
						c2+="\n<error>"+safeString(ex.Message)+"</error>";
					}
					c2+="\n</statement>";
				}
				// Reached only when the loop finishes; statement failures are caught inside it, so
				// only connection failures skip Close.
				conn.Close();
				c+=c2;
			}
			catch (Exception ex)
			{
				c += "\n<error>" + safeString(ex.Message) + "</error>";
			}
			c+="\n</command>";
			return c;
		}

		/// <summary>
		/// Same flow as the ODBC handler, using the OLE DB provider.
		/// </summary>
		private string executeCommand_oledb(XmlNode cmd)
		{
			string c = "";
			string c2= "";
			string c3;
			string safe="";
			// Select type="oledb"->connection /*, query */
			OleDbConnection conn;
			OleDbCommand oleCommand;
			OleDbDataReader oleReader = null;
			XmlNodeList stmt=cmd.SelectNodes("statement");

			c+="\n<command name=\""+cmd.Attributes["name"].Value+"\">";
			try
			{
				string connectString = nativeString(cmd.SelectSingleNode("connection").InnerText);

				conn = new OleDbConnection (connectString);
				conn.Open ();
				for (int i=0; i<stmt.Count; i++)
				{	
					try{
						c3="";
						oleCommand = new OleDbCommand (nativeString(stmt[i].InnerText), conn);
						oleReader = oleCommand.ExecuteReader ();

						int column;
						bool b=true;

						while (b)
						{
							safe="";
							try{
								safe = stmt[i].Attributes["unsafe"].Value;
							}catch{}
							c3+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
							c3+="\n<columns>";
							for (column = 0; column < oleReader.FieldCount; ++column) c3+="<column name=\""+oleReader.GetName (column)+"\"/>";
							c3+="\n</columns>";
							c3+="\n<records>";
							// for each row
							while (oleReader.Read ())
							{
								c3+="\n<row>";
								for (column = 0; column < oleReader.FieldCount; ++column)
								{
									c3+="<cell name=\""+oleReader.GetName (column)+"\">";
									if(safe=="yes")
										c3+=unsafeString (oleReader.GetValue (column).ToString ());
									else
										c3+=safeString (oleReader.GetValue (column).ToString ());
									c3+="</cell>";
								}
								c3+="\n</row>";
							}
							c3+="\n</records>";
							b = oleReader.NextResult ();
							if(b)c3+="\n</statement>";
						}
						oleReader.Close();
						oleCommand.Dispose();
						c2+=c3;
					}catch(Exception ex){
						if(oleReader!=null)oleReader.Close();
						c2+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
						c2+="\n<error>"+safeString(ex.Message)+"</error>";
					}
					c2+="\n</statement>";
				}
				conn.Close();
				c+=c2;
			}
			catch (Exception ex)
			{
				c += "\n<error>" + safeString(ex.Message) + "</error>";
			}
			c+="\n</command>";
			return c;
		}

		/// <summary>
		/// The connection text is a folder path mapped on the server; each statement's text is a
		/// GetFiles search pattern such as "*.xml", giving one row per file with its name and size
		/// in bytes.
		/// </summary>
		private string executeCommand_folder(XmlNode cmd){
			string c = "";
			string c2= "";
			string c3;
			FileInfo[] fi;
			DirectoryInfo di;
			XmlNodeList stmt=cmd.SelectNodes("statement");

			c+="\n<command name=\""+cmd.Attributes["name"].Value+"\">";
			try
			{
				di = new DirectoryInfo(Server.MapPath(nativeString(cmd.SelectSingleNode("connection").InnerText)));
				for (int i=0; i<stmt.Count; i++)
				{	
					c2+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
					c3="";
					try{
						fi = di.GetFiles(stmt[i].InnerText);
						c3+="\n<columns>\n<column name=\"file name\" />";
						c3+="<column name=\"file size\" />\n</columns>";
						c3+="\n<records>";
						foreach(FileInfo f in fi){
							c3+="\n<row>";
							c3+="<cell name=\"file name\">"+safeString(f.Name)+"</cell>";
							c3+="<cell name=\"file size\">"+f.Length.ToString()+"</cell>";
							c3+="\n</row>";
						}
						c3+="\n</records>";
						c2+=c3;
					}catch(Exception ex){
						c2+="\n<error>"+safeString(ex.Message)+"</error>";
					}
					c2+="\n</statement>";
				}
				c+=c2;
			}
			catch (Exception ex)
			{
				c += "\n<error>" + safeString(ex.Message) + "</error>";
			}
			c+="\n</command>";
			return c;
		}

		/// <summary>
		/// Like the folder handler, but each statement's pattern matches subfolders and only their
		/// names are listed.
		/// </summary>
		private string executeCommand_dir(XmlNode cmd){
			string c = "";
			string c2= "";
			string c3;
			DirectoryInfo[] di;
			DirectoryInfo d;
			XmlNodeList stmt=cmd.SelectNodes("statement");

			c+="\n<command name=\""+cmd.Attributes["name"].Value+"\">";
			try
			{
				d = new DirectoryInfo(Server.MapPath(nativeString(cmd.SelectSingleNode("connection").InnerText)));
				for (int i=0; i<stmt.Count; i++)
				{	
					c2+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
					c3="";
					try{
						di = d.GetDirectories(stmt[i].InnerText);
						c3+="\n<columns>\n<column name=\"folder name\" />";
						c3+="\n</columns><records>";
						foreach(DirectoryInfo f in di){
							c3+="\n<row>";
							c3+="<cell name=\"folder name\">"+safeString(f.Name)+"</cell>";
							c3+="\n</row>";
						}
						c3+="\n</records>";
						c2+=c3;
					}catch(Exception ex){
						c2+="\n<error>"+safeString(ex.Message)+"</error>";
					}
					c2+="\n</statement>";
				}
				c+=c2;
			}
			catch (Exception ex)
			{
				c += "\n<error>" + safeString(ex.Message) + "</error>";
			}
			c+="\n</command>";
			return c;
		}

		/// <summary>
		/// Each statement's text is a URL; the whole response body becomes one cell, escaped unless
		/// unsafe="yes".
		/// </summary>
		private string executeCommand_web(XmlNode cmd){
			string c = "";
			string c2= "";
			string safe="";
			string response;
			WebRequest myReq;
			WebResponse myRes = null;
			StreamReader strReader;

			XmlNodeList stmt=cmd.SelectNodes("statement");

			c+="\n<command name=\""+cmd.Attributes["name"].Value+"\">";
			try
			{
				for (int i=0; i<stmt.Count; i++){	

					safe="";
					try{
						safe = stmt[i].Attributes["unsafe"].Value;
					}catch{}
					c2+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
					response="";
					try{
						response+="\n<columns><column name=\"web\" /></columns>";
						response+="\n<records>";

						response+="\n<row>";

						myReq = WebRequest.Create(nativeString(stmt[i].InnerText));
						myRes = myReq.GetResponse();
						strReader = new StreamReader(myRes.GetResponseStream());

						response+="<cell name=\"web\">";
						if(safe=="yes")
							response+=unsafeString(strReader.ReadToEnd());
						else
							response+=safeString(strReader.ReadToEnd());
						response+="</cell>";
								
						// The response is closed and the request aborted after the body is read,
						// before the next statement.
						myRes.Close();
						myReq.Abort();
						response+="\n</row>";

						response+="\n</records>";
						c2+=response;
					}catch(Exception ex){
						if(myRes!=null)myRes.Close();
						c2+="\n<error>"+safeString(ex.Message)+"</error>";
					}
					c2+="\n</statement>";
				}
				c+=c2;
			}catch (Exception ex){
				c += "\n<error>" + safeString(ex.Message) + "</error>";
			}
			c+="\n</command>";
			return c;
		}

		/// <summary>
		/// Copies each statement's inner markup verbatim into a single cell, so a command file can
		/// embed static content without a data source.
		/// </summary>
		private string executeCommand_empty(XmlNode cmd){
			string c = "";
			string c2= "";
			string c3;
			XmlNodeList stmt=cmd.SelectNodes("statement");

			c+="\n<command name=\""+cmd.Attributes["name"].Value+"\">";
			try
			{
				for (int i=0; i<stmt.Count; i++)
				{	
					c2+="\n<statement name=\""+stmt[i].Attributes["name"].Value+"\">";
					c3="";
					try{
						c3+="\n<columns><column name=\"empty\" /></columns>";
						c3+="\n<records>";
						c3+="\n<row>";
						c3+="<cell name=\"empty\">"+stmt[i].InnerXml+"</cell>";
						c3+="\n</row>";
						c3+="\n</records>";
						c2+=c3;
					}catch(Exception ex){
						c2+="\n<error>"+safeString(ex.Message)+"</error>";
					}
					c2+="\n</statement>";
				}
				c+=c2;
			}
			catch (Exception ex)
			{
				c += "\n<error>" + safeString(ex.Message) + "</error>";
			}
			c+="\n</command>";
			return c;
		}

		// no supported
		private string executeCommand_unknown(XmlNode cmd){
			string c = "";
			c+="\n<command name=\""+cmd.Attributes["name"].Value+"\">";
			// Echoes the unrecognized connection type inside an error element.
			c+="\n<error>unknown type: "+cmd.SelectSingleNode("connection").Attributes["type"].Value+"</error>";
			c+="\n</command>";
			return c;
		}
#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent must attach Page_Load to the Load event before base.OnInit runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
