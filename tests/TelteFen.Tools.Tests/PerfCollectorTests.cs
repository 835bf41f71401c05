/*
 * Runs one sample extended-event JSON payload through the Process_xEventObj converters and checks
 * selected cells of the first output row. Most converters are tried in two forms: a row form fed a
 * DataTable of session JSON, payload and capture time, and a string form fed the event text,
 * server JSON and capture time. Block and deadlock reports start as small XML documents, go
 * through Util.XmlToJSON and are deserialized with Newtonsoft.Json before conversion. Further
 * tests pin the results for null, empty and malformed input. Server and Event are internal so that
 * BulkInsertTests can reuse them.
 */
using System.Data;
using Newtonsoft.Json;
using TelteFen.Tools.PerfCollector;
using TelteFen.Tools.PerfCollector.BlockedProcessReport_FromXML;
using TelteFen.Tools.PerfCollector.DeadlockReport_FromXML;

namespace TelteFen.Tools.Tests
{
    public class PerfCollectorTests
    {
        /// <summary>
        /// Server configuration JSON as the converters receive it; SQL01 is the name the tests
        /// expect back in SQLServerName and in error messages.
        /// </summary>
        internal const string Server = """{"SQLServerName": "SQL01"}""";

        // One event carrying every field and action that the converters read.
        internal const string Event = """
        {"Name": "sp_statement_completed", "UUID": "uuid-1", "Timestamp": "2026-12-01T10:00:00Z",
         "Fields": {"cpu_time": 11, "duration": 22, "page_server_reads": 0, "physical_reads": 3, "logical_reads": 44,
           "writes": 5, "spills": 6, "result": "OK", "row_count": 7, "last_row_count": 8, "line_number": 9,
           "nest_level": 2, "offset": 10, "offset_end": 20, "object_id": 1234, "object_name": "usp_Load",
           "object_type": "PROC", "source_database_id": 6, "statement": "select 1", "parameterized_plan_handle": "0x01",
           "batch_text": "exec usp_Load", "connection_reset_option": "None", "error_number": 208, "severity": 16,
           "state": 1, "user_defined": "false", "category": "UNKNOWN", "destination": "USER", "is_intercepted": "false",
           "message": "Invalid object name", "wait_type": "LCK_M_S", "wait_result": "Ok", "opcode": "End",
           "signal_duration": 1, "wait_resource": "0x00", "dop": 4, "granted_memory_kb": 1024, "granted_percent": 100,
           "ideal_memory_kb": 2048, "usage_percent": 50, "used_memory_kb": 512},
         "Actions": {"username": "app", "session_id": 57, "server_principal_sid": "0x01", "server_instance_name": "SQL01",
           "request_id": 0, "plan_handle": "0x0600", "nt_username": "CORP\\app", "database_name": "Sales",
           "database_id": 6, "client_hostname": "web01", "client_app_name": "OrdersApi", "task_time": 310, "cpu_id": 3,
           "collect_system_time": "2026-12-01T10:00:00.120Z", "collect_cpu_cycle_time": 123456,
           "query_hash": 13838468829938064541, "query_plan_hash": 42, "session_resource_group_id": 2,
           "session_resource_pool_id": 3, "sql_text": "exec usp_Load", "callstack": "0x7ff",
           "attach_activity_id": "A-1", "attach_activity_id_xfer": "X-1"}}
        """;

        /// <summary>
        /// The same instant as the capture time text that Rows writes, so the CaptureDateTime cell
        /// from either converter form is compared against this one value.
        /// </summary>
        static readonly DateTime Captured = new DateTime(2026, 12, 1, 10, 0, 0);

        // The input table of the row-based converters: one row for each payload, in order.
        internal static DataTable Rows(string session, params string[] events)
        {
            // The columns are named from cColumnDefinition and given no type, so each one holds
            // strings.
            var t = new DataTable();
            t.Columns.Add(cColumnDefinition.xEvent_Session);
            t.Columns.Add(cColumnDefinition.xEventjson);
            t.Columns.Add(cColumnDefinition.CaptureDateTime);
            // Every row shares the session and capture time. With no events the table has its
            // columns but no rows, which is the empty case tested further down.
            foreach (var e in events) t.Rows.Add(session, e, "2026-12-01 10:00:00");
            return t;
        }

