/*
 * Turns captured SQL Server extended-event data into DataTables of named string columns, and most
 * calls return a single row. The DataTable overloads read session JSON, event JSON and a capture
 * time from every input row, overwriting as they go, so only the last row reaches the output. The
 * string overloads take one event JSON, one server JSON and a capture date directly, and replace a
 * null parse result with an empty report. Each method copies the server name onto the parsed
 * report, declares columns from the naming constant classes, fills a detached row by column name
 * and adds it last. The deadlock methods take a report that is already parsed and tag every row
 * with a caller-supplied linker so their tables can be joined.
 */
using Newtonsoft.Json;
using SOLMEVIO.Tools;
using TelteFen.Tools.PerfCollector.AdditionalMemoryGrant;
using TelteFen.Tools.PerfCollector.BlockedProcessReport_FromXML;
using TelteFen.Tools.PerfCollector.ErrorReport;
using TelteFen.Tools.PerfCollector.FailingQueries;
using TelteFen.Tools.PerfCollector.QueryMemoryGrantUsage;
using TelteFen.Tools.PerfCollector.RPCCompleted;
using TelteFen.Tools.PerfCollector.SPStatementCompleted;
using TelteFen.Tools.PerfCollector.SQLBatchCompleted;
using TelteFen.Tools.PerfCollector.SQLStatementCompleted;
using TelteFen.Tools.PerfCollector.WaitCompleted;
using TelteFen.Tools.PerfCollector.WaitInfo;
using System;
using System.Data;

namespace TelteFen.Tools.PerfCollector
{
    /// <summary>
    /// Holds no fields or shared state. Every method allocates and returns its own DataTable, so
    /// calls do not depend on each other and may run in any order.
    /// </summary>
    public static class Process_xEventObj
    {
        /// <summary>
        /// Returns a one-column table whose single cell is the raw event text of the last input
        /// row, without parsing that text. The session and capture-time values are still parsed on
        /// every pass, so a row whose session JSON or CaptureDateTime cannot be parsed makes the
        /// whole call throw.
        /// </summary>
        public static DataTable AlwayOnHealth(DataTable idt)
        {
            var rtnDT = new DataTable();
            // When HasRows reports nothing, the returned table has neither columns nor rows. A
            // caller cannot rely on the Prop_XMLResults column existing unless it checks the
            // column collection first.
            if (!idt.HasRows()) return rtnDT;

            var serverConfig = new ServerConfiguration();
            
           
            // payload starts at the Unsupported constant. Each loop pass replaces it with that
            // row's event text, so after the loop it carries the text of the final row in Rows
            // order.
            var payload = cColumnDefinition.Unsupported;
            var captureDate = DateTime.MinValue;
            // Rows are walked in collection order, and each pass overwrites the previous values.
            // For input rows R1, R2 and R3, the output cell equals R3's event text. This loop sits
            // outside the try, so its exceptions are not caught here.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                payload = rw[cColumnDefinition.xEventjson].ToString();
                
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }

          

