/*
 * Column names are kept as string constants, grouped into static classes. Each value comes from
 * nameof on its own identifier, so renaming a constant renames the column text as well. Because
 * const values are copied into calling assemblies at compile time, code in another assembly keeps
 * the old text until it is rebuilt. A name such as client_app_name is declared again in each class
 * that uses it. Those declarations are separate members that only share their text, so changing
 * one leaves the others as they were.
 */
namespace TelteFen.Tools.PerfCollector
{
    // Column names of the tables that Process_xEventObj builds. Each constant holds its own
    // identifier as its text, so no table gets two columns of one name.
    public static class cBlkProcRptFromXML
    {
        /// <summary>
        /// Every Blking_ name has a Blked_ twin with the same suffix in cBlkedProcRptFromXML, so
        /// both sets of values can sit in one table without two columns sharing a name.
        /// Blked_MonitorLoop is declared here, beside the Blking_ names, not in the Blked_ class.
        /// So are four unprefixed names: index_id, lock_mode, resource_owner_type and
        /// transaction_id. Code that needs the monitor-loop column must take it from this class.
        /// </summary>
        public const string Blked_MonitorLoop = nameof(Blked_MonitorLoop),
            Blking_ClientApp = nameof(Blking_ClientApp), Blking_ClientOption1 = nameof(Blking_ClientOption1),
            Blking_ClientOption2 = nameof(Blking_ClientOption2), Blking_CurrentDB = nameof(Blking_CurrentDB),
            Blking_CurrentDBName = nameof(Blking_CurrentDBName), Blking_ECID = nameof(Blking_ECID),
            Blking_HostName = nameof(Blking_HostName), Blking_HostPID = nameof(Blking_HostPID),
            Blking_InputBuf = nameof(Blking_InputBuf), Blking_IsolationLevel = nameof(Blking_IsolationLevel),
            Blking_KPID = nameof(Blking_KPID), Blking_LastAttention = nameof(Blking_LastAttention),
            Blking_LastBatchCompleted = nameof(Blking_LastBatchCompleted),
            Blking_LastBatchStarted = nameof(Blking_LastBatchStarted),
            Blking_LastTranStarted = nameof(Blking_LastTranStarted),
            Blking_LockMode = nameof(Blking_LockMode), Blking_LockTimeout = nameof(Blking_LockTimeout),
            Blking_LoginName = nameof(Blking_LoginName), Blking_LogUsed = nameof(Blking_LogUsed),
            Blking_OwnerID = nameof(Blking_OwnerID), Blking_Priority = nameof(Blking_Priority),
            Blking_ProcID = nameof(Blking_ProcID), Blking_SBID = nameof(Blking_SBID),
            Blking_SchedulerId = nameof(Blking_SchedulerId), Blking_SPID = nameof(Blking_SPID),
            Blking_Status = nameof(Blking_Status), Blking_TaskPriority = nameof(Blking_TaskPriority),
            Blking_TranCount = nameof(Blking_TranCount),
            Blking_TransactionName = nameof(Blking_TransactionName),
            Blking_WaitResource = nameof(Blking_WaitResource), Blking_WaitTime = nameof(Blking_WaitTime),
            Blking_XactId = nameof(Blking_XactId), Blking_XDES = nameof(Blking_XDES),
            index_id = nameof(index_id), lock_mode = nameof(lock_mode),
            resource_owner_type = nameof(resource_owner_type), transaction_id = nameof(transaction_id);
    }