        /// <summary>
        /// Rows[0] throws when the converter produced no row, so every assertion through this
        /// helper also proves that a row exists. A DBNull cell reads as an empty string.
        /// </summary>
        static string V(DataTable t, string column) => t.Rows[0][column].ToString();

        [Fact]
        public void AlwayOnHealth_keeps_the_last_rows_payload()
        {
            // Two rows go in, and the single expected column holds the second payload, so only the
            // last row's payload is kept.
            var t = Process_xEventObj.AlwayOnHealth(Rows(Server, "<first/>", "<last/>"));
            Assert.Single(t.Columns);
            Assert.Equal("<last/>", V(t, cColumnDefinition.Prop_XMLResults));
        }

        [Fact]
        public void SystemHealth_keeps_the_last_rows_payload_and_capture_time()
        {
            var t = Process_xEventObj.SystemHealth(Rows(Server, "<first/>", "<last/>"));
            Assert.Equal("<last/>", V(t, cColumnDefinition.Prop_XMLResults));
            // Parsing instead of comparing text keeps the check independent of the format the
            // converter writes the date in.
            Assert.Equal(Captured, DateTime.Parse(V(t, cColumnDefinition.CaptureDateTime)));
        }

        [Fact]
        public void ErrorReported_flattens_the_event()
        {
            // The asserted cells come from three sources: SQLServerName from the session JSON,
            // errorNumber (208) and message from the event's fields, database name from its
            // actions, and UUID from the event itself.
            var t = Process_xEventObj.ErrorReported(Rows(Server, Event));
            Assert.Equal("SQL01", V(t, cColumnDefinition.SQLServerName));
            Assert.Equal("208", V(t, cErrorReported.errorNumber));
            Assert.Equal("Invalid object name", V(t, cErrorReported.message));
            Assert.Equal("Sales", V(t, cColumnDefinition.Col_Database_Name));
            Assert.Equal("uuid-1", V(t, cColumnDefinition.UUID));
        }

        [Fact]
        public void FailingQueries_flattens_the_event()
        {
            var t = Process_xEventObj.FailingQueries(Rows(Server, Event));
            Assert.Equal("208", V(t, cFailingQueries.errorNumber));
            Assert.Equal("exec usp_Load", V(t, cFailingQueries.sql_text));
            Assert.Equal("44", V(t, cFailingQueries.logicalReads));
        }

        [Fact]
        public void RPCCompleted_both_forms_fill_the_plan_handle()
        {
            var rows = Process_xEventObj.RPCCompleted(Rows(Server, Event));
            // The string form takes the event text, server JSON and capture time directly, and
            // both forms must agree on every cell checked in the loop.
            var text = Process_xEventObj.RPCCompleted(Event, Server, Captured);
            foreach (var t in new[] { rows, text })
            {
                Assert.Equal("0x0600", V(t, cRPCCompleted.plan_handle));
                Assert.Equal("select 1", V(t, cRPCCompleted.statement));
                Assert.Equal("11", V(t, cRPCCompleted.cpuTime));
            }
            // 13838468829938064541 is larger than long.MaxValue (9223372036854775807), so this
            // checks that the string form keeps the full unsigned value without overflow or
            // rounding.
            Assert.Equal("13838468829938064541", V(text, cRPCCompleted.query_hash));
        }

        [Fact]
        public void RPCCompleted_row_form_wraps_a_failure_with_the_server_name()
        {
            // A session string that is not JSON must surface as InvalidOperationException, with
            // the Newtonsoft JsonException as its inner exception.
            var badSession = Assert.Throws<InvalidOperationException>(() => Process_xEventObj.RPCCompleted(Rows("{not json", Event)));
            Assert.IsAssignableFrom<JsonException>(badSession.InnerException);

            // The payload null deserializes to no event. The expected message is the RPCCompleted
            // error prefix followed by the server name, giving that prefix plus SQL01.
            var noEvent = Assert.Throws<InvalidOperationException>(() => Process_xEventObj.RPCCompleted(Rows(Server, "null")));
            Assert.Equal(cColumnDefinition.error_MetricRPCCompleted + "SQL01", noEvent.Message);
        }

