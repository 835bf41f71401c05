using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using SOLMEVIO.Tools;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using System.Xml;

namespace TelteFen.Tools
{
    public static class Util
    {
        internal class NativeMethods
        {
            /// <summary>
            /// Logon type 9 makes the credentials apply only to outbound network access. The local
            /// identity of the thread stays the same.
            /// </summary>
            public const int LogonNewCredentials = 9;
            public const int LogonProviderDefault = 0;

            [DllImport("advapi32.dll", EntryPoint = "LogonUser", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern bool LogonUser(string lpszUserName, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out SafeAccessTokenHandle phToken);
        }

        /// <summary>
        /// Determines whether given user account is active in Active Directory
        /// </summary>
        /// <param name="userName">user name</param>
        /// <returns>True/False</returns>
        public static bool AccountInDomain(string userName)
        {
            DirectorySearcher searcher = DomainSearcher(new DirectoryEntry(Util.GetCurrentDomainPath()));
            searcher.Filter = "(SAMAccountName=" + EscapeLdapFilterValue(userName) + ")";
            // Returns true when any object matches the account name. No other attribute of the
            // account is read here.
            return (searcher.FindOne() != null);
        }

        private static string EscapeLdapFilterValue(string value)
        {
            // A null value is returned as an empty string, and an empty value is returned as it
            // is.
            if (string.IsNullOrEmpty(value)) { return value ?? string.Empty; }
            var sb = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                // Characters that are special in an LDAP filter are replaced by a backslash and
                // their hex code. For example, "a*b" becomes "a\2ab", so it cannot act as a
                // wildcard.
                switch (ch)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        private static DirectorySearcher DomainSearcher(DirectoryEntry entry)
        {
            return new DirectorySearcher(entry)
            {
                PropertiesToLoad =
                    {
                        "sAMAccountName",
                        "cn",
                        "mail",
                        "givenName",
                        "sn",
                        "displayName"
                    }
            };
        }
        /// <summary>
        /// Bulk inserts a data table into a SQL Server table
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="TableName"></param>
        public static void BulkInsertDataTable(System.Data.DataTable dt, string TableName, string? PreQuery = null, string? Repo_ConnString = null, string? PostQuery = null)
        {
            List<string> columnNames = new List<string>();
            try
            {
                // The pre query runs on its own connection before the bulk copy connection is
                // opened, with a 120 second timeout.
                if (PreQuery != null)
                {
                    SQLData.SQLExecute(Repo_ConnString, PreQuery, 120);
                }
                using (Microsoft.Data.SqlClient.SqlConnection cn = new Microsoft.Data.SqlClient.SqlConnection(Repo_ConnString))
                {
                    cn.Open();
                    Microsoft.Data.SqlClient.SqlBulkCopy bc = new Microsoft.Data.SqlClient.SqlBulkCopy(cn);

                    bc.DestinationTableName = TableName;
                    // A timeout of 0 means the bulk copy has no time limit.
                    bc.BulkCopyTimeout = 0;
                    for (int i = 0; i <= dt.Columns.Count - 1; i++)
                    {
                        System.Data.DataColumn dc = dt.Columns[i];
                        // Columns are mapped by name, so the column order in the DataTable does
                        // not matter. Every name must still exist in the destination table.
                        bc.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                        // The column names are collected only so they can be printed if the load
                        // fails.
                        columnNames.Add(dc.ColumnName);
                    }

                    bc.EnableStreaming = true;
                    bc.WriteToServer(dt);
                    bc.Close();
                    // The DataTable is disposed here, so the caller must not use it after a
                    // successful load.
                    dt.Dispose();
                }
                // The post query runs only when the load did not throw.
                if (PostQuery != null)
                {
                    SQLData.SQLExecute(Repo_ConnString, PostQuery, 120);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("has error for " + TableName);
                foreach (var item in columnNames)
                {
                    Console.WriteLine(item);
                }
                Console.WriteLine(ex.ToString());
                // The names are logged and the exception is rethrown, so the caller still sees the
                // failure.
                throw;
            }
        }


        /// <summary>
        /// Convert Number of Byte to GigaByte Unit
        /// </summary>
        /// <param name="valByte">value byte to convert</param>
        /// <returns>returns value byte in GigaByte unit</returns>
        public static double ByteToGigaByte(double valByte)
        {
            // Uses decimal units of 1000, not 1024. For example, 1,500,000,000 bytes gives 1.5.
            return (valByte / 1000 / 1000 / 1000);
        }
        /// <summary>
        /// Convert Number of Byte to MegaByte Unit
        /// </summary>
        /// <param name="valByte">value byte to convert</param>
        /// <returns>returns value byte in MegaByte unit</returns>

        public static double ByteToMegaByte(double valByte)
        {
            // Uses decimal units, so 2,500,000 bytes gives 2.5.
            return (valByte / 1000 / 1000);
        }

        private static readonly Dictionary<string, int> errorCounts = new Dictionary<string, int>();
        /// <summary>
        /// Shows the complete error counter listing
        /// </summary>
        public static Dictionary<string, int> ErrorCountListing => errorCounts;

        /// <summary>
        /// Add or update a single instance counter conditions
        /// </summary>
        /// <param name="Modifier">Reset Counter - set 0; Increment Counter - any number other than 0</param>
        /// <param name="Segment">Optional Processing step name.</param>
        /// <param name="Instance">Optional additional information.</param>
        /// <param name="Caller">Current method</param>
        public static void ErrorCounter(int Modifier = 0, string Segment = "", string Instance = "", [CallerMemberName] string Caller = "")
        {
            // The key is built from the segment, or the caller's name when no segment is given,
            // plus ">" and the instance. For example, Segment "Load" with Instance "A" gives the
            // key "Load>A".
            if (string.IsNullOrWhiteSpace(Segment)) { Segment = Caller; }
            if (!string.IsNullOrWhiteSpace(Instance)) { Segment = Segment + ">" + Instance; }

            // The dictionary is shared by all callers, so changes to it happen under a lock.
            lock (ErrorCountListing)
            {
                if (ErrorCountListing.ContainsKey(Segment))
                {
                    // A modifier of 0 resets the counter. Any other value is added, so a negative
                    // modifier lowers the count. A key seen for the first time starts at the
                    // modifier value.
                    if (Modifier == 0) { ErrorCountListing[Segment] = 0; }
                    else { ErrorCountListing[Segment] = (ErrorCountListing[Segment] + Modifier); }
                }
                else { ErrorCountListing.Add(Segment, Modifier); }
            }



        }
        /// <summary>
        /// Resets error count conditions by segment, instance or caller.
        /// </summary>
        /// <param name="Segment">Optional Processing step name.</param>
        /// <param name="Instance">Optional additional information.</param>
        /// <param name="Caller">Current method</param>
        public static void ErrorCounterReset(string Segment = "", string Instance = "", [CallerMemberName] string Caller = "")
        {
            ErrorCounter(0, Segment, Instance, Caller);
        }
        /// <summary>
        /// Returns -1 if counter is not found or 
        /// returns a single counter conditions
        /// </summary>
        /// <param name="Segment">Optional Processing step name.</param>
        /// <param name="Instance">Optional additional information.</param>
        /// <param name="Caller">Current method</param>
        public static int ErrorCountValue(string Segment = "", string Instance = "", [CallerMemberName] string Caller = "")
        {
            // -1 means no counter exists under the key, which is built the same way as in
            // ErrorCounter.
            int result = -1;
            if (string.IsNullOrWhiteSpace(Segment)) { Segment = Caller; }
            if (!string.IsNullOrWhiteSpace(Instance)) { Segment = Segment + ">" + Instance; }
            // The read takes the same lock that ErrorCounter uses.
            lock (ErrorCountListing)
            {
                if (ErrorCountListing.ContainsKey(Segment)) { result = ErrorCountListing[Segment]; }
            }
            return result;

        }

        /// <summary>
        /// read from a file into a list
        /// </summary>
        /// <param name="FilePath">Full path to the file to read</param>
        /// <returns>returns with a list collection</returns>
        public static List<String> FileToList(string FilePath)
        {
            List<String> DataLine = new List<String>();
            foreach (string s in File.ReadLines(FilePath))
            {
                DataLine.Add(s);
            }
            return DataLine;
        }
        /// <summary>
        /// Gets the application version number
        /// </summary>
        public static string GetAppVersionNumber(VersionType versionType = VersionType.FileVersion)
        {
            try
            {
                // Versions come from the entry assembly, which is the host application, not this
                // library. The entry assembly can be null when the code is loaded by an unmanaged
                // host.
                var executingAssembly = Assembly.GetEntryAssembly();
                if (executingAssembly == null) return "N/A";
                return versionType switch
                {
                    VersionType.AssemblyVersion =>
                        executingAssembly.GetName().Version?.ToString() ?? "N/A",
                    VersionType.InformationalVersion =>
                        executingAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "N/A",
                    VersionType.FileVersion =>
                        executingAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version ?? "N/A",
                    _ => "N/A"
                };
            }
            catch
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Get current domain path.
        /// </summary>
        /// <remarks>
        /// Use : Util.GetCurrentDomainPath();
        /// </remarks>
        public static string GetCurrentDomainPath()
        {
            DirectoryEntry de = new DirectoryEntry("LDAP://RootDSE");
            // Reads the directory's default naming context and turns it into a full LDAP path.
            return "LDAP://" + de.Properties["defaultNamingContext"][0].ToString();
        }
        /// <summary>
        /// Gets Windows Server FQDN
        /// </summary>
        /// <returns>FQDN</returns>
        /// <remarks>
        /// Use : Util.GetFullyQualifiedDomainName();
        /// </remarks>
        public static string GetFullyQualifiedDomainName()
        {
            string fqdn = string.Empty;
            try
            {
                IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
                // The host name and the domain name are joined with a dot. For example, "srv01"
                // and "corp.local" give "srv01.corp.local". When the domain is empty, only the
                // host name is returned.
                fqdn = $"{computerProperties.HostName}{(string.IsNullOrWhiteSpace(computerProperties.DomainName) ? string.Empty : $".{computerProperties.DomainName}")}";
            }
            catch (NetworkInformationException)
            {
                // Falls back to the plain machine name when the network properties cannot be read.
                fqdn = Environment.MachineName;
            }
            return fqdn;
        }

        public static async Task<string> GetMSGraphTokenAsync(string tenant, string clientId, string clientSecret, string username, string password)
        {
            string accessToken = string.Empty;
            /*
             * https://learn.microsoft.com/en-us/graph/use-the-api
             * https://learn.microsoft.com/en-us/power-automate/web-api
             * https://learn.microsoft.com/en-us/graph/api/group-post-members?view=graph-rest-1.0&tabs=csharp
             * https://learn.microsoft.com/en-us/graph/api/group-post-members?view=graph-rest-1.0&tabs=http
            */
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    //https://learn.microsoft.com/en-us/entra/identity-platform/v2-oauth2-auth-code-flow
                    //https://learn.microsoft.com/en-us/entra/identity-platform/v2-oauth2-resource-owner-password-credentials

                    HttpRequestMessage tokenRequest = new HttpRequestMessage(HttpMethod.Post, $"https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token");
                    // Uses the password grant, which signs in with the user's own credentials
                    // together with the client secret.
                    tokenRequest.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "grant_type",  "password"},
                    { "client_id", clientId },
                    { "client_secret", clientSecret },
                    { "scope", "https://graph.microsoft.com/.default" },
                    { "username", username },
                    { "password", password }
                });

                    var response = await httpClient.SendAsync(tokenRequest);
                    var result = JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    // If the call or the parsing fails, the catch below ends up returning an empty
                    // string instead of a token.
                    accessToken = result["access_token"];

                }
            }
            catch
            {
            }
            return accessToken;
        }
        /// <summary>
        /// Get Windows serrvice list controller
        /// </summary>
        /// <remarks>
        /// Requres namespace System.ServiceProcess;
        /// </remarks>
        /// <returns></returns>
        public static List<ServiceController> GetServiceList()
        {
            var ServiceList = new List<ServiceController>(ServiceController.GetServices());
            return ServiceList;
        }