    /// <summary>
    /// This is the blocked-side counterpart of cBlkProcRptFromXML. The suffix sets of the two
    /// classes match one for one, so adding a column on one side keeps the lists aligned only if
    /// its twin is added on the other.
    /// </summary>
    public static class cBlkedProcRptFromXML
    {
        /// <summary>
        /// Suffixes spell the ReportProcess attribute names in PascalCase, with abbreviations in
        /// capitals. For example, lastbatchcompleted becomes Blked_LastBatchCompleted, spid becomes
        /// Blked_SPID and ownerId becomes Blked_OwnerID, so the text never equals a JSON attribute
        /// name.
        /// </summary>
        public const string Blked_ClientApp = nameof(Blked_ClientApp),
            Blked_ClientOption1 = nameof(Blked_ClientOption1),
            Blked_ClientOption2 = nameof(Blked_ClientOption2), Blked_CurrentDB = nameof(Blked_CurrentDB),
            Blked_CurrentDBName = nameof(Blked_CurrentDBName), Blked_ECID = nameof(Blked_ECID),
            Blked_HostName = nameof(Blked_HostName), Blked_HostPID = nameof(Blked_HostPID),
            Blked_InputBuf = nameof(Blked_InputBuf), Blked_IsolationLevel = nameof(Blked_IsolationLevel),
            Blked_KPID = nameof(Blked_KPID), Blked_LastAttention = nameof(Blked_LastAttention),
            Blked_LastBatchCompleted = nameof(Blked_LastBatchCompleted),
            Blked_LastBatchStarted = nameof(Blked_LastBatchStarted),
            Blked_LastTranStarted = nameof(Blked_LastTranStarted), Blked_LockMode = nameof(Blked_LockMode),
            Blked_LockTimeout = nameof(Blked_LockTimeout), Blked_LoginName = nameof(Blked_LoginName),
            Blked_LogUsed = nameof(Blked_LogUsed), Blked_OwnerID = nameof(Blked_OwnerID),
            Blked_Priority = nameof(Blked_Priority), Blked_ProcID = nameof(Blked_ProcID),
            Blked_SBID = nameof(Blked_SBID), Blked_SchedulerId = nameof(Blked_SchedulerId),
            Blked_SPID = nameof(Blked_SPID), Blked_Status = nameof(Blked_Status),
            Blked_TaskPriority = nameof(Blked_TaskPriority), Blked_TranCount = nameof(Blked_TranCount),
            Blked_TransactionName = nameof(Blked_TransactionName),
            Blked_WaitResource = nameof(Blked_WaitResource), Blked_WaitTime = nameof(Blked_WaitTime),
            Blked_XactId = nameof(Blked_XactId), Blked_XDES = nameof(Blked_XDES);
    }

    /// <summary>
    /// Shared column names are mixed here with two fixed texts, Unsupported and the RPCCompleted
    /// error message, which are values written into data rather than column names.
    /// </summary>
    public static class cColumnDefinition
    {
        // The marker that AlwayOnHealth and SystemHealth keep when no row gives a payload.
        public const string Unsupported = "Unsupported";
        // The message that the row-based RPCCompleted puts before the server name.
        public const string error_MetricRPCCompleted = "RPCCompleted metric failed for server ";
        /// <summary>
        /// Col_Database_ID and Col_Database_Name carry a Col_ prefix, so their text differs from
        /// the database_id and database_name properties of XEventActions. UUID and SQLServerName,
        /// by contrast, match XEventReport property names letter for letter.
        /// </summary>
        public const string CaptureDateTime = nameof(CaptureDateTime),
            Col_Database_ID = nameof(Col_Database_ID), Col_Database_Name = nameof(Col_Database_Name),
            LinkerColumn_XMLDeadlockReport = nameof(LinkerColumn_XMLDeadlockReport),
            Prop_JSONResults = nameof(Prop_JSONResults), Prop_XMLResults = nameof(Prop_XMLResults),
            SQLServerName = nameof(SQLServerName), UUID = nameof(UUID),
            xEvent_Session = nameof(xEvent_Session), xEventjson = nameof(xEventjson);
    }

    public static class cErrorReported
    {
        /// <summary>
        /// Every name here except errorNumber has an XEventFields or XEventActions property with
        /// the same spelling. The field is spelled error_number, so finding columns by field name
        /// would miss only that one.
        /// </summary>
        public const string category = nameof(category), client_app_name = nameof(client_app_name),
            client_hostname = nameof(client_hostname),
            collect_cpu_cycle_time = nameof(collect_cpu_cycle_time), cpu_id = nameof(cpu_id),
            destination = nameof(destination), errorNumber = nameof(errorNumber),
            is_intercepted = nameof(is_intercepted), message = nameof(message),
            nt_username = nameof(nt_username), plan_handle = nameof(plan_handle),
            request_id = nameof(request_id), server_instance_name = nameof(server_instance_name),
            server_principal_sid = nameof(server_principal_sid), session_id = nameof(session_id),
            severity = nameof(severity), state = nameof(state), task_time = nameof(task_time),
            user_defined = nameof(user_defined), username = nameof(username);
    }