        [Fact]
        public void SPStatementCompleted_both_forms_fill_the_statement()
        {
            var rows = Process_xEventObj.SPStatementCompleted(Rows(Server, Event));
            var text = Process_xEventObj.SPStatementCompleted(Event, Server, Captured);
            foreach (var t in new[] { rows, text })
            {
                Assert.Equal("select 1", V(t, cSPStatementCompleted.statement));
                Assert.Equal("1234", V(t, cSPStatementCompleted.objectID));
            }
            // Only the string form is checked for Name, which should carry the event's own name,
            // sp_statement_completed.
            Assert.Equal("sp_statement_completed", V(text, cSPStatementCompleted.Name));
        }

        [Fact]
        public void SQLBatchCompleted_both_forms_flatten_the_event()
        {
            foreach (var t in new[] { Process_xEventObj.SQLBatchCompleted(Rows(Server, Event)), Process_xEventObj.SQLBatchCompleted(Event, Server, Captured) })
            {
                Assert.Equal("exec usp_Load", V(t, cSQLBatchCompleted.batch_text));
                // spills is 6 in the event, a value no other field uses, so a wrong field mapping
                // cannot pass by accident.
                Assert.Equal("6", V(t, cSQLBatchCompleted.spills));
                Assert.Equal(Captured, DateTime.Parse(V(t, cColumnDefinition.CaptureDateTime)));
            }
        }

        [Fact]
        public void SQLStatementCompleted_both_forms_flatten_the_event()
        {
            foreach (var t in new[] { Process_xEventObj.SQLStatementCompleted(Rows(Server, Event)), Process_xEventObj.SQLStatementCompleted(Event, Server, Captured) })
            {
                // last_row_count is 8 and row_count is 7, so swapping the two fields fails here.
                Assert.Equal("8", V(t, cSQLStatementCompleted.lastRowCount));
                Assert.Equal("exec usp_Load", V(t, cSQLStatementCompleted.sql_text));
            }
        }

        [Fact]
        public void WaitCompleted_both_forms_flatten_the_event()
        {
            // Both converter forms are built inline, and every assertion runs once for each.
            foreach (var t in new[] { Process_xEventObj.WaitCompleted(Rows(Server, Event)), Process_xEventObj.WaitCompleted(Event, Server, Captured) })
            {
                Assert.Equal("LCK_M_S", V(t, cWaitCompleted.waitType));
                Assert.Equal("Ok", V(t, cWaitCompleted.waitResult));
                Assert.Equal("X-1", V(t, cWaitCompleted.attach_activity_id_xfer));
            }
        }

        [Fact]
        public void WaitInfo_both_forms_flatten_the_event()
        {
            foreach (var t in new[] { Process_xEventObj.WaitInfo(Rows(Server, Event)), Process_xEventObj.WaitInfo(Event, Server, Captured) })
            {
                Assert.Equal("LCK_M_S", V(t, cWaitCompleted.waitType));
                Assert.Equal("22", V(t, cWaitCompleted.duration));
                // WaitInfo reuses the cWaitCompleted column names but must not produce a
                // waitResult column.
                Assert.False(t.Columns.Contains(cWaitCompleted.waitResult));
            }
        }

        [Fact]
        public void ServerMemoryChange_keeps_the_event_json()
        {
            var t = Process_xEventObj.ServerMemoryChange(Event, Server, Captured);
            // The whole event text is stored unchanged and compared character for character with
            // Event.
            Assert.Equal(Event, V(t, cColumnDefinition.Prop_JSONResults));
            Assert.Equal("SQL01", V(t, cColumnDefinition.SQLServerName));
        }

        [Fact]
        public void AdditionalMemoryGrant_splits_out_the_session()
        {
            var t = Process_xEventObj.AdditionalMemoryGrant(Event, Server, Captured);
            // session_id 57 and sql_text come from the event's actions, while the full JSON is
            // still kept alongside them.
            Assert.Equal("57", V(t, cWaitCompleted.session_id));
            Assert.Equal("exec usp_Load", V(t, cWaitCompleted.sql_text));
            Assert.Equal(Event, V(t, cColumnDefinition.Prop_JSONResults));
        }