        /// <summary>
        /// Impersonates a user and allows you to execute code under another user context.
        /// </summary>
        /// <param name="domain">Domain or machine name where user belongs.</param>
        /// <param name="username">User-name.</param>
        /// <param name="password">Password.</param>
        /// <returns>Returns a <see cref="SafeAccessTokenHandle">token handle</see> referencing impersonated user.</returns>
        public static SafeAccessTokenHandle ImpersonateLogin(string domain, string username, string password)
        {
            SafeAccessTokenHandle safeTokenHandle;

            // The caller owns the returned handle and must dispose it once the impersonated work
            // has finished.
            bool returnValue = NativeMethods.LogonUser(username, domain, password, NativeMethods.LogonNewCredentials, NativeMethods.LogonProviderDefault, out safeTokenHandle);

            if (!returnValue)
            {
                // The error code is read straight after the failed call, before any other interop
                // call can overwrite it.
                int ret = Marshal.GetLastWin32Error();
                throw new Win32Exception(ret);
            }

            return safeTokenHandle;
        }

        /// <summary>
        /// Checks whether the given value is even
        /// </summary>
        /// <param name="value">value to check</param>
        /// <returns>True or False</returns>
        [Obsolete("Use Extension IsEven instead")]
        public static bool IsEven(int value)
        {
            return (value % 2 == 0);
        }
        /// <summary>
        /// Checks whether the given value is odd
        /// </summary>
        /// <param name="value">value to check</param>
        /// <returns>True or False</returns>
        [Obsolete("Use Extension IsOdd instead")]
        public static bool IsOdd(int value)
        {
            return (value % 2 != 0);
        }