    /// <summary>
    /// Snake_case names copied from the action names, such as client_hostname and session_id, sit
    /// beside camelCase names for the counters.
    /// </summary>
    public static class cFailingQueries
    {
        /// <summary>
        /// cpuTime, logicalReads, physicalReads, pageServerReads and errorNumber differ from the
        /// field spellings cpu_time, logical_reads, physical_reads, page_server_reads and
        /// error_number. batch_text, result, spills, writes and duration keep the field spellings.
        /// </summary>
        public const string batch_text = nameof(batch_text), client_app_name = nameof(client_app_name),
            client_hostname = nameof(client_hostname), collect_system_time = nameof(collect_system_time),
            cpu_id = nameof(cpu_id), cpuTime = nameof(cpuTime), duration = nameof(duration),
            errorNumber = nameof(errorNumber), logicalReads = nameof(logicalReads),
            message = nameof(message), nt_username = nameof(nt_username),
            pageServerReads = nameof(pageServerReads), physicalReads = nameof(physicalReads),
            plan_handle = nameof(plan_handle), request_id = nameof(request_id), result = nameof(result),
            server_instance_name = nameof(server_instance_name),
            server_principal_sid = nameof(server_principal_sid), session_id = nameof(session_id),
            spills = nameof(spills), sql_text = nameof(sql_text), task_time = nameof(task_time),
            username = nameof(username), writes = nameof(writes);
    }

    /// <summary>
    /// Memory-grant columns are the one group here whose text matches the event JSON in full.
    /// </summary>
    public static class cQueryMemoryGrantUsage
    {
        /// <summary>
        /// The six names are exactly the XEventFields property names. Both granted_percent and
        /// usage_percent are decimal there, so these two columns carry fractional values while the
        /// other four carry whole numbers.
        /// </summary>
        public const string dop = nameof(dop), granted_memory_kb = nameof(granted_memory_kb),
            granted_percent = nameof(granted_percent), ideal_memory_kb = nameof(ideal_memory_kb),
            usage_percent = nameof(usage_percent), used_memory_kb = nameof(used_memory_kb);
    }

    /// <summary>
    /// Compared with cSQLBatchCompleted, this class adds connection_reset_option, data_stream,
    /// object_name, output_parameters, row_count and statement, and it has no batch_text or spills.
    /// </summary>
    public static class cRPCCompleted
    {
        /// <summary>
        /// query_hash and query_plan_hash keep their action spellings. In XEventActions those two
        /// values are unsigned 64-bit, so whatever stores these columns has to hold values above
        /// long.MaxValue.
        /// </summary>
        public const string client_app_name = nameof(client_app_name),
            client_hostname = nameof(client_hostname), collect_system_time = nameof(collect_system_time),
            connection_reset_option = nameof(connection_reset_option), cpu_id = nameof(cpu_id),
            cpuTime = nameof(cpuTime), data_stream = nameof(data_stream), duration = nameof(duration),
            logicalReads = nameof(logicalReads), nt_username = nameof(nt_username),
            object_name = nameof(object_name), output_parameters = nameof(output_parameters),
            pageServerReads = nameof(pageServerReads), physicalReads = nameof(physicalReads),
            plan_handle = nameof(plan_handle), query_hash = nameof(query_hash),
            query_plan_hash = nameof(query_plan_hash), request_id = nameof(request_id),
            result = nameof(result), row_count = nameof(row_count),
            server_instance_name = nameof(server_instance_name),
            server_principal_sid = nameof(server_principal_sid), session_id = nameof(session_id),
            session_resource_group_id = nameof(session_resource_group_id),
            session_resource_pool_id = nameof(session_resource_pool_id), statement = nameof(statement),
            task_time = nameof(task_time), username = nameof(username), writes = nameof(writes);
    }