            try
            {
                // Columns.Add with a name alone creates a column of type String, so the cell keeps
                // the payload as plain text, exactly as ToString returned it.
                rtnDT.Columns.Add(cColumnDefinition.Prop_XMLResults);

                var newRow = rtnDT.NewRow();
                
                newRow[cColumnDefinition.Prop_XMLResults] = payload;
                
                // The row is added only after its cell is set. An exception anywhere in the try is
                // caught and discarded, and the method returns whatever the table holds at that
                // moment.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }

        /// <summary>
        /// Flattens one parsed blocked-process report into a single wide row. The row holds the
        /// capture time and server name, then the blocked process, then the blocking process, then
        /// the monitor loop and further declared columns. The capture date comes from the caller
        /// rather than from parsed text, and the server name is read from s.
        /// </summary>
        public static DataTable BlockProcessReport(BlockRptFromXML blockRpt, ServerConfiguration s, DateTime CaptureDate)
        {
            var rtnDT = new DataTable();
            // Only the report object is null-checked. A null s, or a null link such as
            // blockedprocessreport, blockedprocess, blockingprocess or process, throws
            // NullReferenceException inside the try. The catch then returns the table with every
            // column declared and no row.
            if (blockRpt == null) return rtnDT;

            try
            {
                // Every Add here creates a String column, so the DateTime and any numeric values
                // assigned below are stored as text. If two constants resolve to the same name,
                // Columns.Add throws DuplicateNameException. The catch then returns a table
                // holding only the columns added before it, and no row is built.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_ProcID);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_TaskPriority);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_LogUsed);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_WaitResource);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_WaitTime);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_OwnerID);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_TransactionName);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_LastTranStarted);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_XDES);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_LockMode);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_SchedulerId);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_KPID);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_Status);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_SPID);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_SBID);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_ECID);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_Priority);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_TranCount);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_LastBatchStarted);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_LastBatchCompleted);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_LastAttention);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_ClientApp);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_HostName);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_HostPID);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_LoginName);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_IsolationLevel);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_XactId);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_CurrentDB);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_CurrentDBName);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_LockTimeout);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_ClientOption1);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_ClientOption2);
                rtnDT.Columns.Add(cBlkedProcRptFromXML.Blked_InputBuf);

                // The blocking-process columns follow the same field order as the blocked-process
                // ones but take their names from a second constants class. The two halves of the
                // row are told apart by column name.
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_ProcID);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_TaskPriority);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_LogUsed);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_WaitResource);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_WaitTime);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_OwnerID);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_TransactionName);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_LastTranStarted);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_XDES);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_LockMode);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_SchedulerId);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_KPID);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_Status);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_SPID);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_SBID);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_ECID);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_Priority);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_TranCount);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_LastBatchStarted);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_LastBatchCompleted);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_LastAttention);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_ClientApp);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_HostName);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_HostPID);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_LoginName);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_IsolationLevel);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_XactId);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_CurrentDB);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_CurrentDBName);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_LockTimeout);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_ClientOption1);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_ClientOption2);
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blking_InputBuf);

                // Apart from the monitor loop, these trailing columns are declared but never filled
                // below, so they stay DBNull in the row.
                rtnDT.Columns.Add(cBlkProcRptFromXML.Blked_MonitorLoop);
                rtnDT.Columns.Add(cWaitCompleted.duration);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cSPStatementCompleted.objectID);
                rtnDT.Columns.Add(cBlkProcRptFromXML.index_id);
                rtnDT.Columns.Add(cBlkProcRptFromXML.lock_mode);
                rtnDT.Columns.Add(cBlkProcRptFromXML.resource_owner_type);
                rtnDT.Columns.Add(cBlkProcRptFromXML.transaction_id);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cWaitCompleted.client_hostname);
                rtnDT.Columns.Add(cWaitCompleted.client_app_name);
                rtnDT.Columns.Add(cColumnDefinition.UUID);

                // NewRow returns a detached row that already has this table's schema. It becomes
                // part of the table only at Rows.Add, so the result holds either zero rows or
                // exactly one.
                var rw = rtnDT.NewRow();

                // CaptureDate is written as given. This method does no date parsing, unlike the
                // DataTable overloads, which read the time from their input rows.
                rw[cColumnDefinition.CaptureDateTime] = CaptureDate;
                rw[cColumnDefinition.SQLServerName] = s.SQLServerName;
                // Each blocked-process value is reached through
                // blockRpt.blockedprocessreport.blockedprocess.process. The first null link stops
                // the fill at that line, and the detached row is dropped without being added.
                rw[cBlkedProcRptFromXML.Blked_ProcID] = blockRpt.blockedprocessreport.blockedprocess.process.id;
                rw[cBlkedProcRptFromXML.Blked_TaskPriority] = blockRpt.blockedprocessreport.blockedprocess.process.taskpriority;
                rw[cBlkedProcRptFromXML.Blked_LogUsed] = blockRpt.blockedprocessreport.blockedprocess.process.logused;
                rw[cBlkedProcRptFromXML.Blked_WaitResource] = blockRpt.blockedprocessreport.blockedprocess.process.waitresource;
                rw[cBlkedProcRptFromXML.Blked_WaitTime] = blockRpt.blockedprocessreport.blockedprocess.process.waittime;
                rw[cBlkedProcRptFromXML.Blked_OwnerID] = blockRpt.blockedprocessreport.blockedprocess.process.ownerId;
                rw[cBlkedProcRptFromXML.Blked_TransactionName] = blockRpt.blockedprocessreport.blockedprocess.process.transactionname;
                rw[cBlkedProcRptFromXML.Blked_LastTranStarted] = blockRpt.blockedprocessreport.blockedprocess.process.lasttranstarted;
                rw[cBlkedProcRptFromXML.Blked_XDES] = blockRpt.blockedprocessreport.blockedprocess.process.XDES;
                rw[cBlkedProcRptFromXML.Blked_LockMode] = blockRpt.blockedprocessreport.blockedprocess.process.lockMode;
                rw[cBlkedProcRptFromXML.Blked_SchedulerId] = blockRpt.blockedprocessreport.blockedprocess.process.schedulerid;
                rw[cBlkedProcRptFromXML.Blked_KPID] = blockRpt.blockedprocessreport.blockedprocess.process.kpid;
                rw[cBlkedProcRptFromXML.Blked_Status] = blockRpt.blockedprocessreport.blockedprocess.process.status;
                rw[cBlkedProcRptFromXML.Blked_SPID] = blockRpt.blockedprocessreport.blockedprocess.process.spid;
                rw[cBlkedProcRptFromXML.Blked_SBID] = blockRpt.blockedprocessreport.blockedprocess.process.sbid;
                rw[cBlkedProcRptFromXML.Blked_ECID] = blockRpt.blockedprocessreport.blockedprocess.process.ecid;
                rw[cBlkedProcRptFromXML.Blked_Priority] = blockRpt.blockedprocessreport.blockedprocess.process.priority;
                rw[cBlkedProcRptFromXML.Blked_TranCount] = blockRpt.blockedprocessreport.blockedprocess.process.trancount;
                rw[cBlkedProcRptFromXML.Blked_LastBatchStarted] = blockRpt.blockedprocessreport.blockedprocess.process.lastbatchstarted;
                rw[cBlkedProcRptFromXML.Blked_LastBatchCompleted] = blockRpt.blockedprocessreport.blockedprocess.process.lastbatchcompleted;
                rw[cBlkedProcRptFromXML.Blked_LastAttention] = blockRpt.blockedprocessreport.blockedprocess.process.lastattention;
                rw[cBlkedProcRptFromXML.Blked_ClientApp] = blockRpt.blockedprocessreport.blockedprocess.process.clientapp;
                rw[cBlkedProcRptFromXML.Blked_HostName] = blockRpt.blockedprocessreport.blockedprocess.process.hostname;
                rw[cBlkedProcRptFromXML.Blked_HostPID] = blockRpt.blockedprocessreport.blockedprocess.process.hostpid;
                rw[cBlkedProcRptFromXML.Blked_LoginName] = blockRpt.blockedprocessreport.blockedprocess.process.loginname;
                rw[cBlkedProcRptFromXML.Blked_IsolationLevel] = blockRpt.blockedprocessreport.blockedprocess.process.isolationlevel;
                rw[cBlkedProcRptFromXML.Blked_XactId] = blockRpt.blockedprocessreport.blockedprocess.process.xactid;
                rw[cBlkedProcRptFromXML.Blked_CurrentDB] = blockRpt.blockedprocessreport.blockedprocess.process.currentdb;
                rw[cBlkedProcRptFromXML.Blked_CurrentDBName] = blockRpt.blockedprocessreport.blockedprocess.process.currentdbname;
                rw[cBlkedProcRptFromXML.Blked_LockTimeout] = blockRpt.blockedprocessreport.blockedprocess.process.lockTimeout;
                rw[cBlkedProcRptFromXML.Blked_ClientOption1] = blockRpt.blockedprocessreport.blockedprocess.process.clientoption1;
                rw[cBlkedProcRptFromXML.Blked_ClientOption2] = blockRpt.blockedprocessreport.blockedprocess.process.clientoption2;
                rw[cBlkedProcRptFromXML.Blked_InputBuf] = blockRpt.blockedprocessreport.blockedprocess.process.inputbuf;

                // The blocking half repeats the same property list, read from
                // blockingprocess.process. If that element is null, the blocked values already
                // written sit only in the detached row, which is discarded when the catch returns.
                rw[cBlkProcRptFromXML.Blking_ProcID] = blockRpt.blockedprocessreport.blockingprocess.process.id;
                rw[cBlkProcRptFromXML.Blking_TaskPriority] = blockRpt.blockedprocessreport.blockingprocess.process.taskpriority;
                rw[cBlkProcRptFromXML.Blking_LogUsed] = blockRpt.blockedprocessreport.blockingprocess.process.logused;
                rw[cBlkProcRptFromXML.Blking_WaitResource] = blockRpt.blockedprocessreport.blockingprocess.process.waitresource;
                rw[cBlkProcRptFromXML.Blking_WaitTime] = blockRpt.blockedprocessreport.blockingprocess.process.waittime;
                rw[cBlkProcRptFromXML.Blking_OwnerID] = blockRpt.blockedprocessreport.blockingprocess.process.ownerId;
                rw[cBlkProcRptFromXML.Blking_TransactionName] = blockRpt.blockedprocessreport.blockingprocess.process.transactionname;
                rw[cBlkProcRptFromXML.Blking_LastTranStarted] = blockRpt.blockedprocessreport.blockingprocess.process.lasttranstarted;
                rw[cBlkProcRptFromXML.Blking_XDES] = blockRpt.blockedprocessreport.blockingprocess.process.XDES;
                rw[cBlkProcRptFromXML.Blking_LockMode] = blockRpt.blockedprocessreport.blockingprocess.process.lockMode;
                rw[cBlkProcRptFromXML.Blking_SchedulerId] = blockRpt.blockedprocessreport.blockingprocess.process.schedulerid;
                rw[cBlkProcRptFromXML.Blking_KPID] = blockRpt.blockedprocessreport.blockingprocess.process.kpid;
                rw[cBlkProcRptFromXML.Blking_Status] = blockRpt.blockedprocessreport.blockingprocess.process.status;
                rw[cBlkProcRptFromXML.Blking_SPID] = blockRpt.blockedprocessreport.blockingprocess.process.spid;
                rw[cBlkProcRptFromXML.Blking_SBID] = blockRpt.blockedprocessreport.blockingprocess.process.sbid;
                rw[cBlkProcRptFromXML.Blking_ECID] = blockRpt.blockedprocessreport.blockingprocess.process.ecid;
                rw[cBlkProcRptFromXML.Blking_Priority] = blockRpt.blockedprocessreport.blockingprocess.process.priority;
                rw[cBlkProcRptFromXML.Blking_TranCount] = blockRpt.blockedprocessreport.blockingprocess.process.trancount;
                rw[cBlkProcRptFromXML.Blking_LastBatchStarted] = blockRpt.blockedprocessreport.blockingprocess.process.lastbatchstarted;
                rw[cBlkProcRptFromXML.Blking_LastBatchCompleted] = blockRpt.blockedprocessreport.blockingprocess.process.lastbatchcompleted;
                rw[cBlkProcRptFromXML.Blking_LastAttention] = blockRpt.blockedprocessreport.blockingprocess.process.lastattention;
                rw[cBlkProcRptFromXML.Blking_ClientApp] = blockRpt.blockedprocessreport.blockingprocess.process.clientapp;
                rw[cBlkProcRptFromXML.Blking_HostName] = blockRpt.blockedprocessreport.blockingprocess.process.hostname;
                rw[cBlkProcRptFromXML.Blking_HostPID] = blockRpt.blockedprocessreport.blockingprocess.process.hostpid;
                rw[cBlkProcRptFromXML.Blking_LoginName] = blockRpt.blockedprocessreport.blockingprocess.process.loginname;
                rw[cBlkProcRptFromXML.Blking_IsolationLevel] = blockRpt.blockedprocessreport.blockingprocess.process.isolationlevel;
                rw[cBlkProcRptFromXML.Blking_XactId] = blockRpt.blockedprocessreport.blockingprocess.process.xactid;
                rw[cBlkProcRptFromXML.Blking_CurrentDB] = blockRpt.blockedprocessreport.blockingprocess.process.currentdb;
                rw[cBlkProcRptFromXML.Blking_CurrentDBName] = blockRpt.blockedprocessreport.blockingprocess.process.currentdbname;
                rw[cBlkProcRptFromXML.Blking_LockTimeout] = blockRpt.blockedprocessreport.blockingprocess.process.lockTimeout;
                rw[cBlkProcRptFromXML.Blking_ClientOption1] = blockRpt.blockedprocessreport.blockingprocess.process.clientoption1;
                rw[cBlkProcRptFromXML.Blking_ClientOption2] = blockRpt.blockedprocessreport.blockingprocess.process.clientoption2;
                rw[cBlkProcRptFromXML.Blking_InputBuf] = blockRpt.blockedprocessreport.blockingprocess.process.inputbuf;

                // monitorLoop is read from the blockedprocessreport element itself rather than
                // from either process.
                rw[cBlkProcRptFromXML.Blked_MonitorLoop] = blockRpt.blockedprocessreport.monitorLoop;
                rtnDT.Rows.Add(rw);
            }
            catch (Exception ex) { }

            return rtnDT;
        }


        /// <summary>
        /// Builds one error row from the last input row. The session JSON supplies the server name,
        /// and the event JSON is parsed as an ErrorReport whose Fields and Actions provide the
        /// values. CaptureDateTime is converted from its text form. An input for which HasRows is
        /// false gives a table with no columns.
        /// </summary>
        public static DataTable ErrorReported(DataTable idt)
        {
            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            // This starting instance is replaced on the first loop pass; it gives err a non-null
            // value at declaration.
            var err = new ErrorReport.ErrorReport();

            var serverConfig = new ServerConfiguration();
            var captureDate = DateTime.MinValue;
            // Parsing sits before the try. Malformed event or session JSON throws a Json.NET
            // exception, and an unparsable CaptureDateTime throws FormatException, straight to the
            // caller. Only the last row's results survive: with two rows, the first row's error is
            // parsed and then overwritten.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                err = JsonConvert.DeserializeObject<ErrorReport.ErrorReport>(rw[cColumnDefinition.xEventjson].ToString());
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }

            // If the last row's session or event JSON was the literal null, Json.NET returns null.
            // This assignment then throws NullReferenceException, again outside the try.
            err.SQLServerName = serverConfig.SQLServerName;


            try
            {

                
                // The Add order fixes column positions in the result. Values below are assigned by
                // column name, so reordering the assignments changes nothing, while reordering
                // these Adds changes the table's layout.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cErrorReported.errorNumber);
                rtnDT.Columns.Add(cErrorReported.severity);
                rtnDT.Columns.Add(cErrorReported.state);
                rtnDT.Columns.Add(cErrorReported.user_defined);
                rtnDT.Columns.Add(cErrorReported.category);
                rtnDT.Columns.Add(cErrorReported.destination);
                rtnDT.Columns.Add(cErrorReported.is_intercepted);
                rtnDT.Columns.Add(cErrorReported.message);
                rtnDT.Columns.Add(cErrorReported.username);
                rtnDT.Columns.Add(cErrorReported.session_id);
                rtnDT.Columns.Add(cErrorReported.server_principal_sid);
                rtnDT.Columns.Add(cErrorReported.server_instance_name);
                rtnDT.Columns.Add(cErrorReported.request_id);
                rtnDT.Columns.Add(cErrorReported.plan_handle);
                rtnDT.Columns.Add(cErrorReported.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cErrorReported.client_hostname);
                rtnDT.Columns.Add(cErrorReported.client_app_name);
                rtnDT.Columns.Add(cErrorReported.task_time);
                rtnDT.Columns.Add(cErrorReported.cpu_id);
                rtnDT.Columns.Add(cErrorReported.collect_cpu_cycle_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);


                // Any column that no assignment below touches keeps DBNull in this row.
                var newRow = rtnDT.NewRow();

                // captureDate stays DateTime.MinValue only if the loop never ran, and the HasRows guard
                // above prevents that.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = err.SQLServerName;
                
                // The first eight values come from err.Fields and the rest from err.Actions. A
                // null Fields or Actions throws on the first access, the catch swallows it, and
                // the table is returned with columns only.
                newRow[cErrorReported.errorNumber] = err.Fields.error_number;
                newRow[cErrorReported.severity] = err.Fields.severity;
                newRow[cErrorReported.state] = err.Fields.state;
                newRow[cErrorReported.user_defined] = err.Fields.user_defined;
                newRow[cErrorReported.category] = err.Fields.category;
                newRow[cErrorReported.destination] = err.Fields.destination;
                newRow[cErrorReported.is_intercepted] = err.Fields.is_intercepted;
                newRow[cErrorReported.message] = err.Fields.message;
                newRow[cErrorReported.username] = err.Actions.username;
                newRow[cErrorReported.session_id] = err.Actions.session_id;
                newRow[cErrorReported.server_principal_sid] = err.Actions.server_principal_sid;
                newRow[cErrorReported.server_instance_name] = err.Actions.server_instance_name;
                newRow[cErrorReported.request_id] = err.Actions.request_id;
                newRow[cErrorReported.plan_handle] = err.Actions.plan_handle;
                newRow[cErrorReported.nt_username] = err.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = err.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = err.Actions.database_id;
                newRow[cErrorReported.client_hostname] = err.Actions.client_hostname;
                newRow[cErrorReported.client_app_name] = err.Actions.client_app_name;
                newRow[cErrorReported.task_time] = err.Actions.task_time;
                newRow[cErrorReported.cpu_id] = err.Actions.cpu_id;
                newRow[cErrorReported.collect_cpu_cycle_time] = err.Actions.collect_cpu_cycle_time;
                // UUID is read from the report root, not from Fields or Actions.
                newRow[cColumnDefinition.UUID] = err.UUID;

                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Builds one failing-query row from the last input row, parsed as a FailingQueriesReport.
        /// Counters, result and batch text come from Fields, and session and client details come
        /// from Actions. Message, SQL text and error number are appended after UUID.
        /// </summary>
        public static DataTable FailingQueries(DataTable idt) 
        {
            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            var fq = new FailingQueriesReport();

            var serverConfig = new ServerConfiguration();
            var captureDate = DateTime.MinValue;
            // Rows are handled in order, and each pass replaces the previous ones. Given rows A
            // then B, the table describes B. A JSON or date failure in A still aborts the call,
            // because this loop is outside the try.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                fq = JsonConvert.DeserializeObject<FailingQueriesReport>(rw[cColumnDefinition.xEventjson].ToString());
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }

            // A null fq or serverConfig, produced by a literal null JSON, makes this assignment
            // throw NullReferenceException to the caller.
            fq.SQLServerName = serverConfig.SQLServerName;


            try
            {


                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);

                // All columns are String, so numeric counters such as cpu_time and duration are
                // stored as their text form.
                rtnDT.Columns.Add(cFailingQueries.cpuTime);
                rtnDT.Columns.Add(cFailingQueries.duration);
                rtnDT.Columns.Add(cFailingQueries.pageServerReads);
                rtnDT.Columns.Add(cFailingQueries.physicalReads);
                rtnDT.Columns.Add(cFailingQueries.logicalReads);
                rtnDT.Columns.Add(cFailingQueries.writes);
                rtnDT.Columns.Add(cFailingQueries.spills);
                rtnDT.Columns.Add(cFailingQueries.result);
                rtnDT.Columns.Add(cFailingQueries.batch_text);
                rtnDT.Columns.Add(cFailingQueries.username);
                rtnDT.Columns.Add(cFailingQueries.session_id);
                rtnDT.Columns.Add(cFailingQueries.server_principal_sid);
                rtnDT.Columns.Add(cFailingQueries.server_instance_name);
                rtnDT.Columns.Add(cFailingQueries.request_id);
                rtnDT.Columns.Add(cFailingQueries.plan_handle);
                rtnDT.Columns.Add(cFailingQueries.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cFailingQueries.client_hostname);
                rtnDT.Columns.Add(cFailingQueries.client_app_name);
                rtnDT.Columns.Add(cFailingQueries.task_time);
                rtnDT.Columns.Add(cFailingQueries.cpu_id);
                rtnDT.Columns.Add(cFailingQueries.collect_system_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                // message, sql_text and errorNumber are the last three columns, although two of
                // them come from Fields. Positions follow the Add order, not the source object.
                rtnDT.Columns.Add(cFailingQueries.message);
                rtnDT.Columns.Add(cFailingQueries.sql_text);
                rtnDT.Columns.Add(cFailingQueries.errorNumber);
                

                // The row stays detached until Rows.Add, so a failure while copying values leaves
                // the table with columns and no row.
                var newRow = rtnDT.NewRow();

                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = fq.SQLServerName;

                newRow[cFailingQueries.cpuTime] = fq.Fields.cpu_time;
                newRow[cFailingQueries.duration] = fq.Fields.duration;
                newRow[cFailingQueries.pageServerReads] = fq.Fields.page_server_reads;
                newRow[cFailingQueries.physicalReads] = fq.Fields.physical_reads;
                newRow[cFailingQueries.logicalReads] = fq.Fields.logical_reads;
                newRow[cFailingQueries.writes] = fq.Fields.writes;
                newRow[cFailingQueries.spills] = fq.Fields.spills;
                newRow[cFailingQueries.result] = fq.Fields.result;
                newRow[cFailingQueries.batch_text] = fq.Fields.batch_text;
                newRow[cFailingQueries.username] = fq.Actions.username;
                newRow[cFailingQueries.session_id] = fq.Actions.session_id;
                newRow[cFailingQueries.server_principal_sid] = fq.Actions.server_principal_sid;
                newRow[cFailingQueries.server_instance_name] = fq.Actions.server_instance_name;
                newRow[cFailingQueries.request_id] = fq.Actions.request_id;
                newRow[cFailingQueries.plan_handle] = fq.Actions.plan_handle;
                newRow[cFailingQueries.nt_username] = fq.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = fq.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = fq.Actions.database_id;
                newRow[cFailingQueries.client_hostname] = fq.Actions.client_hostname;
                newRow[cFailingQueries.client_app_name] = fq.Actions.client_app_name;
                newRow[cFailingQueries.task_time] = fq.Actions.task_time;
                newRow[cFailingQueries.cpu_id] = fq.Actions.cpu_id;
                newRow[cFailingQueries.collect_system_time] = fq.Actions.collect_system_time;
                newRow[cColumnDefinition.UUID] = fq.UUID;
                newRow[cFailingQueries.message] = fq.Fields.message;
                newRow[cFailingQueries.sql_text] = fq.Actions.sql_text;
                // error_number comes from Fields, like message, while sql_text just above comes
                // from Actions.
                newRow[cFailingQueries.errorNumber] = fq.Fields.error_number;

                // If every assignment succeeded, this adds the only row; the table never holds
                // more than one.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Unlike the other table overloads, this one runs its parsing loop inside the try and
        /// wraps every failure in an InvalidOperationException. Once HasRows passes, a caller gets
        /// either a one-row table or an exception, never a quietly empty result.
        /// </summary>
        public static DataTable RPCCompleted(DataTable idt)
        {

            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            // Default instances keep rpc and serverConfig non-null if the loop does not run.
            var rpc = new RPCCompletedReport();
            var serverConfig = new ServerConfiguration();
            var captureDate = DateTime.MinValue;

            try
            {
                
                // Each pass assigns serverConfig first, then rpc, then captureDate. If the second
                // row's session JSON fails to parse, serverConfig still holds the first row's
                // configuration, so the error message names that server. If the second row's event
                // JSON fails instead, the message names the second row's server.
                foreach (DataRow rw in idt.Rows)
                {
                    serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                    rpc = JsonConvert.DeserializeObject<RPCCompletedReport>(rw[cColumnDefinition.xEventjson].ToString());
                    captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
                }

                // A null rpc, from event JSON that is the literal null, throws
                // NullReferenceException here. The catch below wraps it like any other failure.
                rpc.SQLServerName = serverConfig.SQLServerName;

                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);

                // These column names come from cRPCCompleted. Every column is String, so numeric
                // counters are held as text.
                rtnDT.Columns.Add(cRPCCompleted.cpuTime);
                rtnDT.Columns.Add(cRPCCompleted.duration);
                rtnDT.Columns.Add(cRPCCompleted.pageServerReads);
                rtnDT.Columns.Add(cRPCCompleted.physicalReads);
                rtnDT.Columns.Add(cRPCCompleted.logicalReads);
                rtnDT.Columns.Add(cRPCCompleted.writes);
                rtnDT.Columns.Add(cRPCCompleted.result);
                rtnDT.Columns.Add(cRPCCompleted.row_count);
                rtnDT.Columns.Add(cRPCCompleted.connection_reset_option);
                rtnDT.Columns.Add(cRPCCompleted.object_name);
                rtnDT.Columns.Add(cRPCCompleted.statement);
                // data_stream, output_parameters, server_principal_sid and UUID are declared but
                // not assigned below, so they stay DBNull.
                rtnDT.Columns.Add(cRPCCompleted.data_stream);
                rtnDT.Columns.Add(cRPCCompleted.output_parameters);
                rtnDT.Columns.Add(cRPCCompleted.username);
                rtnDT.Columns.Add(cRPCCompleted.session_id);
                rtnDT.Columns.Add(cRPCCompleted.server_principal_sid);
                rtnDT.Columns.Add(cRPCCompleted.server_instance_name);
                rtnDT.Columns.Add(cRPCCompleted.request_id);
                rtnDT.Columns.Add(cRPCCompleted.plan_handle);
                rtnDT.Columns.Add(cRPCCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cRPCCompleted.client_hostname);
                rtnDT.Columns.Add(cRPCCompleted.client_app_name);
                rtnDT.Columns.Add(cRPCCompleted.task_time);
                rtnDT.Columns.Add(cRPCCompleted.cpu_id);
                rtnDT.Columns.Add(cRPCCompleted.collect_system_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                // Values are written by column name into this detached row, so the assignment
                // order does not have to match the Add order.
                var newRow = rtnDT.NewRow();

                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = rpc.SQLServerName;
                
                // A null Fields or Actions on the parsed report throws on first access. The
                // exception reaches the caller wrapped, with the server name appended to the
                // message.
                newRow[cRPCCompleted.cpuTime] = rpc.Fields.cpu_time;
                newRow[cRPCCompleted.duration] = rpc.Fields.duration;
                newRow[cRPCCompleted.pageServerReads] = rpc.Fields.page_server_reads;
                newRow[cRPCCompleted.physicalReads] = rpc.Fields.physical_reads;
                newRow[cRPCCompleted.logicalReads] = rpc.Fields.logical_reads;
                newRow[cRPCCompleted.writes] = rpc.Fields.writes;
                newRow[cRPCCompleted.result] = rpc.Fields.result;
                newRow[cRPCCompleted.row_count] = rpc.Fields.row_count;
                newRow[cRPCCompleted.connection_reset_option] = rpc.Fields.connection_reset_option;
                newRow[cRPCCompleted.object_name] = rpc.Fields.object_name;
                newRow[cRPCCompleted.statement] = rpc.Fields.statement;
                newRow[cRPCCompleted.username] = rpc.Actions.username;
                newRow[cRPCCompleted.session_id] = rpc.Actions.session_id;
                newRow[cRPCCompleted.server_instance_name] = rpc.Actions.server_instance_name;
                newRow[cRPCCompleted.request_id] = rpc.Actions.request_id;
                newRow[cRPCCompleted.plan_handle] = rpc.Actions.plan_handle;
                newRow[cRPCCompleted.nt_username] = rpc.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = rpc.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = rpc.Actions.database_id;
                newRow[cRPCCompleted.client_hostname] = rpc.Actions.client_hostname;
                newRow[cRPCCompleted.client_app_name] = rpc.Actions.client_app_name;
                newRow[cRPCCompleted.task_time] = rpc.Actions.task_time;
                newRow[cRPCCompleted.cpu_id] = rpc.Actions.cpu_id;
                newRow[cRPCCompleted.collect_system_time] = rpc.Actions.collect_system_time;
                // Reached only when every step succeeded; the returned table then holds exactly
                // one row.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) 
            {
                // The original exception is kept as the inner exception. The message appends the
                // server name, using ?. so a null serverConfig adds nothing.
                throw new InvalidOperationException(
                cColumnDefinition.error_MetricRPCCompleted
                + serverConfig?.SQLServerName ,ex);
            }

            return rtnDT;
        }
        /// <summary>
        /// Single-event overload: the caller passes the event JSON, the server JSON and the capture
        /// date, so no input table is scanned and no last-row rule applies. Compared with the table
        /// overload, it adds query_hash, query_plan_hash and the session resource group and pool
        /// ids. Failures inside its try are swallowed instead of rethrown.
        /// </summary>
        public static DataTable RPCCompleted(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // The ?? fallback replaces a null parse result, such as JSON text null, with a new
            // report so the server name can be assigned. Malformed text still throws here, before
            // the try, and a null string makes DeserializeObject throw ArgumentNullException.
            var rpc = JsonConvert.DeserializeObject<RPCCompletedReport>(xEventJson) ?? new RPCCompletedReport();
            // A null parse result for the server JSON falls back to a new ServerConfiguration,
            // whose SQLServerName is whatever that type defaults to.
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            // Both objects are non-null by now. This copies the server name onto the report so the
            // row reads everything from rpc.
            rpc.SQLServerName = serverConfig.SQLServerName;

            try
            {
                // The first thirty columns match the table overload's list in the same order. The
                // four added at the end are unique to this overload.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cRPCCompleted.cpuTime);
                rtnDT.Columns.Add(cRPCCompleted.duration);
                rtnDT.Columns.Add(cRPCCompleted.pageServerReads);
                rtnDT.Columns.Add(cRPCCompleted.physicalReads);
                rtnDT.Columns.Add(cRPCCompleted.logicalReads);
                rtnDT.Columns.Add(cRPCCompleted.writes);
                rtnDT.Columns.Add(cRPCCompleted.result);
                rtnDT.Columns.Add(cRPCCompleted.row_count);
                rtnDT.Columns.Add(cRPCCompleted.connection_reset_option);
                rtnDT.Columns.Add(cRPCCompleted.object_name);
                rtnDT.Columns.Add(cRPCCompleted.statement);
                rtnDT.Columns.Add(cRPCCompleted.data_stream);
                rtnDT.Columns.Add(cRPCCompleted.output_parameters);
                rtnDT.Columns.Add(cRPCCompleted.username);
                rtnDT.Columns.Add(cRPCCompleted.session_id);
                rtnDT.Columns.Add(cRPCCompleted.server_principal_sid);
                rtnDT.Columns.Add(cRPCCompleted.server_instance_name);
                rtnDT.Columns.Add(cRPCCompleted.request_id);
                rtnDT.Columns.Add(cRPCCompleted.plan_handle);
                rtnDT.Columns.Add(cRPCCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cRPCCompleted.client_hostname);
                rtnDT.Columns.Add(cRPCCompleted.client_app_name);
                rtnDT.Columns.Add(cRPCCompleted.task_time);
                rtnDT.Columns.Add(cRPCCompleted.cpu_id);
                rtnDT.Columns.Add(cRPCCompleted.collect_system_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                rtnDT.Columns.Add(cRPCCompleted.query_hash);
                rtnDT.Columns.Add(cRPCCompleted.query_plan_hash);
                rtnDT.Columns.Add(cRPCCompleted.session_resource_group_id);
                rtnDT.Columns.Add(cRPCCompleted.session_resource_pool_id);

                // The row remains detached until every value is set, so a failure in between means
                // no row is added.
                var newRow = rtnDT.NewRow();

                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = rpc.SQLServerName;
                // If the default report was substituted, or the parsed one lacks Fields or
                // Actions, the first access to a null member throws. The catch then returns a
                // table with columns only.
                newRow[cRPCCompleted.cpuTime] = rpc.Fields.cpu_time;
                newRow[cRPCCompleted.duration] = rpc.Fields.duration;
                newRow[cRPCCompleted.pageServerReads] = rpc.Fields.page_server_reads;
                newRow[cRPCCompleted.physicalReads] = rpc.Fields.physical_reads;
                newRow[cRPCCompleted.logicalReads] = rpc.Fields.logical_reads;
                newRow[cRPCCompleted.writes] = rpc.Fields.writes;
                newRow[cRPCCompleted.result] = rpc.Fields.result;
                newRow[cRPCCompleted.row_count] = rpc.Fields.row_count;
                newRow[cRPCCompleted.connection_reset_option] = rpc.Fields.connection_reset_option;
                newRow[cRPCCompleted.object_name] = rpc.Fields.object_name;
                newRow[cRPCCompleted.statement] = rpc.Fields.statement;
                newRow[cRPCCompleted.username] = rpc.Actions.username;
                newRow[cRPCCompleted.session_id] = rpc.Actions.session_id;
                newRow[cRPCCompleted.server_instance_name] = rpc.Actions.server_instance_name;
                newRow[cRPCCompleted.request_id] = rpc.Actions.request_id;
                newRow[cRPCCompleted.plan_handle] = rpc.Actions.plan_handle;
                newRow[cRPCCompleted.nt_username] = rpc.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = rpc.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = rpc.Actions.database_id;
                newRow[cRPCCompleted.client_hostname] = rpc.Actions.client_hostname;
                newRow[cRPCCompleted.client_app_name] = rpc.Actions.client_app_name;
                newRow[cRPCCompleted.task_time] = rpc.Actions.task_time;
                newRow[cRPCCompleted.cpu_id] = rpc.Actions.cpu_id;
                newRow[cRPCCompleted.collect_system_time] = rpc.Actions.collect_system_time;
                // These four values come from Actions and fill the columns declared last.
                newRow[cRPCCompleted.query_hash] = rpc.Actions.query_hash;
                newRow[cRPCCompleted.query_plan_hash] = rpc.Actions.query_plan_hash;
                newRow[cRPCCompleted.session_resource_group_id] = rpc.Actions.session_resource_group_id;
                newRow[cRPCCompleted.session_resource_pool_id] = rpc.Actions.session_resource_pool_id;
                // The catch after this discards any exception, so callers can tell that a
                // conversion failed only by finding zero rows.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        } 
        /// <summary>
        /// Builds one stored-procedure statement row from the last input row, parsed as an
        /// SPStatementCompletedReport. Its column list opens with source database id, object id and
        /// object type, ahead of the timing counters. The string overload does not share that
        /// order.
        /// </summary>
        public static DataTable SPStatementCompleted(DataTable idt) 
        {
            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            var sp = new SPStatementCompletedReport();
            var serverConfig = new ServerConfiguration();
            var captureDate = DateTime.MinValue;
            // The loop runs outside the try, so a bad JSON value or capture time in any input row
            // throws to the caller. Otherwise the final row's values replace all earlier ones.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                sp = JsonConvert.DeserializeObject<SPStatementCompletedReport>(rw[cColumnDefinition.xEventjson].ToString());
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }

            // A literal null in the last row's event or session JSON leaves sp or serverConfig
            // null, and this line then throws NullReferenceException.
            sp.SQLServerName = serverConfig.SQLServerName;


            try
            {


                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);

                // Column positions are fixed by this Add order, starting with the object
                // identification values. Any code that reads this table by index depends on it.
                rtnDT.Columns.Add(cSPStatementCompleted.psourceDatabase_id);
                rtnDT.Columns.Add(cSPStatementCompleted.objectID);
                rtnDT.Columns.Add(cSPStatementCompleted.objectType);
                rtnDT.Columns.Add(cSPStatementCompleted.duration);
                rtnDT.Columns.Add(cSPStatementCompleted.cpuTime);
                rtnDT.Columns.Add(cSPStatementCompleted.pageServerReads);
                rtnDT.Columns.Add(cSPStatementCompleted.physicalReads);
                rtnDT.Columns.Add(cSPStatementCompleted.logicalReads);
                rtnDT.Columns.Add(cSPStatementCompleted.writes);
                rtnDT.Columns.Add(cSPStatementCompleted.spills);
                rtnDT.Columns.Add(cSPStatementCompleted.row_count);
                rtnDT.Columns.Add(cSPStatementCompleted.lastRowCount);
                rtnDT.Columns.Add(cSPStatementCompleted.nestLevel);
                rtnDT.Columns.Add(cSPStatementCompleted.lineNumber);
                rtnDT.Columns.Add(cSPStatementCompleted.offset);
                rtnDT.Columns.Add(cSPStatementCompleted.offset_end);
                rtnDT.Columns.Add(cSPStatementCompleted.object_name);
                rtnDT.Columns.Add(cSPStatementCompleted.statement);
                rtnDT.Columns.Add(cSPStatementCompleted.username);
                rtnDT.Columns.Add(cSPStatementCompleted.sql_text);
                rtnDT.Columns.Add(cSPStatementCompleted.session_id);
                rtnDT.Columns.Add(cSPStatementCompleted.server_principal_sid);
                rtnDT.Columns.Add(cSPStatementCompleted.server_instance_name);
                rtnDT.Columns.Add(cSPStatementCompleted.request_id);
                rtnDT.Columns.Add(cSPStatementCompleted.plan_handle);
                rtnDT.Columns.Add(cSPStatementCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cSPStatementCompleted.client_hostname);
                rtnDT.Columns.Add(cSPStatementCompleted.client_app_name);
                rtnDT.Columns.Add(cSPStatementCompleted.task_time);
                rtnDT.Columns.Add(cSPStatementCompleted.cpu_id);
                rtnDT.Columns.Add(cSPStatementCompleted.collect_system_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                
                // NewRow gives a detached row, and columns not assigned below stay DBNull.
                var newRow = rtnDT.NewRow();
                
                // captureDate holds the last row's parsed capture time.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = sp.SQLServerName;
                
                // Fields supplies the object identifiers and counters; Actions supplies the
                // session and client details that follow.
                newRow[cSPStatementCompleted.psourceDatabase_id] = sp.Fields.source_database_id;
                newRow[cSPStatementCompleted.objectID] = sp.Fields.object_id;
                newRow[cSPStatementCompleted.objectType] = sp.Fields.object_type;
                newRow[cSPStatementCompleted.duration] = sp.Fields.duration;
                newRow[cSPStatementCompleted.cpuTime] = sp.Fields.cpu_time;
                newRow[cSPStatementCompleted.pageServerReads] = sp.Fields.page_server_reads;
                newRow[cSPStatementCompleted.physicalReads] = sp.Fields.physical_reads;
                newRow[cSPStatementCompleted.logicalReads] = sp.Fields.logical_reads;
                newRow[cSPStatementCompleted.writes] = sp.Fields.writes;
                newRow[cSPStatementCompleted.spills] = sp.Fields.spills;
                newRow[cSPStatementCompleted.row_count] = sp.Fields.row_count;
                newRow[cSPStatementCompleted.lastRowCount] = sp.Fields.last_row_count;
                newRow[cSPStatementCompleted.nestLevel] = sp.Fields.nest_level;
                newRow[cSPStatementCompleted.lineNumber] = sp.Fields.line_number;
                newRow[cSPStatementCompleted.offset] = sp.Fields.offset;
                newRow[cSPStatementCompleted.offset_end] = sp.Fields.offset_end;
                newRow[cSPStatementCompleted.object_name] = sp.Fields.object_name;
                newRow[cSPStatementCompleted.statement] = sp.Fields.statement;
                newRow[cSPStatementCompleted.username] = sp.Actions.username;
                // sql_text comes from Actions, while statement above came from Fields, so the two
                // text columns are filled from different parts of the report.
                newRow[cSPStatementCompleted.sql_text] = sp.Actions.sql_text;
                newRow[cSPStatementCompleted.session_id] = sp.Actions.session_id;
                newRow[cSPStatementCompleted.server_principal_sid] = sp.Actions.server_principal_sid;
                newRow[cSPStatementCompleted.server_instance_name] = sp.Actions.server_instance_name;
                newRow[cSPStatementCompleted.request_id] = sp.Actions.request_id;
                newRow[cSPStatementCompleted.plan_handle] = sp.Actions.plan_handle;
                newRow[cSPStatementCompleted.nt_username] = sp.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = sp.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = sp.Actions.database_id;
                newRow[cSPStatementCompleted.client_hostname] = sp.Actions.client_hostname;
                newRow[cSPStatementCompleted.client_app_name] = sp.Actions.client_app_name;
                newRow[cSPStatementCompleted.task_time] = sp.Actions.task_time;
                newRow[cSPStatementCompleted.cpu_id] = sp.Actions.cpu_id;
                newRow[cSPStatementCompleted.collect_system_time] = sp.Actions.collect_system_time;
                newRow[cColumnDefinition.UUID] = sp.UUID;
                // Added only when all assignments succeed. In the caught-failure case, the columns
                // are returned without this row.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }

        /// <summary>
        /// Single-event overload of SPStatementCompleted. It declares the counters first and moves
        /// source database id, object id, object type, nest level and object name after UUID. It
        /// also adds parameterized_plan_handle, the report Name and the hash and resource-pool
        /// columns, and places collect_system_time later. The two overloads therefore return
        /// different layouts for the same event type.
        /// </summary>
        public static DataTable SPStatementCompleted(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // A null parse result, such as JSON text null, becomes an empty report through ??.
            // Malformed JSON throws here, before the try, and reaches the caller.
            var sp = JsonConvert.DeserializeObject<SPStatementCompletedReport>(xEventJson) ?? new SPStatementCompletedReport();
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            sp.SQLServerName = serverConfig.SQLServerName;

            try
            {


                // Counters come first in this overload. All columns are String typed, so numbers
                // and dates end up as text.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cSPStatementCompleted.cpuTime);
                rtnDT.Columns.Add(cSPStatementCompleted.duration);
                rtnDT.Columns.Add(cSPStatementCompleted.pageServerReads);
                rtnDT.Columns.Add(cSPStatementCompleted.physicalReads);
                rtnDT.Columns.Add(cSPStatementCompleted.logicalReads);
                rtnDT.Columns.Add(cSPStatementCompleted.writes);
                rtnDT.Columns.Add(cSPStatementCompleted.spills);
                rtnDT.Columns.Add(cSPStatementCompleted.row_count);
                rtnDT.Columns.Add(cSPStatementCompleted.lastRowCount);
                rtnDT.Columns.Add(cSPStatementCompleted.lineNumber);
                rtnDT.Columns.Add(cSPStatementCompleted.offset);
                rtnDT.Columns.Add(cSPStatementCompleted.offset_end);
                rtnDT.Columns.Add(cSPStatementCompleted.statement);
                // parameterized_plan_handle appears only in this overload, placed right after
                // statement.
                rtnDT.Columns.Add(cSPStatementCompleted.parameterized_plan_handle);
                rtnDT.Columns.Add(cSPStatementCompleted.username);
                rtnDT.Columns.Add(cSPStatementCompleted.sql_text);
                rtnDT.Columns.Add(cSPStatementCompleted.session_id);
                rtnDT.Columns.Add(cSPStatementCompleted.server_principal_sid);
                rtnDT.Columns.Add(cSPStatementCompleted.server_instance_name);
                rtnDT.Columns.Add(cSPStatementCompleted.request_id);
                rtnDT.Columns.Add(cSPStatementCompleted.plan_handle);
                rtnDT.Columns.Add(cSPStatementCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cSPStatementCompleted.client_hostname);
                rtnDT.Columns.Add(cSPStatementCompleted.client_app_name);
                rtnDT.Columns.Add(cSPStatementCompleted.task_time);
                rtnDT.Columns.Add(cSPStatementCompleted.cpu_id);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                // These object-identification columns sit after UUID here but near the start in
                // the table overload. Reading by position must match the overload that produced
                // the table.
                rtnDT.Columns.Add(cSPStatementCompleted.psourceDatabase_id);
                rtnDT.Columns.Add(cSPStatementCompleted.objectID);
                rtnDT.Columns.Add(cSPStatementCompleted.objectType);
                rtnDT.Columns.Add(cSPStatementCompleted.nestLevel);
                rtnDT.Columns.Add(cSPStatementCompleted.object_name);
                // Name is declared here and filled from the report root, not from Fields or
                // Actions.
                rtnDT.Columns.Add(cSPStatementCompleted.Name);
                rtnDT.Columns.Add(cSPStatementCompleted.collect_system_time);
                rtnDT.Columns.Add(cSPStatementCompleted.query_hash);
                rtnDT.Columns.Add(cSPStatementCompleted.query_plan_hash);
                rtnDT.Columns.Add(cSPStatementCompleted.session_resource_group_id);
                rtnDT.Columns.Add(cSPStatementCompleted.session_resource_pool_id);
                var newRow = rtnDT.NewRow();

                // The caller's captureDate is stored as given, with no parsing step.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = sp.SQLServerName;

                // A null Fields or Actions on sp throws at first use. The catch then returns the
                // table with all columns and no row.
                newRow[cSPStatementCompleted.cpuTime] = sp.Fields.cpu_time;
                newRow[cSPStatementCompleted.duration] = sp.Fields.duration;
                newRow[cSPStatementCompleted.pageServerReads] = sp.Fields.page_server_reads;
                newRow[cSPStatementCompleted.physicalReads] = sp.Fields.physical_reads;
                newRow[cSPStatementCompleted.logicalReads] = sp.Fields.logical_reads;
                newRow[cSPStatementCompleted.writes] = sp.Fields.writes;
                newRow[cSPStatementCompleted.spills] = sp.Fields.spills;
                newRow[cSPStatementCompleted.row_count] = sp.Fields.row_count;
                newRow[cSPStatementCompleted.lastRowCount] = sp.Fields.last_row_count;
                newRow[cSPStatementCompleted.lineNumber] = sp.Fields.line_number;
                newRow[cSPStatementCompleted.offset] = sp.Fields.offset;
                newRow[cSPStatementCompleted.offset_end] = sp.Fields.offset_end;
                newRow[cSPStatementCompleted.statement] = sp.Fields.statement;
                newRow[cSPStatementCompleted.parameterized_plan_handle] = sp.Fields.parameterized_plan_handle;
                newRow[cSPStatementCompleted.username] = sp.Actions.username;
                newRow[cSPStatementCompleted.sql_text] = sp.Actions.sql_text;
                newRow[cSPStatementCompleted.session_id] = sp.Actions.session_id;
                newRow[cSPStatementCompleted.server_principal_sid] = sp.Actions.server_principal_sid;
                newRow[cSPStatementCompleted.server_instance_name] = sp.Actions.server_instance_name;
                newRow[cSPStatementCompleted.request_id] = sp.Actions.request_id;
                newRow[cSPStatementCompleted.plan_handle] = sp.Actions.plan_handle;
                newRow[cSPStatementCompleted.nt_username] = sp.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = sp.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = sp.Actions.database_id;
                newRow[cSPStatementCompleted.client_hostname] = sp.Actions.client_hostname;
                newRow[cSPStatementCompleted.client_app_name] = sp.Actions.client_app_name;
                newRow[cSPStatementCompleted.task_time] = sp.Actions.task_time;
                newRow[cSPStatementCompleted.cpu_id] = sp.Actions.cpu_id;
                newRow[cColumnDefinition.UUID] = sp.UUID;
                // The object identification values are set here, after UUID. Assignment is by
                // name, so their placement does not affect the result.
                newRow[cSPStatementCompleted.psourceDatabase_id] = sp.Fields.source_database_id;
                newRow[cSPStatementCompleted.objectID] = sp.Fields.object_id;
                newRow[cSPStatementCompleted.objectType] = sp.Fields.object_type;
                newRow[cSPStatementCompleted.nestLevel] = sp.Fields.nest_level;
                newRow[cSPStatementCompleted.object_name] = sp.Fields.object_name;
                // sp.Name is a property of the report itself.
                newRow[cSPStatementCompleted.Name] = sp.Name;
                newRow[cSPStatementCompleted.collect_system_time] = sp.Actions.collect_system_time;
                newRow[cSPStatementCompleted.query_hash] = sp.Actions.query_hash;
                newRow[cSPStatementCompleted.query_plan_hash] = sp.Actions.query_plan_hash;
                newRow[cSPStatementCompleted.session_resource_group_id] = sp.Actions.session_resource_group_id;
                newRow[cSPStatementCompleted.session_resource_pool_id] = sp.Actions.session_resource_pool_id;
                // Reached only when all values were copied; the table then holds exactly one row.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        } 
        
        /// <summary>
        /// Builds one SQL batch row from the last input row, parsed as a SQLBatchCompletedReport.
        /// It follows the same field list as FailingQueries up to UUID, with names taken from
        /// cSQLBatchCompleted, and has none of the three columns FailingQueries appends.
        /// </summary>
        public static DataTable SQLBatchCompleted(DataTable idt) 
        {

            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            var sq = new SQLBatchCompletedReport();
            var serverConfig = new ServerConfiguration();
            var captureDate = DateTime.MinValue;
            // As in the other table overloads, each pass overwrites the previous one. The loop's
            // JSON and date failures escape the try.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                sq = JsonConvert.DeserializeObject<SQLBatchCompletedReport>(rw[cColumnDefinition.xEventjson].ToString());
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }

            // A literal null JSON in the last row leaves sq or serverConfig null, and this line
            // throws NullReferenceException.
            sq.SQLServerName = serverConfig.SQLServerName;


            try
            {


                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);

                // Names come from cSQLBatchCompleted, and all columns are String.
                rtnDT.Columns.Add(cSQLBatchCompleted.cpuTime);
                rtnDT.Columns.Add(cSQLBatchCompleted.duration);
                rtnDT.Columns.Add(cSQLBatchCompleted.pageServerReads);
                rtnDT.Columns.Add(cSQLBatchCompleted.physicalReads);
                rtnDT.Columns.Add(cSQLBatchCompleted.logicalReads);
                rtnDT.Columns.Add(cSQLBatchCompleted.writes);
                rtnDT.Columns.Add(cSQLBatchCompleted.spills);
                rtnDT.Columns.Add(cSQLBatchCompleted.result);
                rtnDT.Columns.Add(cSQLBatchCompleted.batch_text);
                rtnDT.Columns.Add(cSQLBatchCompleted.username);
                rtnDT.Columns.Add(cSQLBatchCompleted.session_id);
                rtnDT.Columns.Add(cSQLBatchCompleted.server_principal_sid);
                rtnDT.Columns.Add(cSQLBatchCompleted.server_instance_name);
                rtnDT.Columns.Add(cSQLBatchCompleted.request_id);
                rtnDT.Columns.Add(cSQLBatchCompleted.plan_handle);
                rtnDT.Columns.Add(cSQLBatchCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cSQLBatchCompleted.client_hostname);
                rtnDT.Columns.Add(cSQLBatchCompleted.client_app_name);
                rtnDT.Columns.Add(cSQLBatchCompleted.task_time);
                rtnDT.Columns.Add(cSQLBatchCompleted.cpu_id);
                rtnDT.Columns.Add(cSQLBatchCompleted.collect_system_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                
                // A detached row; unassigned columns stay DBNull.
                var newRow = rtnDT.NewRow();
                
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = sq.SQLServerName;
                
                // The first nine values come from sq.Fields, the rest from sq.Actions, and UUID
                // from the report root.
                newRow[cSQLBatchCompleted.cpuTime] = sq.Fields.cpu_time;
                newRow[cSQLBatchCompleted.duration] = sq.Fields.duration;
                newRow[cSQLBatchCompleted.pageServerReads] = sq.Fields.page_server_reads;
                newRow[cSQLBatchCompleted.physicalReads] = sq.Fields.physical_reads;
                newRow[cSQLBatchCompleted.logicalReads] = sq.Fields.logical_reads;
                newRow[cSQLBatchCompleted.writes] = sq.Fields.writes;
                newRow[cSQLBatchCompleted.spills] = sq.Fields.spills;
                newRow[cSQLBatchCompleted.result] = sq.Fields.result;
                newRow[cSQLBatchCompleted.batch_text] = sq.Fields.batch_text;
                newRow[cSQLBatchCompleted.username] = sq.Actions.username;
                newRow[cSQLBatchCompleted.session_id] = sq.Actions.session_id;
                newRow[cSQLBatchCompleted.server_principal_sid] = sq.Actions.server_principal_sid;
                newRow[cSQLBatchCompleted.server_instance_name] = sq.Actions.server_instance_name;
                newRow[cSQLBatchCompleted.request_id] = sq.Actions.request_id;
                newRow[cSQLBatchCompleted.plan_handle] = sq.Actions.plan_handle;
                newRow[cSQLBatchCompleted.nt_username] = sq.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = sq.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = sq.Actions.database_id;
                newRow[cSQLBatchCompleted.client_hostname] = sq.Actions.client_hostname;
                newRow[cSQLBatchCompleted.client_app_name] = sq.Actions.client_app_name;
                newRow[cSQLBatchCompleted.task_time] = sq.Actions.task_time;
                newRow[cSQLBatchCompleted.cpu_id] = sq.Actions.cpu_id;
                newRow[cSQLBatchCompleted.collect_system_time] = sq.Actions.collect_system_time;
                newRow[cColumnDefinition.UUID] = sq.UUID;
                // The table holds at most one row. A caught failure returns the table with its
                // columns and no row.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }

        /// <summary>
        /// Single-event overload: the table overload's columns, followed by query_hash,
        /// query_plan_hash and the session resource group and pool ids.
        /// </summary>
        public static DataTable SQLBatchCompleted(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // ?? turns a null parse result into an empty report. Malformed JSON throws here,
            // outside the try.
            var sq = JsonConvert.DeserializeObject<SQLBatchCompletedReport>(xEventJson) ?? new SQLBatchCompletedReport();
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            sq.SQLServerName = serverConfig.SQLServerName;

            try
            {


                // The first 26 columns repeat the table overload's order exactly, so the extra
                // four sit at positions 27 to 30.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cSQLBatchCompleted.cpuTime);
                rtnDT.Columns.Add(cSQLBatchCompleted.duration);
                rtnDT.Columns.Add(cSQLBatchCompleted.pageServerReads);
                rtnDT.Columns.Add(cSQLBatchCompleted.physicalReads);
                rtnDT.Columns.Add(cSQLBatchCompleted.logicalReads);
                rtnDT.Columns.Add(cSQLBatchCompleted.writes);
                rtnDT.Columns.Add(cSQLBatchCompleted.spills);
                rtnDT.Columns.Add(cSQLBatchCompleted.result);
                rtnDT.Columns.Add(cSQLBatchCompleted.batch_text);
                rtnDT.Columns.Add(cSQLBatchCompleted.username);
                rtnDT.Columns.Add(cSQLBatchCompleted.session_id);
                rtnDT.Columns.Add(cSQLBatchCompleted.server_principal_sid);
                rtnDT.Columns.Add(cSQLBatchCompleted.server_instance_name);
                rtnDT.Columns.Add(cSQLBatchCompleted.request_id);
                rtnDT.Columns.Add(cSQLBatchCompleted.plan_handle);
                rtnDT.Columns.Add(cSQLBatchCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cSQLBatchCompleted.client_hostname);
                rtnDT.Columns.Add(cSQLBatchCompleted.client_app_name);
                rtnDT.Columns.Add(cSQLBatchCompleted.task_time);
                rtnDT.Columns.Add(cSQLBatchCompleted.cpu_id);
                rtnDT.Columns.Add(cSQLBatchCompleted.collect_system_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                rtnDT.Columns.Add(cSQLBatchCompleted.query_hash);
                rtnDT.Columns.Add(cSQLBatchCompleted.query_plan_hash);
                rtnDT.Columns.Add(cSQLBatchCompleted.session_resource_group_id);
                rtnDT.Columns.Add(cSQLBatchCompleted.session_resource_pool_id);
                var newRow = rtnDT.NewRow();

                // captureDate is stored as passed, in a String column, so it ends up as its text
                // form.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = sq.SQLServerName;
                newRow[cSQLBatchCompleted.cpuTime] = sq.Fields.cpu_time;
                newRow[cSQLBatchCompleted.duration] = sq.Fields.duration;
                newRow[cSQLBatchCompleted.pageServerReads] = sq.Fields.page_server_reads;
                newRow[cSQLBatchCompleted.physicalReads] = sq.Fields.physical_reads;
                newRow[cSQLBatchCompleted.logicalReads] = sq.Fields.logical_reads;
                newRow[cSQLBatchCompleted.writes] = sq.Fields.writes;
                newRow[cSQLBatchCompleted.spills] = sq.Fields.spills;
                newRow[cSQLBatchCompleted.result] = sq.Fields.result;
                newRow[cSQLBatchCompleted.batch_text] = sq.Fields.batch_text;
                newRow[cSQLBatchCompleted.username] = sq.Actions.username;
                newRow[cSQLBatchCompleted.session_id] = sq.Actions.session_id;
                newRow[cSQLBatchCompleted.server_principal_sid] = sq.Actions.server_principal_sid;
                newRow[cSQLBatchCompleted.server_instance_name] = sq.Actions.server_instance_name;
                newRow[cSQLBatchCompleted.request_id] = sq.Actions.request_id;
                newRow[cSQLBatchCompleted.plan_handle] = sq.Actions.plan_handle;
                newRow[cSQLBatchCompleted.nt_username] = sq.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = sq.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = sq.Actions.database_id;
                newRow[cSQLBatchCompleted.client_hostname] = sq.Actions.client_hostname;
                newRow[cSQLBatchCompleted.client_app_name] = sq.Actions.client_app_name;
                newRow[cSQLBatchCompleted.task_time] = sq.Actions.task_time;
                newRow[cSQLBatchCompleted.cpu_id] = sq.Actions.cpu_id;
                newRow[cSQLBatchCompleted.collect_system_time] = sq.Actions.collect_system_time;
                newRow[cColumnDefinition.UUID] = sq.UUID;
                // The four extra values come from Actions.
                newRow[cSQLBatchCompleted.query_hash] = sq.Actions.query_hash;
                newRow[cSQLBatchCompleted.query_plan_hash] = sq.Actions.query_plan_hash;
                newRow[cSQLBatchCompleted.session_resource_group_id] = sq.Actions.session_resource_group_id;
                newRow[cSQLBatchCompleted.session_resource_pool_id] = sq.Actions.session_resource_pool_id;
                // A failure before this line is swallowed by the catch, and the table is returned
                // without a row.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }


        /// <summary>
        /// Builds one SQL statement row from the last input row, parsed as a
        /// SQLStatementCompletedReport. Counters, row counts, line and offset positions and the
        /// parameterized plan handle come from Fields. Session and client details come from
        /// Actions.
        /// </summary>
        public static DataTable SQLStatementCompleted(DataTable idt) 
        {

            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            // Non-null starting values for sq and serverConfig.
            var sq = new SQLStatementCompletedReport();
            var serverConfig = new ServerConfiguration();
            var captureDate = DateTime.MinValue;
            // Every row is deserialized in order and replaces the previous result. An exception
            // here is outside the try and reaches the caller.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                sq = JsonConvert.DeserializeObject<SQLStatementCompletedReport>(rw[cColumnDefinition.xEventjson].ToString());
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }

            // If the last row's JSON is the literal null, sq or serverConfig is null and this
            // assignment throws NullReferenceException.
            sq.SQLServerName = serverConfig.SQLServerName;


            try
            {


                // Column positions follow this Add order. The string overload repeats it and
                // appends four more.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);

                rtnDT.Columns.Add(cSQLStatementCompleted.cpuTime);
                rtnDT.Columns.Add(cSQLStatementCompleted.duration);
                rtnDT.Columns.Add(cSQLStatementCompleted.pageServerReads);
                rtnDT.Columns.Add(cSQLStatementCompleted.physicalReads);
                rtnDT.Columns.Add(cSQLStatementCompleted.logicalReads);
                rtnDT.Columns.Add(cSQLStatementCompleted.writes);
                rtnDT.Columns.Add(cSQLStatementCompleted.spills);
                rtnDT.Columns.Add(cSQLStatementCompleted.row_count);
                rtnDT.Columns.Add(cSQLStatementCompleted.lastRowCount);
                rtnDT.Columns.Add(cSQLStatementCompleted.lineNumber);
                rtnDT.Columns.Add(cSQLStatementCompleted.offset);
                rtnDT.Columns.Add(cSQLStatementCompleted.offset_end);
                rtnDT.Columns.Add(cSQLStatementCompleted.statement);
                rtnDT.Columns.Add(cSQLStatementCompleted.parameterized_plan_handle);
                rtnDT.Columns.Add(cSQLStatementCompleted.username);
                rtnDT.Columns.Add(cSQLStatementCompleted.sql_text);
                rtnDT.Columns.Add(cSQLStatementCompleted.session_id);
                rtnDT.Columns.Add(cSQLStatementCompleted.server_principal_sid);
                rtnDT.Columns.Add(cSQLStatementCompleted.server_instance_name);
                rtnDT.Columns.Add(cSQLStatementCompleted.request_id);
                rtnDT.Columns.Add(cSQLStatementCompleted.plan_handle);
                rtnDT.Columns.Add(cSQLStatementCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cSQLStatementCompleted.client_hostname);
                rtnDT.Columns.Add(cSQLStatementCompleted.client_app_name);
                rtnDT.Columns.Add(cSQLStatementCompleted.task_time);
                rtnDT.Columns.Add(cSQLStatementCompleted.cpu_id);
                rtnDT.Columns.Add(cSQLStatementCompleted.collect_system_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                
                // A detached row built against the 32-column schema above.
                var newRow = rtnDT.NewRow();
                
                // captureDate comes from the last row's CaptureDateTime, parsed with the current culture.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = sq.SQLServerName;
                
                // A null Fields or Actions throws on first access. The catch then returns a table
                // with 32 columns and no row.
                newRow[cSQLStatementCompleted.cpuTime] = sq.Fields.cpu_time;
                newRow[cSQLStatementCompleted.duration] = sq.Fields.duration;
                newRow[cSQLStatementCompleted.pageServerReads] = sq.Fields.page_server_reads;
                newRow[cSQLStatementCompleted.physicalReads] = sq.Fields.physical_reads;
                newRow[cSQLStatementCompleted.logicalReads] = sq.Fields.logical_reads;
                newRow[cSQLStatementCompleted.writes] = sq.Fields.writes;
                newRow[cSQLStatementCompleted.spills] = sq.Fields.spills;
                newRow[cSQLStatementCompleted.row_count] = sq.Fields.row_count;
                newRow[cSQLStatementCompleted.lastRowCount] = sq.Fields.last_row_count;
                newRow[cSQLStatementCompleted.lineNumber] = sq.Fields.line_number;
                newRow[cSQLStatementCompleted.offset] = sq.Fields.offset;
                newRow[cSQLStatementCompleted.offset_end] = sq.Fields.offset_end;
                // parameterized_plan_handle is read from Fields, while plan_handle below comes
                // from Actions.
                newRow[cSQLStatementCompleted.parameterized_plan_handle] = sq.Fields.parameterized_plan_handle;
                newRow[cSQLStatementCompleted.username] = sq.Actions.username;
                newRow[cSQLStatementCompleted.sql_text] = sq.Actions.sql_text;
                newRow[cSQLStatementCompleted.session_id] = sq.Actions.session_id;
                newRow[cSQLStatementCompleted.server_principal_sid] = sq.Actions.server_principal_sid;
                newRow[cSQLStatementCompleted.server_instance_name] = sq.Actions.server_instance_name;
                newRow[cSQLStatementCompleted.request_id] = sq.Actions.request_id;
                newRow[cSQLStatementCompleted.plan_handle] = sq.Actions.plan_handle;
                newRow[cSQLStatementCompleted.nt_username] = sq.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = sq.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = sq.Actions.database_id;
                newRow[cSQLStatementCompleted.client_hostname] = sq.Actions.client_hostname;
                newRow[cSQLStatementCompleted.client_app_name] = sq.Actions.client_app_name;
                newRow[cSQLStatementCompleted.task_time] = sq.Actions.task_time;
                newRow[cSQLStatementCompleted.cpu_id] = sq.Actions.cpu_id;
                newRow[cSQLStatementCompleted.collect_system_time] = sq.Actions.collect_system_time;
                newRow[cColumnDefinition.UUID] = sq.UUID;
                // Only a fully filled row is added.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Single-event overload with the table overload's 32 columns, plus query_hash,
        /// query_plan_hash and the session resource group and pool ids at the end.
        /// </summary>
        public static DataTable SQLStatementCompleted(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // ?? substitutes an empty report for a null result. Malformed JSON or a null string
            // throws here, before the try.
            var sq = JsonConvert.DeserializeObject<SQLStatementCompletedReport>(xEventJson) ?? new SQLStatementCompletedReport();
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            sq.SQLServerName = serverConfig.SQLServerName;
            
            try
            {


                // Positions 1 to 32 match the table overload; positions 33 to 36 hold the hash and
                // resource columns.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cSQLStatementCompleted.cpuTime);
                rtnDT.Columns.Add(cSQLStatementCompleted.duration);
                rtnDT.Columns.Add(cSQLStatementCompleted.pageServerReads);
                rtnDT.Columns.Add(cSQLStatementCompleted.physicalReads);
                rtnDT.Columns.Add(cSQLStatementCompleted.logicalReads);
                rtnDT.Columns.Add(cSQLStatementCompleted.writes);
                rtnDT.Columns.Add(cSQLStatementCompleted.spills);
                rtnDT.Columns.Add(cSQLStatementCompleted.row_count);
                rtnDT.Columns.Add(cSQLStatementCompleted.lastRowCount);
                rtnDT.Columns.Add(cSQLStatementCompleted.lineNumber);
                rtnDT.Columns.Add(cSQLStatementCompleted.offset);
                rtnDT.Columns.Add(cSQLStatementCompleted.offset_end);
                rtnDT.Columns.Add(cSQLStatementCompleted.statement);
                rtnDT.Columns.Add(cSQLStatementCompleted.parameterized_plan_handle);
                rtnDT.Columns.Add(cSQLStatementCompleted.username);
                rtnDT.Columns.Add(cSQLStatementCompleted.sql_text);
                rtnDT.Columns.Add(cSQLStatementCompleted.session_id);
                rtnDT.Columns.Add(cSQLStatementCompleted.server_principal_sid);
                rtnDT.Columns.Add(cSQLStatementCompleted.server_instance_name);
                rtnDT.Columns.Add(cSQLStatementCompleted.request_id);
                rtnDT.Columns.Add(cSQLStatementCompleted.plan_handle);
                rtnDT.Columns.Add(cSQLStatementCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cSQLStatementCompleted.client_hostname);
                rtnDT.Columns.Add(cSQLStatementCompleted.client_app_name);
                rtnDT.Columns.Add(cSQLStatementCompleted.task_time);
                rtnDT.Columns.Add(cSQLStatementCompleted.cpu_id);
                rtnDT.Columns.Add(cSQLStatementCompleted.collect_system_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                rtnDT.Columns.Add(cSQLStatementCompleted.query_hash);
                rtnDT.Columns.Add(cSQLStatementCompleted.query_plan_hash);
                rtnDT.Columns.Add(cSQLStatementCompleted.session_resource_group_id);
                rtnDT.Columns.Add(cSQLStatementCompleted.session_resource_pool_id);

                var newRow = rtnDT.NewRow();

                // The capture date is written as the caller gave it.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = sq.SQLServerName;
                newRow[cSQLStatementCompleted.cpuTime] = sq.Fields.cpu_time;
                newRow[cSQLStatementCompleted.duration] = sq.Fields.duration;
                newRow[cSQLStatementCompleted.pageServerReads] = sq.Fields.page_server_reads;
                newRow[cSQLStatementCompleted.physicalReads] = sq.Fields.physical_reads;
                newRow[cSQLStatementCompleted.logicalReads] = sq.Fields.logical_reads;
                newRow[cSQLStatementCompleted.writes] = sq.Fields.writes;
                newRow[cSQLStatementCompleted.spills] = sq.Fields.spills;
                newRow[cSQLStatementCompleted.row_count] = sq.Fields.row_count;
                newRow[cSQLStatementCompleted.lastRowCount] = sq.Fields.last_row_count;
                newRow[cSQLStatementCompleted.lineNumber] = sq.Fields.line_number;
                newRow[cSQLStatementCompleted.offset] = sq.Fields.offset;
                newRow[cSQLStatementCompleted.offset_end] = sq.Fields.offset_end;
                newRow[cSQLStatementCompleted.parameterized_plan_handle] = sq.Fields.parameterized_plan_handle;
                newRow[cSQLStatementCompleted.username] = sq.Actions.username;
                newRow[cSQLStatementCompleted.sql_text] = sq.Actions.sql_text;
                newRow[cSQLStatementCompleted.session_id] = sq.Actions.session_id;
                newRow[cSQLStatementCompleted.server_principal_sid] = sq.Actions.server_principal_sid;
                newRow[cSQLStatementCompleted.server_instance_name] = sq.Actions.server_instance_name;
                newRow[cSQLStatementCompleted.request_id] = sq.Actions.request_id;
                newRow[cSQLStatementCompleted.plan_handle] = sq.Actions.plan_handle;
                newRow[cSQLStatementCompleted.nt_username] = sq.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = sq.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = sq.Actions.database_id;
                newRow[cSQLStatementCompleted.client_hostname] = sq.Actions.client_hostname;
                newRow[cSQLStatementCompleted.client_app_name] = sq.Actions.client_app_name;
                newRow[cSQLStatementCompleted.task_time] = sq.Actions.task_time;
                newRow[cSQLStatementCompleted.cpu_id] = sq.Actions.cpu_id;
                newRow[cSQLStatementCompleted.collect_system_time] = sq.Actions.collect_system_time;
                newRow[cColumnDefinition.UUID] = sq.UUID;
                // These four come from Actions and fill the last four columns.
                newRow[cSQLStatementCompleted.query_hash] = sq.Actions.query_hash;
                newRow[cSQLStatementCompleted.query_plan_hash] = sq.Actions.query_plan_hash;
                newRow[cSQLStatementCompleted.session_resource_group_id] = sq.Actions.session_resource_group_id;
                newRow[cSQLStatementCompleted.session_resource_pool_id] = sq.Actions.session_resource_pool_id;
                // If all assignments succeed, the table holds this single row. Otherwise the catch
                // leaves it with no rows.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        } 
        /// <summary>
        /// Keeps the raw event text of the last input row together with that row's capture time, in
        /// a two-column table with the text first. The session JSON is parsed on each pass, so an
        /// unparsable one still makes the call throw.
        /// </summary>
        public static DataTable SystemHealth(DataTable idt)
        {
            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            var serverConfig = new ServerConfiguration();
            // Starts at the Unsupported constant and is replaced on every loop pass by the current
            // row's event text.
            var payload = cColumnDefinition.Unsupported;
            var captureDate = DateTime.MinValue;
            // Each pass overwrites payload and captureDate. With input rows R1 then R2, the output
            // carries R2's text and R2's time, never a mix of the two.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                payload = rw[cColumnDefinition.xEventjson].ToString();
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }

           

            try
            {
                // Both columns are String, so the capture time is stored as text.
                rtnDT.Columns.Add(cColumnDefinition.Prop_XMLResults);
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                var newRow = rtnDT.NewRow();
                newRow[cColumnDefinition.Prop_XMLResults] = payload;
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                // The row is added last. A failure before it leaves both columns and no row.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Builds one wait row from the last input row, parsed as a WaitCompletedReport. Wait type,
        /// result, opcode, durations and resource come from Fields. Session, client, query hash,
        /// call stack and activity ids come from Actions.
        /// </summary>
        public static DataTable WaitCompleted(DataTable idt)
        {
            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            // Default instances keep wc and serverConfig non-null if nothing assigns them.
            var wc = new WaitCompletedReport();
            var serverConfig = new ServerConfiguration();
            var captureDate = DateTime.MinValue;
            // Deserialization and date parsing happen here, outside the try, so their exceptions
            // reach the caller. Later rows overwrite earlier ones.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                wc = JsonConvert.DeserializeObject<WaitCompletedReport>(rw[cColumnDefinition.xEventjson].ToString());
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }
            // A literal null as the last row's event or session JSON makes this line throw
            // NullReferenceException.
            wc.SQLServerName = serverConfig.SQLServerName;


            try
            {


                // Column names come from cWaitCompleted. WaitInfo and the memory-grant methods
                // reuse the same class for their names.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                
                rtnDT.Columns.Add(cWaitCompleted.waitType);
                rtnDT.Columns.Add(cWaitCompleted.waitResult);
                rtnDT.Columns.Add(cWaitCompleted.opcode);
                rtnDT.Columns.Add(cWaitCompleted.duration);
                rtnDT.Columns.Add(cWaitCompleted.signal_duration);
                rtnDT.Columns.Add(cWaitCompleted.wait_resource);
                rtnDT.Columns.Add(cWaitCompleted.username);
                rtnDT.Columns.Add(cWaitCompleted.server_principal_name);
                rtnDT.Columns.Add(cWaitCompleted.session_id);
                rtnDT.Columns.Add(cWaitCompleted.server_instance_name);
                rtnDT.Columns.Add(cWaitCompleted.query_hash);
                rtnDT.Columns.Add(cWaitCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cWaitCompleted.client_hostname);
                rtnDT.Columns.Add(cWaitCompleted.client_app_name);
                rtnDT.Columns.Add(cWaitCompleted.cpu_id);
                rtnDT.Columns.Add(cWaitCompleted.collect_cpu_cycle_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                // The call stack and the two activity-id columns are placed after UUID.
                rtnDT.Columns.Add(cWaitCompleted.callstack);
                rtnDT.Columns.Add(cWaitCompleted.attach_activity_id_xfer);
                rtnDT.Columns.Add(cWaitCompleted.attach_activity_id);

                var newRow = rtnDT.NewRow();

                // captureDate holds the capture time of the last input row.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = wc.SQLServerName;
                
                // Six values come from Fields, then the rest from Actions. A null Fields or
                // Actions throws, and the catch leaves a table with columns only.
                newRow[cWaitCompleted.waitType] = wc.Fields.wait_type;
                newRow[cWaitCompleted.waitResult] = wc.Fields.wait_result;
                newRow[cWaitCompleted.opcode] = wc.Fields.opcode;
                newRow[cWaitCompleted.duration] = wc.Fields.duration;
                newRow[cWaitCompleted.signal_duration] = wc.Fields.signal_duration;
                newRow[cWaitCompleted.wait_resource] = wc.Fields.wait_resource;
                newRow[cWaitCompleted.username] = wc.Actions.username;
                newRow[cWaitCompleted.session_id] = wc.Actions.session_id;
                newRow[cWaitCompleted.server_instance_name] = wc.Actions.server_instance_name;
                newRow[cWaitCompleted.query_hash] = wc.Actions.query_hash;
                newRow[cWaitCompleted.nt_username] = wc.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = wc.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = wc.Actions.database_id;
                newRow[cWaitCompleted.client_hostname] = wc.Actions.client_hostname;
                newRow[cWaitCompleted.client_app_name] = wc.Actions.client_app_name;
                newRow[cWaitCompleted.cpu_id] = wc.Actions.cpu_id;
                newRow[cWaitCompleted.collect_cpu_cycle_time] = wc.Actions.collect_cpu_cycle_time;
                newRow[cColumnDefinition.UUID] = wc.UUID;
                newRow[cWaitCompleted.callstack] = wc.Actions.callstack;
                newRow[cWaitCompleted.attach_activity_id_xfer] = wc.Actions.attach_activity_id_xfer;
                newRow[cWaitCompleted.attach_activity_id] = wc.Actions.attach_activity_id;

                // Added only when every value was copied.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Single-event form of WaitCompleted, with the same 24 columns in the same order. The date
        /// comes from the caller, and no input table is read.
        /// </summary>
        public static DataTable WaitCompleted(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // A null result becomes an empty report via ??. Malformed JSON throws before the try.
            var wc = JsonConvert.DeserializeObject<WaitCompletedReport>(xEventJson) ?? new WaitCompletedReport();
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            wc.SQLServerName = serverConfig.SQLServerName;

            try
            {
                // Same 24 columns and order as the table overload, so tables from either form line
                // up column for column.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cWaitCompleted.waitType);
                rtnDT.Columns.Add(cWaitCompleted.waitResult);
                rtnDT.Columns.Add(cWaitCompleted.opcode);
                rtnDT.Columns.Add(cWaitCompleted.duration);
                rtnDT.Columns.Add(cWaitCompleted.signal_duration);
                rtnDT.Columns.Add(cWaitCompleted.wait_resource);
                rtnDT.Columns.Add(cWaitCompleted.username);
                rtnDT.Columns.Add(cWaitCompleted.server_principal_name);
                rtnDT.Columns.Add(cWaitCompleted.session_id);
                rtnDT.Columns.Add(cWaitCompleted.server_instance_name);
                rtnDT.Columns.Add(cWaitCompleted.query_hash);
                rtnDT.Columns.Add(cWaitCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cWaitCompleted.client_hostname);
                rtnDT.Columns.Add(cWaitCompleted.client_app_name);
                rtnDT.Columns.Add(cWaitCompleted.cpu_id);
                rtnDT.Columns.Add(cWaitCompleted.collect_cpu_cycle_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                rtnDT.Columns.Add(cWaitCompleted.callstack);
                rtnDT.Columns.Add(cWaitCompleted.attach_activity_id_xfer);
                rtnDT.Columns.Add(cWaitCompleted.attach_activity_id);
                var newRow = rtnDT.NewRow();

                // Stored as the caller passed it.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = wc.SQLServerName;
                newRow[cWaitCompleted.waitType] = wc.Fields.wait_type;
                newRow[cWaitCompleted.waitResult] = wc.Fields.wait_result;
                newRow[cWaitCompleted.opcode] = wc.Fields.opcode;
                newRow[cWaitCompleted.duration] = wc.Fields.duration;
                newRow[cWaitCompleted.signal_duration] = wc.Fields.signal_duration;
                newRow[cWaitCompleted.wait_resource] = wc.Fields.wait_resource;
                newRow[cWaitCompleted.username] = wc.Actions.username;
                newRow[cWaitCompleted.session_id] = wc.Actions.session_id;
                newRow[cWaitCompleted.server_instance_name] = wc.Actions.server_instance_name;
                newRow[cWaitCompleted.query_hash] = wc.Actions.query_hash;
                newRow[cWaitCompleted.nt_username] = wc.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = wc.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = wc.Actions.database_id;
                newRow[cWaitCompleted.client_hostname] = wc.Actions.client_hostname;
                newRow[cWaitCompleted.client_app_name] = wc.Actions.client_app_name;
                newRow[cWaitCompleted.cpu_id] = wc.Actions.cpu_id;
                newRow[cWaitCompleted.collect_cpu_cycle_time] = wc.Actions.collect_cpu_cycle_time;
                newRow[cColumnDefinition.UUID] = wc.UUID;
                // The call stack and activity ids come from Actions.
                newRow[cWaitCompleted.callstack] = wc.Actions.callstack;
                newRow[cWaitCompleted.attach_activity_id_xfer] = wc.Actions.attach_activity_id_xfer;
                newRow[cWaitCompleted.attach_activity_id] = wc.Actions.attach_activity_id;
                // A swallowed failure before this line returns the table without a row.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Same pattern as WaitCompleted, but it parses a WaitInfoReport and has no wait-result
        /// column, giving 23 columns. Names still come from cWaitCompleted, so shared fields have
        /// the same column names in both tables.
        /// </summary>
        public static DataTable WaitInfo(DataTable idt)
        {
            var rtnDT = new DataTable();
            if (!idt.HasRows()) return rtnDT;

            // Replaced on the first loop pass; it only gives wc a starting value.
            var wc = new WaitInfoReport();
            var serverConfig = new ServerConfiguration();
            var captureDate = DateTime.MinValue;
            // The last row wins: each pass replaces wc, serverConfig and captureDate. Parse
            // failures here escape the try.
            foreach (DataRow rw in idt.Rows)
            {
                serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(rw[cColumnDefinition.xEvent_Session].ToString());
                wc = JsonConvert.DeserializeObject<WaitInfoReport>(rw[cColumnDefinition.xEventjson].ToString());
                captureDate = Convert.ToDateTime(rw[cColumnDefinition.CaptureDateTime].ToString());
            }
            // Throws NullReferenceException if the last row's JSON was the literal null for either
            // object.
            wc.SQLServerName = serverConfig.SQLServerName;


            try
            {


                // 23 String columns; the string overload declares the same list in the same order.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                
                rtnDT.Columns.Add(cWaitCompleted.waitType);
                rtnDT.Columns.Add(cWaitCompleted.opcode);
                rtnDT.Columns.Add(cWaitCompleted.duration);
                rtnDT.Columns.Add(cWaitCompleted.signal_duration);
                rtnDT.Columns.Add(cWaitCompleted.wait_resource);
                rtnDT.Columns.Add(cWaitCompleted.username);
                rtnDT.Columns.Add(cWaitCompleted.server_principal_name);
                rtnDT.Columns.Add(cWaitCompleted.session_id);
                rtnDT.Columns.Add(cWaitCompleted.server_instance_name);
                rtnDT.Columns.Add(cWaitCompleted.query_hash);
                rtnDT.Columns.Add(cWaitCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cWaitCompleted.client_hostname);
                rtnDT.Columns.Add(cWaitCompleted.client_app_name);
                rtnDT.Columns.Add(cWaitCompleted.cpu_id);
                rtnDT.Columns.Add(cWaitCompleted.collect_cpu_cycle_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                rtnDT.Columns.Add(cWaitCompleted.callstack);
                rtnDT.Columns.Add(cWaitCompleted.attach_activity_id_xfer);
                rtnDT.Columns.Add(cWaitCompleted.attach_activity_id);

                var newRow = rtnDT.NewRow();

                // captureDate is the last row's parsed capture time.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = wc.SQLServerName;
                
                // Five values come from Fields and the rest from Actions.
                newRow[cWaitCompleted.waitType] = wc.Fields.wait_type;
                newRow[cWaitCompleted.opcode] = wc.Fields.opcode;
                newRow[cWaitCompleted.duration] = wc.Fields.duration;
                newRow[cWaitCompleted.signal_duration] = wc.Fields.signal_duration;
                newRow[cWaitCompleted.wait_resource] = wc.Fields.wait_resource;
                newRow[cWaitCompleted.username] = wc.Actions.username;
                newRow[cWaitCompleted.session_id] = wc.Actions.session_id;
                newRow[cWaitCompleted.server_instance_name] = wc.Actions.server_instance_name;
                newRow[cWaitCompleted.query_hash] = wc.Actions.query_hash;
                newRow[cWaitCompleted.nt_username] = wc.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = wc.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = wc.Actions.database_id;
                newRow[cWaitCompleted.client_hostname] = wc.Actions.client_hostname;
                newRow[cWaitCompleted.client_app_name] = wc.Actions.client_app_name;
                newRow[cWaitCompleted.cpu_id] = wc.Actions.cpu_id;
                newRow[cWaitCompleted.collect_cpu_cycle_time] = wc.Actions.collect_cpu_cycle_time;
                newRow[cColumnDefinition.UUID] = wc.UUID;
                newRow[cWaitCompleted.callstack] = wc.Actions.callstack;
                newRow[cWaitCompleted.attach_activity_id_xfer] = wc.Actions.attach_activity_id_xfer;
                newRow[cWaitCompleted.attach_activity_id] = wc.Actions.attach_activity_id;

                // Added only when every assignment succeeded.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Single-event form of WaitInfo with the same 23 columns. The capture date is supplied
        /// rather than parsed.
        /// </summary>
        public static DataTable WaitInfo(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // ?? covers a null result. Malformed or null JSON text throws before the try.
            var wc = JsonConvert.DeserializeObject<WaitInfoReport>(xEventJson) ?? new WaitInfoReport();
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            wc.SQLServerName = serverConfig.SQLServerName;

            try
            {


                // The column order matches the table overload exactly.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cWaitCompleted.waitType);
                rtnDT.Columns.Add(cWaitCompleted.opcode);
                rtnDT.Columns.Add(cWaitCompleted.duration);
                rtnDT.Columns.Add(cWaitCompleted.signal_duration);
                rtnDT.Columns.Add(cWaitCompleted.wait_resource);
                rtnDT.Columns.Add(cWaitCompleted.username);
                rtnDT.Columns.Add(cWaitCompleted.server_principal_name);
                rtnDT.Columns.Add(cWaitCompleted.session_id);
                rtnDT.Columns.Add(cWaitCompleted.server_instance_name);
                rtnDT.Columns.Add(cWaitCompleted.query_hash);
                rtnDT.Columns.Add(cWaitCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cWaitCompleted.client_hostname);
                rtnDT.Columns.Add(cWaitCompleted.client_app_name);
                rtnDT.Columns.Add(cWaitCompleted.cpu_id);
                rtnDT.Columns.Add(cWaitCompleted.collect_cpu_cycle_time);
                rtnDT.Columns.Add(cColumnDefinition.UUID);
                rtnDT.Columns.Add(cWaitCompleted.callstack);
                rtnDT.Columns.Add(cWaitCompleted.attach_activity_id_xfer);
                rtnDT.Columns.Add(cWaitCompleted.attach_activity_id);
                var newRow = rtnDT.NewRow();

                // Written as given.
                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = wc.SQLServerName;
                newRow[cWaitCompleted.waitType] = wc.Fields.wait_type;
                newRow[cWaitCompleted.opcode] = wc.Fields.opcode;
                newRow[cWaitCompleted.duration] = wc.Fields.duration;
                newRow[cWaitCompleted.signal_duration] = wc.Fields.signal_duration;
                newRow[cWaitCompleted.wait_resource] = wc.Fields.wait_resource;
                newRow[cWaitCompleted.username] = wc.Actions.username;
                newRow[cWaitCompleted.session_id] = wc.Actions.session_id;
                newRow[cWaitCompleted.server_instance_name] = wc.Actions.server_instance_name;
                newRow[cWaitCompleted.query_hash] = wc.Actions.query_hash;
                newRow[cWaitCompleted.nt_username] = wc.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = wc.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = wc.Actions.database_id;
                newRow[cWaitCompleted.client_hostname] = wc.Actions.client_hostname;
                newRow[cWaitCompleted.client_app_name] = wc.Actions.client_app_name;
                newRow[cWaitCompleted.cpu_id] = wc.Actions.cpu_id;
                newRow[cWaitCompleted.collect_cpu_cycle_time] = wc.Actions.collect_cpu_cycle_time;
                newRow[cColumnDefinition.UUID] = wc.UUID;
                newRow[cWaitCompleted.callstack] = wc.Actions.callstack;
                newRow[cWaitCompleted.attach_activity_id_xfer] = wc.Actions.attach_activity_id_xfer;
                newRow[cWaitCompleted.attach_activity_id] = wc.Actions.attach_activity_id;
                // If anything failed before this line, the catch returns the table with columns
                // only.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Keeps the capture date, the server name and the event JSON text in three columns. Only
        /// SQLServerName of the parsed report is read; its other properties are not copied into the
        /// row.
        /// </summary>
        public static DataTable ServerMemoryChange(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // Malformed JSON throws here, before the try. A null result is replaced by a new
            // report.
            var memoryChange = JsonConvert.DeserializeObject<TelteFen.Tools.PerfCollector.ServerMemoryChange.ServerMemoryChangeReport>(xEventJson) ?? new TelteFen.Tools.PerfCollector.ServerMemoryChange.ServerMemoryChangeReport();
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            memoryChange.SQLServerName = serverConfig.SQLServerName;

            try
            {
                // Three String columns: capture date, server name, and the JSON text.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                
                rtnDT.Columns.Add(cColumnDefinition.Prop_JSONResults);
                var newRow = rtnDT.NewRow();

                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = memoryChange.SQLServerName;
                
                // The untouched input JSON is stored, not a re-serialized copy of memoryChange.
                newRow[cColumnDefinition.Prop_JSONResults] = xEventJson;
                // The row is added last. A caught failure returns the columns with no row.
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Stores selected Actions of an additional memory grant event, plus the full event JSON.
        /// The Actions cover user names, session, database, client and SQL text, and fields that
        /// are not broken out stay available in the text.
        /// </summary>
        public static DataTable AdditionalMemoryGrant(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // ?? substitutes an empty report for a null result. Malformed JSON throws before the
            // try.
            var grant = JsonConvert.DeserializeObject<AdditionalMemoryGrantReport>(xEventJson) ?? new AdditionalMemoryGrantReport();
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            grant.SQLServerName = serverConfig.SQLServerName;

            try
            {
                // All eleven columns are String.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);

                // Names are borrowed from cWaitCompleted, so these columns share names with the
                // wait tables.
                rtnDT.Columns.Add(cWaitCompleted.username);
                rtnDT.Columns.Add(cWaitCompleted.session_id);
                rtnDT.Columns.Add(cWaitCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cWaitCompleted.client_hostname);
                rtnDT.Columns.Add(cWaitCompleted.client_app_name);
                rtnDT.Columns.Add(cWaitCompleted.sql_text);
                
                rtnDT.Columns.Add(cColumnDefinition.Prop_JSONResults);
                var newRow = rtnDT.NewRow();

                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = grant.SQLServerName;
                // Only Actions is read. If it is null, the first access throws and the catch
                // leaves a table with columns only.
                newRow[cWaitCompleted.username] = grant.Actions.username;
                newRow[cWaitCompleted.session_id] = grant.Actions.session_id;
                newRow[cWaitCompleted.nt_username] = grant.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = grant.Actions.database_name;
                newRow[cColumnDefinition.Col_Database_ID] = grant.Actions.database_id;
                newRow[cWaitCompleted.client_hostname] = grant.Actions.client_hostname;
                newRow[cWaitCompleted.client_app_name] = grant.Actions.client_app_name;
                newRow[cWaitCompleted.sql_text] = grant.Actions.sql_text;

                // The event JSON is stored as received, so values this method does not break out
                // remain in the text.
                newRow[cColumnDefinition.Prop_JSONResults] = xEventJson;
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Builds one row from a query memory grant usage event. Six grant measures come from
        /// Fields, request and client details from Actions, and the full event JSON goes last.
        /// </summary>
        public static DataTable QueryMemoryGrantUsage(string xEventJson, string sServerJson, DateTime captureDate)
        {
            var rtnDT = new DataTable();

            // ?? covers a null result. Malformed JSON throws here, before the try, straight to the
            // caller.
            var grantUsage = JsonConvert.DeserializeObject<QueryMemoryGrantUsageReport>(xEventJson) ?? new QueryMemoryGrantUsageReport();
            var serverConfig = JsonConvert.DeserializeObject<ServerConfiguration>(sServerJson) ?? new ServerConfiguration();

            grantUsage.SQLServerName = serverConfig.SQLServerName;

            try
            {
                // 23 String columns: two header columns, six from cQueryMemoryGrantUsage, fourteen
                // borrowed from cWaitCompleted and cColumnDefinition, and the JSON text.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);

                rtnDT.Columns.Add(cQueryMemoryGrantUsage.dop);
                rtnDT.Columns.Add(cQueryMemoryGrantUsage.granted_memory_kb);
                rtnDT.Columns.Add(cQueryMemoryGrantUsage.granted_percent);
                rtnDT.Columns.Add(cQueryMemoryGrantUsage.ideal_memory_kb);
                rtnDT.Columns.Add(cQueryMemoryGrantUsage.usage_percent);
                rtnDT.Columns.Add(cQueryMemoryGrantUsage.used_memory_kb);
                rtnDT.Columns.Add(cWaitCompleted.query_hash);
                rtnDT.Columns.Add(cWaitCompleted.query_plan_hash);
                rtnDT.Columns.Add(cWaitCompleted.session_id);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_ID);
                rtnDT.Columns.Add(cWaitCompleted.username);
                rtnDT.Columns.Add(cWaitCompleted.nt_username);
                rtnDT.Columns.Add(cColumnDefinition.Col_Database_Name);
                rtnDT.Columns.Add(cWaitCompleted.client_hostname);
                rtnDT.Columns.Add(cWaitCompleted.client_app_name);
                rtnDT.Columns.Add(cWaitCompleted.server_instance_name);
                rtnDT.Columns.Add(cWaitCompleted.request_id);
                rtnDT.Columns.Add(cWaitCompleted.plan_handle);
                rtnDT.Columns.Add(cWaitCompleted.sql_text);
                rtnDT.Columns.Add(cWaitCompleted.collect_system_time);

                rtnDT.Columns.Add(cColumnDefinition.Prop_JSONResults);
                var newRow = rtnDT.NewRow();

                newRow[cColumnDefinition.CaptureDateTime] = captureDate;
                newRow[cColumnDefinition.SQLServerName] = grantUsage.SQLServerName;
                // These values are copied as given. granted_percent and usage_percent are read
                // from the event, not computed from the kilobyte columns.
                newRow[cQueryMemoryGrantUsage.dop] = grantUsage.Fields.dop;
                newRow[cQueryMemoryGrantUsage.granted_memory_kb] = grantUsage.Fields.granted_memory_kb;
                newRow[cQueryMemoryGrantUsage.granted_percent] = grantUsage.Fields.granted_percent;
                newRow[cQueryMemoryGrantUsage.ideal_memory_kb] = grantUsage.Fields.ideal_memory_kb;
                newRow[cQueryMemoryGrantUsage.usage_percent] = grantUsage.Fields.usage_percent;
                newRow[cQueryMemoryGrantUsage.used_memory_kb] = grantUsage.Fields.used_memory_kb;
                // Actions supplies the remaining columns. A null Actions throws here, and the row
                // is discarded.
                newRow[cWaitCompleted.query_hash] = grantUsage.Actions.query_hash;
                newRow[cWaitCompleted.query_plan_hash] = grantUsage.Actions.query_plan_hash;
                newRow[cWaitCompleted.session_id] = grantUsage.Actions.session_id;
                newRow[cColumnDefinition.Col_Database_ID] = grantUsage.Actions.database_id;
                newRow[cWaitCompleted.username] = grantUsage.Actions.username;
                newRow[cWaitCompleted.nt_username] = grantUsage.Actions.nt_username;
                newRow[cColumnDefinition.Col_Database_Name] = grantUsage.Actions.database_name;
                newRow[cWaitCompleted.client_hostname] = grantUsage.Actions.client_hostname;
                newRow[cWaitCompleted.client_app_name] = grantUsage.Actions.client_app_name;
                newRow[cWaitCompleted.server_instance_name] = grantUsage.Actions.server_instance_name;
                newRow[cWaitCompleted.request_id] = grantUsage.Actions.request_id;
                newRow[cWaitCompleted.plan_handle] = grantUsage.Actions.plan_handle;
                newRow[cWaitCompleted.sql_text] = grantUsage.Actions.sql_text;
                newRow[cWaitCompleted.collect_system_time] = grantUsage.Actions.collect_system_time;

                // The full event JSON goes in the final column, after every broken-out value.
                newRow[cColumnDefinition.Prop_JSONResults] = xEventJson;
                rtnDT.Rows.Add(newRow);
            }
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Head table of a deadlock set: one row with the linker, capture date, server name and the
        /// xEvent text. deadlockRpt is only checked for null, so the stored report text is exactly
        /// what the caller passes as xEvent.
        /// </summary>
        public static DataTable XMLDeadlockReport(TelteFen.Tools.PerfCollector.DeadlockReport_FromXML.DeadlockRptFromXML deadlockRpt, ServerConfiguration s, DateTime CaptureDate, string linker, string xEvent)
        {
            
            var rtnDT = new DataTable();
            // A null report returns a table with no columns and no row, whatever xEvent holds.
            if (deadlockRpt == null) return rtnDT; 

            try
            {
                //*Key to join all Deadlock datasets together  
                rtnDT.Columns.Add(cColumnDefinition.LinkerColumn_XMLDeadlockReport);
                // The columns after the linker hold the capture time, server name and report text,
                // all as String.
                rtnDT.Columns.Add(cColumnDefinition.CaptureDateTime);
                rtnDT.Columns.Add(cColumnDefinition.SQLServerName);
                rtnDT.Columns.Add(cXMLDeadlockReport.XMLDeadlockReport);

                // The row is detached until Rows.Add, so a failure below leaves the table without
                // a row.
                var rw = rtnDT.NewRow();

                rw[cColumnDefinition.LinkerColumn_XMLDeadlockReport] = linker;
                rw[cColumnDefinition.CaptureDateTime] = CaptureDate;
                // A null s throws here, and the catch returns the four columns and no row.
                rw[cColumnDefinition.SQLServerName] = s.SQLServerName;
                rw[cXMLDeadlockReport.XMLDeadlockReport] = xEvent;
                
                rtnDT.Rows.Add(rw);
            }

            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Produces one row per process in the deadlock's process list, each tagged with the same
        /// linker so it joins to the head, resource and victim tables. A two-process deadlock gives
        /// two rows.
        /// </summary>
        public static DataTable XMLDeadlockReport_Process(TelteFen.Tools.PerfCollector.DeadlockReport_FromXML.DeadlockRptFromXML deadlockRpt, string linker)
        {
            var rtnDT = new DataTable();
            // Only the report is null-checked; nulls deeper in the report are handled by the
            // catch.
            if (deadlockRpt == null) return rtnDT;

            try
            {
                //*Various Client/Server details collected within 1 dead lock event
                rtnDT.Columns.Add(cColumnDefinition.LinkerColumn_XMLDeadlockReport);
                // 34 String columns: the linker plus 33 process attributes, in alphabetical order
                // of their source names.
                rtnDT.Columns.Add(cXMLDeadlockReport.clientapp);
                rtnDT.Columns.Add(cXMLDeadlockReport.clientoption1);
                rtnDT.Columns.Add(cXMLDeadlockReport.clientoption2);
                rtnDT.Columns.Add(cXMLDeadlockReport.currentdb);
                rtnDT.Columns.Add(cXMLDeadlockReport.currentdbname);
                rtnDT.Columns.Add(cXMLDeadlockReport.ecid);
                rtnDT.Columns.Add(cXMLDeadlockReport.hostname);
                rtnDT.Columns.Add(cXMLDeadlockReport.hostpid);
                rtnDT.Columns.Add(cXMLDeadlockReport.id);
                rtnDT.Columns.Add(cXMLDeadlockReport.inputbuf);
                rtnDT.Columns.Add(cXMLDeadlockReport.isolationlevel);
                rtnDT.Columns.Add(cXMLDeadlockReport.kpid);
                rtnDT.Columns.Add(cXMLDeadlockReport.lastattention);
                rtnDT.Columns.Add(cXMLDeadlockReport.lastbatchcompleted);
                rtnDT.Columns.Add(cXMLDeadlockReport.lastbatchstarted);
                rtnDT.Columns.Add(cXMLDeadlockReport.lasttranstarted);
                rtnDT.Columns.Add(cXMLDeadlockReport.lockMode);
                rtnDT.Columns.Add(cXMLDeadlockReport.lockTimeout);
                rtnDT.Columns.Add(cXMLDeadlockReport.loginname);
                rtnDT.Columns.Add(cXMLDeadlockReport.logused);
                rtnDT.Columns.Add(cXMLDeadlockReport.ownerId);
                rtnDT.Columns.Add(cXMLDeadlockReport.priority);
                rtnDT.Columns.Add(cXMLDeadlockReport.sbid);
                rtnDT.Columns.Add(cXMLDeadlockReport.schedulerid);
                rtnDT.Columns.Add(cXMLDeadlockReport.spid);
                rtnDT.Columns.Add(cXMLDeadlockReport.status);
                rtnDT.Columns.Add(cXMLDeadlockReport.taskpriority);
                rtnDT.Columns.Add(cXMLDeadlockReport.trancount);
                rtnDT.Columns.Add(cXMLDeadlockReport.transactionname);
                rtnDT.Columns.Add(cXMLDeadlockReport.waitresource);
                rtnDT.Columns.Add(cXMLDeadlockReport.waittime);
                rtnDT.Columns.Add(cXMLDeadlockReport.xactid);
                rtnDT.Columns.Add(cXMLDeadlockReport.XDES);

                // A null processlist or process throws at once, leaving columns and no rows. A
                // failure partway, say on the third process, keeps the two rows already added,
                // because each row is added at the end of its own pass.
                foreach (var v in deadlockRpt.deadlock.processlist.process)
                {
                    // A fresh row per process, so no values carry over between processes.
                    var rw = rtnDT.NewRow();

                    rw[cColumnDefinition.LinkerColumn_XMLDeadlockReport] = linker;
                    rw[cXMLDeadlockReport.clientapp] = v.clientapp;
                    rw[cXMLDeadlockReport.clientoption1] = v.clientoption1;
                    rw[cXMLDeadlockReport.clientoption2] = v.clientoption2;
                    rw[cXMLDeadlockReport.currentdb] = v.currentdb;
                    rw[cXMLDeadlockReport.currentdbname] = v.currentdbname;
                    rw[cXMLDeadlockReport.ecid] = v.ecid;
                    rw[cXMLDeadlockReport.hostname] = v.hostname;
                    rw[cXMLDeadlockReport.hostpid] = v.hostpid;
                    rw[cXMLDeadlockReport.id] = v.id;
                    rw[cXMLDeadlockReport.inputbuf] = v.inputbuf;
                    rw[cXMLDeadlockReport.isolationlevel] = v.isolationlevel;
                    rw[cXMLDeadlockReport.kpid] = v.kpid;
                    rw[cXMLDeadlockReport.lastattention] = v.lastattention;
                    rw[cXMLDeadlockReport.lastbatchcompleted] = v.lastbatchcompleted;
                    rw[cXMLDeadlockReport.lastbatchstarted] = v.lastbatchstarted;
                    rw[cXMLDeadlockReport.lasttranstarted] = v.lasttranstarted;
                    rw[cXMLDeadlockReport.lockMode] = v.lockMode;
                    rw[cXMLDeadlockReport.lockTimeout] = v.lockTimeout;
                    rw[cXMLDeadlockReport.loginname] = v.loginname;
                    rw[cXMLDeadlockReport.logused] = v.logused;
                    rw[cXMLDeadlockReport.ownerId] = v.ownerId;
                    rw[cXMLDeadlockReport.priority] = v.priority;
                    rw[cXMLDeadlockReport.sbid] = v.sbid;
                    rw[cXMLDeadlockReport.schedulerid] = v.schedulerid;
                    rw[cXMLDeadlockReport.spid] = v.spid;
                    rw[cXMLDeadlockReport.status] = v.status;
                    rw[cXMLDeadlockReport.taskpriority] = v.taskpriority;
                    rw[cXMLDeadlockReport.trancount] = v.trancount;
                    rw[cXMLDeadlockReport.transactionname] = v.transactionname;
                    rw[cXMLDeadlockReport.waitresource] = v.waitresource;
                    rw[cXMLDeadlockReport.waittime] = v.waittime;
                    rw[cXMLDeadlockReport.xactid] = v.xactid;
                    rw[cXMLDeadlockReport.XDES] = v.XDES;

                    // Each process row joins the table as soon as it is filled, before the next
                    // process is read.
                    rtnDT.Rows.Add(rw);
                }
            }
                
            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Lists the locked resources of one deadlock, one row per lock. A LockType column marks
        /// whether each row came from the RID lock list or the key lock list. Every row carries the
        /// linker for joining to the other deadlock tables.
        /// </summary>
        public static DataTable XMLDeadlockReport_ResourceList(TelteFen.Tools.PerfCollector.DeadlockReport_FromXML.DeadlockRptFromXML deadlockRpt, string linker)
        {
            var rtnDT = new DataTable();
            if (deadlockRpt == null) return rtnDT;

            try
            {
                //*Various Resources that were locks to causing deadlock
                rtnDT.Columns.Add(cColumnDefinition.LinkerColumn_XMLDeadlockReport);
                // LockType holds one of two constants from cXMLDeadlockReport, written below,
                // rather than a value taken from the report.
                rtnDT.Columns.Add(cXMLDeadlockReport.LockType);
                rtnDT.Columns.Add(cXMLDeadlockReport.associatedObjectId);
                rtnDT.Columns.Add(cXMLDeadlockReport.dbid);
                rtnDT.Columns.Add(cXMLDeadlockReport.fileid);
                rtnDT.Columns.Add(cXMLDeadlockReport.id);
                rtnDT.Columns.Add(cXMLDeadlockReport.mode);
                rtnDT.Columns.Add(cXMLDeadlockReport.objectname);
                rtnDT.Columns.Add(cXMLDeadlockReport.ownerID);
                rtnDT.Columns.Add(cXMLDeadlockReport.ownerMode);
                rtnDT.Columns.Add(cXMLDeadlockReport.pageid);
                rtnDT.Columns.Add(cXMLDeadlockReport.waiterID);
                rtnDT.Columns.Add(cXMLDeadlockReport.waiterMode);
                rtnDT.Columns.Add(cXMLDeadlockReport.waiterRequestType);

                // RID locks are added first. If this list is null, foreach throws and the catch
                // returns, so the key lock loop never runs even if key locks exist.
                foreach (var v in deadlockRpt.deadlock.resourcelist.ridlock)
                {
                    var rw = rtnDT.NewRow();

                    rw[cColumnDefinition.LinkerColumn_XMLDeadlockReport] = linker;
                    // The ridlock constant tags the row's origin, and the lock's own fields
                    // follow.
                    rw[cXMLDeadlockReport.LockType] = cXMLDeadlockReport.ridlock;
                    rw[cXMLDeadlockReport.associatedObjectId] = v.associatedObjectId;
                    rw[cXMLDeadlockReport.dbid] = v.dbid;
                    rw[cXMLDeadlockReport.fileid] = v.fileid;
                    rw[cXMLDeadlockReport.id] = v.id;
                    rw[cXMLDeadlockReport.mode] = v.mode;
                    rw[cXMLDeadlockReport.objectname] = v.objectname;
                    // Only ownerlist.owner and waiterlist.waiter are read, so each lock row
                    // records one owner and one waiter. A null ownerlist or waiterlist stops the
                    // method here and keeps the rows added earlier.
                    rw[cXMLDeadlockReport.ownerID] = v.ownerlist.owner.id;
                    rw[cXMLDeadlockReport.ownerMode] = v.ownerlist.owner.mode;
                    rw[cXMLDeadlockReport.pageid] = v.pageid;
                    rw[cXMLDeadlockReport.waiterID] = v.waiterlist.waiter.id;
                    rw[cXMLDeadlockReport.waiterMode] = v.waiterlist.waiter.mode;
                    rw[cXMLDeadlockReport.waiterRequestType] = v.waiterlist.waiter.requestType;
                    
                    rtnDT.Rows.Add(rw);
                }

                // Key lock rows follow all RID lock rows in the table. With two RID locks and one
                // key lock, rows 1 and 2 are RID rows and row 3 is the key lock row.
                foreach (var v in deadlockRpt.deadlock.resourcelist.keylock)
                {
                    var rw = rtnDT.NewRow();

                    rw[cColumnDefinition.LinkerColumn_XMLDeadlockReport] = linker;
                    // Same column mapping as the RID loop, with the keylock constant in LockType.
                    rw[cXMLDeadlockReport.LockType] = cXMLDeadlockReport.keylock;
                    rw[cXMLDeadlockReport.associatedObjectId] = v.associatedObjectId;
                    rw[cXMLDeadlockReport.dbid] = v.dbid;
                    rw[cXMLDeadlockReport.fileid] = v.fileid;
                    rw[cXMLDeadlockReport.id] = v.id;
                    rw[cXMLDeadlockReport.mode] = v.mode;
                    rw[cXMLDeadlockReport.objectname] = v.objectname;
                    rw[cXMLDeadlockReport.ownerID] = v.ownerlist.owner.id;
                    rw[cXMLDeadlockReport.ownerMode] = v.ownerlist.owner.mode;
                    rw[cXMLDeadlockReport.pageid] = v.pageid;
                    rw[cXMLDeadlockReport.waiterID] = v.waiterlist.waiter.id;
                    rw[cXMLDeadlockReport.waiterMode] = v.waiterlist.waiter.mode;
                    rw[cXMLDeadlockReport.waiterRequestType] = v.waiterlist.waiter.requestType;

                    // Each key lock row is added as soon as it is filled, so a later failure keeps
                    // it.
                    rtnDT.Rows.Add(rw);

                }
            }

            catch (Exception ex) { }

            return rtnDT;
        }
        /// <summary>
        /// Records the deadlock victim's process id together with the linker, in a table of at most
        /// one row.
        /// </summary>
        public static DataTable XMLDeadlockReport_Victims(TelteFen.Tools.PerfCollector.DeadlockReport_FromXML.DeadlockRptFromXML deadlockRpt, string linker)
        {
            var rtnDT = new DataTable();
            if (deadlockRpt == null) return rtnDT;

            try
            {
                //* ProcessID that were victims of deadlock
                rtnDT.Columns.Add(cColumnDefinition.LinkerColumn_XMLDeadlockReport);
                // Two String columns: the linker and the victim process id.
                rtnDT.Columns.Add(cXMLDeadlockReport.VictimProcessID);


                var rw = rtnDT.NewRow();

                rw[cColumnDefinition.LinkerColumn_XMLDeadlockReport] = linker;
                // Only victimlist.victimProcess is read, so one victim id is recorded per report.
                // A null link in deadlock.victimlist.victimProcess throws, the catch returns, and
                // the table keeps its two columns without a row.
                rw[cXMLDeadlockReport.VictimProcessID] = deadlockRpt.deadlock.victimlist.victimProcess.id;

                rtnDT.Rows.Add(rw);
            }

            catch (Exception ex) { }

            return rtnDT;
        }
    }




}