        /// <summary>
        /// Kill a running task based on the process name 
        /// </summary>
        /// <param name="ProcName">Name to a process</param>
        public static void KillProcess(string ProcName)
        {
            // The name is compared exactly and with case sensitivity, and it does not include the
            // ".exe" extension. Every matching process is killed.
            var procList = Process.GetProcesses().Where(p => p.ProcessName == ProcName);
            foreach (Process procListItem in procList)
            {
                procListItem.Kill();
            }
        }
        /// <summary>
        /// Add lineNumber attribute on the finction that calls this method, if NO attribute is specified it 
        /// automatically returns line number 0
        /// </summary>
        /// <param name="lineNumber">Line number of the caller</param>
        /// <returns></returns>
        public static int LineNumber([CallerLineNumber] int lineNumber = 0)
        {
            //Line Number
            return lineNumber;
        }
        /// <summary>
        /// Convert List to a Data Table
        /// </summary>
        /// <typeparam name="T">Your Class Name</typeparam>
        /// <param name="data">Column to type</param>
        /// <returns>Data Table</returns>
        public static DataTable ListToDataTable<T>(IList<T> data)
        {
            PropertyDescriptorCollection properties =
                TypeDescriptor.GetProperties(typeof(T));

            DataTable table = new DataTable();
            foreach (PropertyDescriptor prop in properties)
            { table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType); }