    /// <summary>
    /// This class holds every name of cSQLStatementCompleted plus Name, nestLevel, object_name,
    /// objectID, objectType and psourceDatabase_id.
    /// </summary>
    public static class cSPStatementCompleted
    {
        /// <summary>
        /// Name matches XEventReport.Name and object_name matches its field. nestLevel, objectID,
        /// objectType and psourceDatabase_id differ from the field spellings nest_level, object_id,
        /// object_type and source_database_id.
        /// </summary>
        public const string client_app_name = nameof(client_app_name),
            client_hostname = nameof(client_hostname), collect_system_time = nameof(collect_system_time),
            cpu_id = nameof(cpu_id), cpuTime = nameof(cpuTime), duration = nameof(duration),
            lastRowCount = nameof(lastRowCount), lineNumber = nameof(lineNumber),
            logicalReads = nameof(logicalReads), Name = nameof(Name), nestLevel = nameof(nestLevel),
            nt_username = nameof(nt_username), object_name = nameof(object_name),
            objectID = nameof(objectID), objectType = nameof(objectType), offset = nameof(offset),
            offset_end = nameof(offset_end), pageServerReads = nameof(pageServerReads),
            parameterized_plan_handle = nameof(parameterized_plan_handle),
            physicalReads = nameof(physicalReads), plan_handle = nameof(plan_handle),
            psourceDatabase_id = nameof(psourceDatabase_id), query_hash = nameof(query_hash),
            query_plan_hash = nameof(query_plan_hash), request_id = nameof(request_id),
            row_count = nameof(row_count), server_instance_name = nameof(server_instance_name),
            server_principal_sid = nameof(server_principal_sid), session_id = nameof(session_id),
            session_resource_group_id = nameof(session_resource_group_id),
            session_resource_pool_id = nameof(session_resource_pool_id), spills = nameof(spills),
            sql_text = nameof(sql_text), statement = nameof(statement), task_time = nameof(task_time),
            username = nameof(username), writes = nameof(writes);
    }

    /// <summary>
    /// Batch-level counters use the same camelCase spellings as cRPCCompleted, so a column shared
    /// by the two classes has one text in both.
    /// </summary>
    public static class cSQLBatchCompleted
    {
        /// <summary>
        /// batch_text, result, spills and writes keep the XEventFields spellings. cpuTime,
        /// logicalReads, physicalReads and pageServerReads do not, so a column cannot be found from
        /// the field name alone.
        /// </summary>
        public const string batch_text = nameof(batch_text), client_app_name = nameof(client_app_name),
            client_hostname = nameof(client_hostname), collect_system_time = nameof(collect_system_time),
            cpu_id = nameof(cpu_id), cpuTime = nameof(cpuTime), duration = nameof(duration),
            logicalReads = nameof(logicalReads), nt_username = nameof(nt_username),
            pageServerReads = nameof(pageServerReads), physicalReads = nameof(physicalReads),
            plan_handle = nameof(plan_handle), query_hash = nameof(query_hash),
            query_plan_hash = nameof(query_plan_hash), request_id = nameof(request_id),
            result = nameof(result), server_instance_name = nameof(server_instance_name),
            server_principal_sid = nameof(server_principal_sid), session_id = nameof(session_id),
            session_resource_group_id = nameof(session_resource_group_id),
            session_resource_pool_id = nameof(session_resource_pool_id), spills = nameof(spills),
            task_time = nameof(task_time), username = nameof(username), writes = nameof(writes);
    }

    /// <summary>
    /// Statement-level columns match cSPStatementCompleted less its object and nesting names.
    /// Adding a name to one of the two classes does not add it to the other.
    /// </summary>
    public static class cSQLStatementCompleted
    {
        /// <summary>
        /// lastRowCount and lineNumber are camelCase forms of last_row_count and line_number, while
        /// offset, offset_end, row_count and statement keep the field spellings.
        /// </summary>
        public const string client_app_name = nameof(client_app_name),
            client_hostname = nameof(client_hostname), collect_system_time = nameof(collect_system_time),
            cpu_id = nameof(cpu_id), cpuTime = nameof(cpuTime), duration = nameof(duration),
            lastRowCount = nameof(lastRowCount), lineNumber = nameof(lineNumber),
            logicalReads = nameof(logicalReads), nt_username = nameof(nt_username), offset = nameof(offset),
            offset_end = nameof(offset_end), pageServerReads = nameof(pageServerReads),
            parameterized_plan_handle = nameof(parameterized_plan_handle),
            physicalReads = nameof(physicalReads), plan_handle = nameof(plan_handle),
            query_hash = nameof(query_hash), query_plan_hash = nameof(query_plan_hash),
            request_id = nameof(request_id), row_count = nameof(row_count),
            server_instance_name = nameof(server_instance_name),
            server_principal_sid = nameof(server_principal_sid), session_id = nameof(session_id),
            session_resource_group_id = nameof(session_resource_group_id),
            session_resource_pool_id = nameof(session_resource_pool_id), spills = nameof(spills),
            sql_text = nameof(sql_text), statement = nameof(statement), task_time = nameof(task_time),
            username = nameof(username), writes = nameof(writes);
    }