        [Fact]
        public void QueryMemoryGrantUsage_splits_out_the_grant()
        {
            var t = Process_xEventObj.QueryMemoryGrantUsage(Event, Server, Captured);
            // granted_memory_kb (1024) and usage_percent (50) come from the fields, and
            // query_plan_hash (42) comes from the actions.
            Assert.Equal("1024", V(t, cQueryMemoryGrantUsage.granted_memory_kb));
            Assert.Equal("50", V(t, cQueryMemoryGrantUsage.usage_percent));
            Assert.Equal("42", V(t, cWaitCompleted.query_plan_hash));
        }

        [Fact]
        public void Row_converters_give_no_columns_for_an_empty_or_missing_table()
        {
            var converters = new Func<DataTable, DataTable>[]
            {
                Process_xEventObj.AlwayOnHealth, Process_xEventObj.SystemHealth, Process_xEventObj.ErrorReported,
                Process_xEventObj.FailingQueries, Process_xEventObj.RPCCompleted, Process_xEventObj.SPStatementCompleted,
                Process_xEventObj.SQLBatchCompleted, Process_xEventObj.SQLStatementCompleted,
                Process_xEventObj.WaitCompleted, Process_xEventObj.WaitInfo,
            };
            foreach (var convert in converters)
            {
                // Both null and a table with columns but no rows must yield a table with no
                // columns rather than an exception.
                Assert.Empty(convert(null).Columns);
                Assert.Empty(convert(Rows(Server)).Columns);
            }
        }

        [Fact]
        public void String_converters_give_columns_and_no_row_for_a_null_event()
        {
            var converters = new Func<string, string, DateTime, DataTable>[]
            {
                Process_xEventObj.RPCCompleted, Process_xEventObj.SPStatementCompleted, Process_xEventObj.SQLBatchCompleted,
                Process_xEventObj.SQLStatementCompleted, Process_xEventObj.WaitCompleted, Process_xEventObj.WaitInfo,
                Process_xEventObj.AdditionalMemoryGrant, Process_xEventObj.QueryMemoryGrantUsage,
            };
            foreach (var convert in converters)
            {
                // The text null is valid JSON for no event. The string forms must still define
                // their columns but add no row.
                var t = convert("null", Server, Captured);
                Assert.NotEmpty(t.Columns);
                Assert.Empty(t.Rows);
            }
        }

        [Fact]
        public void BlockProcessReport_reads_each_process_into_its_own_columns()
        {
            // The blocked process has a frame and a waittime, while the blocking one has an empty
            // executionStack and no waittime, so both shapes go through deserialization.
            const string xml = """
            <blocked-process-report monitorLoop="42">
              <blocked-process>
                <process id="p1" spid="55" waittime="5000" lasttranstarted="tran-55" lastbatchstarted="batch-55">
                  <executionStack><frame line="1" /></executionStack>
                  <inputbuf>select * from t where a = 'x'</inputbuf>
                </process>
              </blocked-process>
              <blocking-process>
                <process id="p2" spid="54" lasttranstarted="tran-54" lastbatchstarted="batch-54">
                  <executionStack />
                  <inputbuf>update t set a = 1</inputbuf>
                </process>
              </blocking-process>
            </blocked-process-report>
            """;
            // The XML becomes JSON and is then deserialized into BlockRptFromXML, which
            // BlockProcessReport flattens into one row holding both processes.
            var report = JsonConvert.DeserializeObject<BlockRptFromXML>(Util.XmlToJSON(xml));
            var t = Process_xEventObj.BlockProcessReport(report, new ServerConfiguration { SQLServerName = "SQL01" }, Captured);

            Assert.Equal("55", V(t, cBlkedProcRptFromXML.Blked_SPID));
            Assert.Equal("5000", V(t, cBlkedProcRptFromXML.Blked_WaitTime));
            Assert.Equal("select * from t where a = 'x'", V(t, cBlkedProcRptFromXML.Blked_InputBuf));
            // Blocking-process columns use the cBlkProcRptFromXML names, and blocked-process
            // columns use cBlkedProcRptFromXML.
            Assert.Equal("54", V(t, cBlkProcRptFromXML.Blking_SPID));
            Assert.Equal("update t set a = 1", V(t, cBlkProcRptFromXML.Blking_InputBuf));
            Assert.Equal("tran-54", V(t, cBlkProcRptFromXML.Blking_LastTranStarted));
            Assert.Equal("batch-54", V(t, cBlkProcRptFromXML.Blking_LastBatchStarted));
            // monitorLoop is an attribute of the root element, yet it must land in the same row as
            // the process columns.
            Assert.Equal("42", V(t, cBlkProcRptFromXML.Blked_MonitorLoop));
        }

