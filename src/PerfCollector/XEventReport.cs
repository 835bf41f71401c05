/*
 * Plain classes bind one extended event's JSON. XEventReport holds the event's identity and two
 * nested objects, XEventFields and XEventActions. Their property names follow the snake_case JSON
 * names, so a serializer can match them without attributes. Nullable types let any field or action
 * an event lacks stay null. One empty subclass per event, each in its own namespace, reuses these
 * shapes for every event kind.
 */
namespace TelteFen.Tools.PerfCollector
{
    /// <summary>
    /// One extended event as JSON: {"Name", "UUID", "Timestamp", "Fields": {...}, "Actions": {...}},
    /// fields and actions under their extended-event names. SQLServerName is not in the event: the
    /// converters set it from the server JSON.
    /// </summary>
    public class XEventReport
    {
        public string? Name { get; set; }
        public string? UUID { get; set; }
        public string? SQLServerName { get; set; }
        /// <summary>
        /// Fields and Actions are null when the event JSON has no such object, so reading through
        /// either one needs a null check first.
        /// </summary>
        public XEventFields Fields { get; set; }
        public XEventActions Actions { get; set; }
    }

    /// <summary>
    /// The event fields that the converters read. Numbers stay numbers; the rest is text.
    /// </summary>
    public class XEventFields
    {
        public string? batch_text { get; set; }
        public string? category { get; set; }
        public string? connection_reset_option { get; set; }
        /// <summary>
        /// Counters are long?, so a value missing from the event stays null instead of reading as
        /// zero, and zero and absent remain distinct.
        /// </summary>
        public long? cpu_time { get; set; }
        public string? destination { get; set; }
        public long? dop { get; set; }
        public long? duration { get; set; }
        public long? error_number { get; set; }
        public long? granted_memory_kb { get; set; }
        /// <summary>
        /// granted_percent and usage_percent are decimal? so fractional percentages keep their
        /// digits exactly, unlike the integer counters around them.
        /// </summary>
        public decimal? granted_percent { get; set; }
        public long? ideal_memory_kb { get; set; }
        public string? is_intercepted { get; set; }
        public long? last_row_count { get; set; }
        public long? line_number { get; set; }
        public long? logical_reads { get; set; }
        public string? message { get; set; }
        public long? nest_level { get; set; }
        public long? object_id { get; set; }
        public string? object_name { get; set; }
        public string? object_type { get; set; }
        public long? offset { get; set; }
        public long? offset_end { get; set; }
        public string? opcode { get; set; }
        public long? page_server_reads { get; set; }
        public string? parameterized_plan_handle { get; set; }
        public long? physical_reads { get; set; }
        public string? result { get; set; }
        public long? row_count { get; set; }
        public long? severity { get; set; }
        public long? signal_duration { get; set; }
        public long? source_database_id { get; set; }
        public long? spills { get; set; }
        public long? state { get; set; }
        public string? statement { get; set; }
        public decimal? usage_percent { get; set; }
        public long? used_memory_kb { get; set; }
        public string? user_defined { get; set; }
        public string? wait_resource { get; set; }
        public string? wait_result { get; set; }
        public string? wait_type { get; set; }
        public long? writes { get; set; }
    }

    /// <summary>
    /// The actions that the converters read. Query hashes are unsigned 64-bit values, which may
    /// exceed a long.
    /// </summary>
    public class XEventActions
    {
        public string? attach_activity_id { get; set; }
        public string? attach_activity_id_xfer { get; set; }
        public string? callstack { get; set; }
        public string? client_app_name { get; set; }
        public string? client_hostname { get; set; }
        /// <summary>
        /// collect_cpu_cycle_time is unsigned 64-bit, like the query hashes below.
        /// </summary>
        public ulong? collect_cpu_cycle_time { get; set; }
        public string? collect_system_time { get; set; }
        public long? cpu_id { get; set; }
        /// <summary>
        /// database_id and database_name are read from the actions, not the fields, so they are
        /// null for an event captured without those actions.
        /// </summary>
        public long? database_id { get; set; }
        public string? database_name { get; set; }
        public string? nt_username { get; set; }
        public string? plan_handle { get; set; }
        /// <summary>
        /// For example, a query_hash of 10000000000000000000 is above long.MaxValue,
        /// 9223372036854775807, yet within ulong.MaxValue, 18446744073709551615.
        /// </summary>
        public ulong? query_hash { get; set; }
        public ulong? query_plan_hash { get; set; }
        public long? request_id { get; set; }
        public string? server_instance_name { get; set; }
        public string? server_principal_sid { get; set; }
        /// <summary>
        /// session_id, request_id and cpu_id are signed long? values, unlike the hashes, so only
        /// the hash and cycle-time actions need unsigned handling downstream.
        /// </summary>
        public long? session_id { get; set; }
        public long? session_resource_group_id { get; set; }
        public long? session_resource_pool_id { get; set; }
        public string? sql_text { get; set; }
        public long? task_time { get; set; }
        public string? username { get; set; }
    }
}

// One namespace for each event, as Process_xEventObj's usings name them.
namespace TelteFen.Tools.PerfCollector.AdditionalMemoryGrant { public class AdditionalMemoryGrantReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.ErrorReport { public class ErrorReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.FailingQueries { public class FailingQueriesReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.QueryMemoryGrantUsage { public class QueryMemoryGrantUsageReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.RPCCompleted { public class RPCCompletedReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.ServerMemoryChange { public class ServerMemoryChangeReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.SPStatementCompleted { public class SPStatementCompletedReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.SQLBatchCompleted { public class SQLBatchCompletedReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.SQLStatementCompleted { public class SQLStatementCompletedReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.WaitCompleted { public class WaitCompletedReport : XEventReport { } }
namespace TelteFen.Tools.PerfCollector.WaitInfo { public class WaitInfoReport : XEventReport { } }