            foreach (T item in data)
            {
                DataRow row = table.NewRow();
                foreach (PropertyDescriptor prop in properties)
                { row[prop.Name] = prop.GetValue(item) ?? DBNull.Value; }

                table.Rows.Add(row);
            }
            return table;
        }
        /// <summary>
        /// Moves a filiee from Source to Destination. Returns true if file has been moved, else return false
        /// </summary>
        /// <param name="source">Source global path</param>
        /// <param name="destination">Destination global path</param>
        /// <returns>true if file has been moved, else return false</returns>
        public static bool MoveFile(string source, string destination, bool overwrite)
        {
            bool movefile = false;
            // File.Move throws when it fails. The check below then confirms that the file is at
            // the destination and no longer at the source.
            File.Move(source, destination, overwrite);

            if ((File.Exists(destination) == true) && (File.Exists(source) == false))
            {
                movefile = true;
            }
            return movefile;
        }
        /// <summary>
        /// generates a negative numbner from a positive number
        /// </summary>
        /// <param name="num">Number to convert to negative integer</param>
        /// <returns>returns with negative integer</returns>
        public static int NegativeNumber(int num)
        {
            // Both 5 and -5 give -5. Math.Abs throws OverflowException for int.MinValue.
            return Math.Abs(num) * -1;
        }

        /// <summary>
        /// Reads resource file
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>returns with content (string) of the file</returns>
        public static string ReadResourceFile(string path)
        {
            // The path is a manifest resource name, such as "Namespace.Folder.file.json", not a
            // path on disk. The content is read as UTF-8.
            using Stream stmResourceStream = Assembly.GetEntryAssembly().GetManifestResourceStream(path);
            stmResourceStream.Position = 0;
            using StreamReader reader = new StreamReader(stmResourceStream, Encoding.UTF8);

            string jsonData = reader.ReadToEnd();
            return jsonData;
        }
        /// <summary>
        /// Turns string to number
        /// </summary>
        /// <param name="Value">string that looks like a number</param>
        /// <returns>Returns a number without any formatting</returns>
        public static decimal ScrubNumber(string Value)
        {
            decimal result = new decimal();
            // A lone "-" or "." cannot be parsed on its own, so it is treated as zero.
            if (Value == "-" || Value == ".") { Value = "0"; }
            Value = Value.Replace("$", string.Empty)
                .Replace("%", string.Empty)
                .Replace(" x ", "*")
                .Replace("...", string.Empty);

            // Everything except digits, the dot, plus and minus is removed. For example,
            // "$1,234.50" becomes "1234.50", which parses to 1234.50.
            Value = Regex.Replace(Value, @"[^0-9.+-]+", String.Empty);

            if (string.IsNullOrEmpty(Value) || string.IsNullOrWhiteSpace(Value)) { result = 0; }

            if (Value.IsNumericType())
            {
                result = Convert.ToDecimal(Value);
            }
            decimal.TryParse(Value, out result);

            return result;
        }