    /// <summary>
    /// Wait-event names mix the two spellings: waitResult and waitType are camelCase, yet
    /// wait_resource keeps its field spelling.
    /// </summary>
    public static class cWaitCompleted
    {
        /// <summary>
        /// signal_duration, opcode and duration match XEventFields. callstack, attach_activity_id,
        /// attach_activity_id_xfer and collect_cpu_cycle_time match XEventActions.
        /// </summary>
        public const string attach_activity_id = nameof(attach_activity_id),
            attach_activity_id_xfer = nameof(attach_activity_id_xfer), callstack = nameof(callstack),
            client_app_name = nameof(client_app_name), client_hostname = nameof(client_hostname),
            collect_cpu_cycle_time = nameof(collect_cpu_cycle_time),
            collect_system_time = nameof(collect_system_time), cpu_id = nameof(cpu_id),
            duration = nameof(duration), nt_username = nameof(nt_username), opcode = nameof(opcode),
            plan_handle = nameof(plan_handle), query_hash = nameof(query_hash),
            query_plan_hash = nameof(query_plan_hash), request_id = nameof(request_id),
            server_instance_name = nameof(server_instance_name),
            server_principal_name = nameof(server_principal_name), session_id = nameof(session_id),
            signal_duration = nameof(signal_duration), sql_text = nameof(sql_text),
            username = nameof(username), wait_resource = nameof(wait_resource),
            waitResult = nameof(waitResult), waitType = nameof(waitType);
    }

    /// <summary>
    /// Deadlock columns are mostly the lower-case attribute names of ReportProcess and
    /// LockResource, with keylock and ridlock named like the ResourceList lists.
    /// </summary>
    public static class cXMLDeadlockReport
    {
        /// <summary>
        /// ownerMode, waiterID, waiterMode and waiterRequestType join an owner or waiter prefix to
        /// the mode, id and requestType of LockProcess. ownerID and ownerId differ only in letter
        /// case, so any comparison of column names that ignores case treats them as one name.
        /// </summary>
        public const string associatedObjectId = nameof(associatedObjectId), clientapp = nameof(clientapp),
            clientoption1 = nameof(clientoption1), clientoption2 = nameof(clientoption2),
            currentdb = nameof(currentdb), currentdbname = nameof(currentdbname), dbid = nameof(dbid),
            ecid = nameof(ecid), fileid = nameof(fileid), hostname = nameof(hostname),
            hostpid = nameof(hostpid), id = nameof(id), inputbuf = nameof(inputbuf),
            isolationlevel = nameof(isolationlevel), keylock = nameof(keylock), kpid = nameof(kpid),
            lastattention = nameof(lastattention), lastbatchcompleted = nameof(lastbatchcompleted),
            lastbatchstarted = nameof(lastbatchstarted), lasttranstarted = nameof(lasttranstarted),
            lockMode = nameof(lockMode), lockTimeout = nameof(lockTimeout), LockType = nameof(LockType),
            loginname = nameof(loginname), logused = nameof(logused), mode = nameof(mode),
            objectname = nameof(objectname), ownerID = nameof(ownerID), ownerId = nameof(ownerId),
            ownerMode = nameof(ownerMode), pageid = nameof(pageid), priority = nameof(priority),
            ridlock = nameof(ridlock), sbid = nameof(sbid), schedulerid = nameof(schedulerid),
            spid = nameof(spid), status = nameof(status), taskpriority = nameof(taskpriority),
            trancount = nameof(trancount), transactionname = nameof(transactionname),
            VictimProcessID = nameof(VictimProcessID), waiterID = nameof(waiterID),
            waiterMode = nameof(waiterMode), waiterRequestType = nameof(waiterRequestType),
            waitresource = nameof(waitresource), waittime = nameof(waittime), xactid = nameof(xactid),
            XDES = nameof(XDES), XMLDeadlockReport = nameof(XMLDeadlockReport);
    }
}