        /// <summary>
        /// A two-process deadlock with p1 as the victim. The caller supplies the resource-list
        /// body, so tests vary only the locks.
        /// </summary>
        static DeadlockRptFromXML Deadlock(string resources) => JsonConvert.DeserializeObject<DeadlockRptFromXML>(Util.XmlToJSON($"""
            <deadlock>
              <victim-list><victimProcess id="p1" /></victim-list>
              <process-list>
                <process id="p1" spid="55" lockMode="U"><executionStack /><inputbuf>update a</inputbuf></process>
                <process id="p2" spid="54" lockMode="X"><executionStack /><inputbuf>update b</inputbuf></process>
              </process-list>
              <resource-list>{resources}</resource-list>
            </deadlock>
            """));

        /// <summary>
        /// One lock resource element of the given kind, in which the owner holds X and the waiter
        /// requests U.
        /// </summary>
        static string Lock(string kind, string id, string owner, string waiter) => $"""
            <{kind} dbid="5" objectname="Sales.dbo.t" id="{id}" mode="X" associatedObjectId="7">
              <owner-list><owner id="{owner}" mode="X" /></owner-list>
              <waiter-list><waiter id="{waiter}" mode="U" requestType="wait" /></waiter-list>
            </{kind}>
            """;

        [Fact]
        public void XMLDeadlockReport_tables_join_on_the_linker()
        {
            // The XML order is keylock k1, keylock k2, then ridlock r1, which mixes lock kinds to
            // test how the output orders them.
            var xml = Lock("keylock", "k1", "p2", "p1") + Lock("keylock", "k2", "p1", "p2") + Lock("ridlock", "r1", "p2", "p1");
            var report = Deadlock(xml);

            var header = Process_xEventObj.XMLDeadlockReport(report, new ServerConfiguration { SQLServerName = "SQL01" }, Captured, "L1", xml);
            var processes = Process_xEventObj.XMLDeadlockReport_Process(report, "L1");
            var resources = Process_xEventObj.XMLDeadlockReport_ResourceList(report, "L1");
            var victims = Process_xEventObj.XMLDeadlockReport_Victims(report, "L1");

            Assert.Equal("SQL01", V(header, cColumnDefinition.SQLServerName));
            Assert.Equal(new[] { "55", "54" }, processes.Rows.Cast<DataRow>().Select(r => r[cXMLDeadlockReport.spid]));
            // r1 comes first although it is last in the XML, so ridlock resources are expected
            // before keylock resources, with keylocks keeping their XML order.
            Assert.Equal(new[] { "r1", "k1", "k2" }, resources.Rows.Cast<DataRow>().Select(r => r[cXMLDeadlockReport.id]));
            Assert.Equal(new[] { "ridlock", "keylock", "keylock" }, resources.Rows.Cast<DataRow>().Select(r => r[cXMLDeadlockReport.LockType]));
            // Row 1 is k1, which p2 owns and p1 waits on.
            Assert.Equal("p1", resources.Rows[1][cXMLDeadlockReport.waiterID]);
            Assert.Equal("p1", V(victims, cXMLDeadlockReport.VictimProcessID));
            // Every row of all four tables must carry the linker value L1 passed in, which is what
            // joins them.
            foreach (var t in new[] { header, processes, resources, victims })
                Assert.All(t.Rows.Cast<DataRow>(), r => Assert.Equal("L1", r[cColumnDefinition.LinkerColumn_XMLDeadlockReport]));
        }

        [Fact]
        public void XMLDeadlockReport_ResourceList_takes_a_lone_key_lock()
        {
            // A resource list holding a single keylock must still yield exactly one row with that
            // lock's id and kind.
            var resources = Process_xEventObj.XMLDeadlockReport_ResourceList(Deadlock(Lock("keylock", "k1", "p2", "p1")), "L1");
            Assert.Equal("k1", V(resources, cXMLDeadlockReport.id));
            Assert.Equal("keylock", V(resources, cXMLDeadlockReport.LockType));
            Assert.Single(resources.Rows);
        }
    }
}