        /// <summary>
        /// Sets the timer interval on a running timer and starts or stops the timer if needed.
        /// </summary>
        /// <param name="CurrentTimer">The timer handle currently running</param>
        /// <param name="Seconds">Value to set the interval to.</param>
        /// <param name="Start">True or False (default) to start the timer</param>
        /// <param name="Stop">True or False (default) to stop the timer</param>
        public static void SetTimer(System.Timers.Timer CurrentTimer, int Seconds = 0, bool Start = false, bool Stop = false)
        {
            // The interval is given in seconds and stored in milliseconds, so 30 becomes 30000. A
            // value of 0 keeps the current interval.
            if (Seconds != 0) { CurrentTimer.Interval = Seconds * 1000; }
            if (Start) { CurrentTimer.Start(); }
            // Stop is applied after Start, so if both flags are true the timer ends up stopped.
            if (Stop) { CurrentTimer.Stop(); }
        }

        /// <summary>
        /// Checks if a value exists in a line by line file.
        /// </summary>
        /// <param name="Value">String value to check</param>
        /// <param name="FilePath">Full path and file name to check</param>
        /// <returns>True if string is found in a file. 
        /// False if the string is not found in a file.</returns>
        public static bool StringExistsInfile(string Value, string FilePath)
        {
            // Lines are read one at a time, and reading stops at the first line that equals the
            // value exactly.
            foreach (string s in File.ReadLines(FilePath))
            {
                if (Value == s)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compare values conditionally
        /// </summary>
        /// <param name="value">Value to compare</param>
        /// <param name="configvalue">Value to compare against</param>
        /// <param name="operation">Comparison operator</param>
        /// <returns>Returns true if the operation is met. Returns false if the operation is mnot met</returns>
        public static bool ValueCompare(object value, object configvalue, string operation)
        {
            // The operators are resolved at run time. Both values must support the operator,
            // otherwise a runtime binder exception is thrown. An unknown operation returns false.
            switch (operation)
            {
                case ">": return (dynamic)value > (dynamic)configvalue;
                case ">=": return (dynamic)value >= (dynamic)configvalue;
                case "<": return (dynamic)value < (dynamic)configvalue;
                case "<=": return (dynamic)value <= (dynamic)configvalue;
                case "==": return (dynamic)value == (dynamic)configvalue;
                default: return false;
            }
        }
        /// <summary>
        /// Converts a XML document string to JSON
        /// </summary>
        /// <param name="xml">The XML document string</param>
        /// <returns>Returns a JSON document string</returns>
        public static string XmlToJSON(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var jsonDoc = XmlToJSON(doc);
            return jsonDoc;
        }
        /// <summary>
        /// Converts an XML document to a JSON document
        /// </summary>
        /// <param name="xmlDoc">The XML document</param>
        /// <returns>Returns a JSON document string</returns>
        public static string XmlToJSON(XmlDocument xmlDoc)
        {
            var sb = new StringBuilder();
            // The root element's name becomes the only key of the outer object, for example <a/>
            // becomes { "a": ... }.
            sb.Append("{");
            XmlToJSONnode(sb, xmlDoc.DocumentElement, true);
            sb.Append("}");
            return sb.ToString();
        }

        private static void XmlToJSONnode(StringBuilder sb, XmlElement node, bool showNodeName)
        {
            // Writes one element as a JSON object. Attributes, text and child elements all go into
            // one sorted list, so the output keys follow name order rather than document order.
            if (showNodeName)
            { sb.Append("\"" + SafeJSON(node.Name) + "\": "); }
            sb.Append("{");
            // Create a sorted list of child nodes, attributes, and empty text node (if one exists)
            var childNodeNames = new SortedList<string, object>();
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attr in node.Attributes)
                { AddChildNode(childNodeNames, attr.Name, attr.InnerText); }
            }


            foreach (XmlNode cnode in node.ChildNodes)
            {
                if (cnode is XmlText)
                { AddChildNode(childNodeNames, "value", cnode.InnerText); }
                else if (cnode is XmlElement)
                { AddChildNode(childNodeNames, cnode.Name, cnode); }
            }

            // Now output all stored info
            foreach (string childname in childNodeNames.Keys)
            {
                List<object> alChild = (List<object>)childNodeNames[childname];
                if (alChild.Count == 1)
                { OutputNode(childname, alChild[0], sb, true); }
                else
                {
                    sb.Append(" \"" + SafeJSON(childname) + "\": [ ");
                    foreach (object Child in alChild)
                    { OutputNode(childname, Child, sb, false); }
                    // Trims the ", " that the last OutputNode call added inside the array before
                    // the closing bracket.
                    sb.Remove(sb.Length - 2, 2);
                    sb.Append(" ], ");
                }
            }
            // Trims the trailing ", " left by the last child, if there is one, so the object
            // closes cleanly.
            if (childNodeNames.Count > 0) { sb.Remove(sb.Length - 2, 2); }
            sb.Append(" }");
        }

        private static void AddChildNode(SortedList<string, object> childNodeNames, string nodeName, object node)
        {
            // Often nodes have a collection of 0 or more child elements of the same type - 
            // we want to treat this case as an array. If this is the first time we've seen a specific node name,
            // create a list and put it in the SortedList, otherwise retrieve the existing list from
            // the SortedList.

            List<object> ChildNodeList;
            // An element with no attributes is simplified before it is stored. An empty one
            // becomes null, and one holding a single text node becomes that text. Either way it
            // prints as a plain value instead of a nested object.
            if (node is XmlElement)
            {
                // Elements without attributes: empty ones become null, text-only ones become their text
                var nod = (XmlNode)node;
                if (nod.Attributes.Count == 0)
                {
                    XmlNodeList nl = nod.ChildNodes;
                    if (nl.Count == 0) { node = null; }
                    else if ((nl.Count == 1) && (nl[0] is XmlText))
                    { node = ((XmlText)nl[0]).InnerText; }
                }
            }
            // The first time a name appears, a new list is created for it. Later uses of the same
            // name are added to that list, so repeated siblings such as two <item> elements come
            // out as a JSON array.
            if (childNodeNames.ContainsKey(nodeName))
            { ChildNodeList = (List<object>)childNodeNames[nodeName]; }
            else
            {
                ChildNodeList = new List<object>();
                childNodeNames[nodeName] = ChildNodeList;
            }
            ChildNodeList.Add(node);
        }

        private static void OutputNode(string childname, object alChild, StringBuilder sb, bool showNodeName)
        {
            // A null entry stands for an empty element and is written as the JSON literal null.
            if (alChild == null)
            {
                if (showNodeName)
                { sb.Append("\"" + SafeJSON(childname) + "\": "); }
                sb.Append("null");
            }
            else if (alChild is string)
            {
                if (showNodeName)
                { sb.Append("\"" + SafeJSON(childname) + "\": "); }
                string sChild = (string)alChild;
                // Text is trimmed, so leading and trailing whitespace in XML values is not kept in
                // the JSON.
                sChild = sChild.Trim();
                sb.Append("\"" + SafeJSON(sChild) + "\"");
            }
            else
            { XmlToJSONnode(sb, (XmlElement)alChild, showNodeName); }
            // Every value is followed by ", ". The callers remove the last two characters once a
            // group is finished.
            sb.Append(", ");
        }
        // Make a string safe for JSON
        private static string SafeJSON(string sIn)
        {
            var sbOut = new StringBuilder(sIn.Length);
            foreach (char ch in sIn)
            {
                if (char.IsControl(ch) || ch == '\'')
                {
                    int ich = ch;
                    sbOut.Append(@"\u" + ich.ToString("x4"));
                    continue;
                }
                else if (ch == '\"' || ch == '\\' || ch == '/')
                { sbOut.Append('\\'); }
                sbOut.Append(ch);
            }
            return sbOut.ToString();
        }
    }
}
