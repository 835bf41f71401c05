/*
 * Plain classes receive the JSON form of blocked-process and deadlock report XML through
 * Newtonsoft.Json. JsonProperty maps hyphenated element names such as victim-list and owner-list
 * onto C# properties. The other properties rely on name matching, which Newtonsoft does without
 * regard to case when no exact match exists. Where an element may repeat, SingleOrArrayConverter
 * turns both JSON shapes, array and lone object, into a List.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelteFen.Tools.PerfCollector
{
    /// <summary>
    /// A process element of a blocked-process or deadlock report. Util.XmlToJSON writes its
    /// attributes, and text-only children such as inputbuf, as strings.
    /// </summary>
    public class ReportProcess
    {
        /// <summary>
        /// Every attribute is kept as text, including numeric ones such as spid, waittime and
        /// logused, so parsing is left to the reader of the object. An attribute the process
        /// element lacks stays null.
        /// </summary>
        public string? id { get; set; }
        public string? taskpriority { get; set; }
        public string? logused { get; set; }
        public string? waitresource { get; set; }
        public string? waittime { get; set; }
        public string? ownerId { get; set; }
        public string? transactionname { get; set; }
        public string? lasttranstarted { get; set; }
        public string? XDES { get; set; }
        public string? lockMode { get; set; }
        public string? schedulerid { get; set; }
        public string? kpid { get; set; }
        public string? status { get; set; }
        public string? spid { get; set; }
        public string? sbid { get; set; }
        public string? ecid { get; set; }
        public string? priority { get; set; }
        public string? trancount { get; set; }
        public string? lastbatchstarted { get; set; }
        public string? lastbatchcompleted { get; set; }
        public string? lastattention { get; set; }
        public string? clientapp { get; set; }
        public string? hostname { get; set; }
        public string? hostpid { get; set; }
        public string? loginname { get; set; }
        public string? isolationlevel { get; set; }
        public string? xactid { get; set; }
        public string? currentdb { get; set; }
        public string? currentdbname { get; set; }
        public string? lockTimeout { get; set; }
        public string? clientoption1 { get; set; }
        public string? clientoption2 { get; set; }
        public string? inputbuf { get; set; }
    }

    /// <summary>
    /// Reads a list that Util.XmlToJSON wrote as an array, or as a lone object when the XML
    /// held one element of that name.
    /// </summary>
    public class SingleOrArrayConverter<T> : JsonConverter
    {
        /// <summary>
        /// Only List&lt;T&gt; itself matches, not arrays or other collection types. This check
        /// matters when the converter is registered on the serializer; the properties below name it
        /// through the JsonConverter attribute instead.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(List<T>);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            // Loading the whole token moves the reader past the value whatever its shape, which
            // the serializer expects of ReadJson before it continues with the next property.
            var token = JToken.Load(reader);
            // Passing the same serializer on keeps its settings when the elements are converted.
            if (token.Type == JTokenType.Array) return token.ToObject<List<T>>(serializer);
            var list = new List<T>();
            // A lone object becomes a one-element list. For example, a process value of
            // {"id":"p1"} yields a list holding one ReportProcess whose id is p1.
            if (token.Type == JTokenType.Object) list.Add(token.ToObject<T>(serializer)!);
            // Any other token, such as null or a string, gives an empty list rather than null, so
            // a caller can loop over the result without a null check.
            return list;
        }

        /// <summary>
        /// With CanWrite false the serializer writes these lists with its own handling and never
        /// calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}

namespace TelteFen.Tools.PerfCollector.BlockedProcessReport_FromXML
{
    /// <summary>
    /// A blocked-process report (root &lt;blocked-process-report&gt;) after Util.XmlToJSON.
    /// </summary>
    public class BlockRptFromXML
    {
        [JsonProperty("blocked-process-report")]
        public BlockedProcessReport blockedprocessreport { get; set; }
    }

    public class BlockedProcessReport
    {
        public string? monitorLoop { get; set; }

        [JsonProperty("blocked-process")]
        public ProcessHolder blockedprocess { get; set; }

        [JsonProperty("blocking-process")]
        public ProcessHolder blockingprocess { get; set; }
    }

    public class ProcessHolder
    {
        /// <summary>
        /// The holder maps the single process child under blocked-process or blocking-process as
        /// one object, not a list.
        /// </summary>
        public ReportProcess process { get; set; }
    }
}

namespace TelteFen.Tools.PerfCollector.DeadlockReport_FromXML
{
    /// <summary>
    /// A deadlock report (root &lt;deadlock&gt;) after Util.XmlToJSON.
    /// </summary>
    public class DeadlockRptFromXML
    {
        public Deadlock deadlock { get; set; }
    }

    public class Deadlock
    {
        /// <summary>
        /// victim-list, process-list and resource-list have no initializer, so each stays null when
        /// the report lacks that element.
        /// </summary>
        [JsonProperty("victim-list")]
        public VictimList victimlist { get; set; }

        [JsonProperty("process-list")]
        public ProcessList processlist { get; set; }

        [JsonProperty("resource-list")]
        public ResourceList resourcelist { get; set; }
    }

    public class VictimList
    {
        public VictimProcess victimProcess { get; set; }
    }

    public class VictimProcess
    {
        public string? id { get; set; }
    }

    public class ProcessList
    {
        /// <summary>
        /// The empty-list default covers a report with no process key at all. When the key is
        /// present, the converter's list replaces the default.
        /// </summary>
        [JsonConverter(typeof(SingleOrArrayConverter<ReportProcess>))]
        public List<ReportProcess> process { get; set; } = new List<ReportProcess>();
    }

    public class ResourceList
    {
        /// <summary>
        /// ridlock and keylock are read into separate lists. A resource list holding only one kind
        /// leaves the other list empty through its initializer.
        /// </summary>
        [JsonConverter(typeof(SingleOrArrayConverter<LockResource>))]
        public List<LockResource> ridlock { get; set; } = new List<LockResource>();

        [JsonConverter(typeof(SingleOrArrayConverter<LockResource>))]
        public List<LockResource> keylock { get; set; } = new List<LockResource>();
    }

    /// <summary>
    /// A ridlock or keylock element of the resource list, with its owner and waiter.
    /// </summary>
    public class LockResource
    {
        public string? associatedObjectId { get; set; }
        public string? dbid { get; set; }
        public string? fileid { get; set; }
        public string? id { get; set; }
        public string? mode { get; set; }
        public string? objectname { get; set; }
        public string? pageid { get; set; }

        /// <summary>
        /// owner-list and waiter-list each map one owner or waiter object, read straight from the
        /// JSON object.
        /// </summary>
        [JsonProperty("owner-list")]
        public OwnerList ownerlist { get; set; }

        [JsonProperty("waiter-list")]
        public WaiterList waiterlist { get; set; }
    }

    public class OwnerList
    {
        public LockProcess owner { get; set; }
    }

    public class WaiterList
    {
        public LockProcess waiter { get; set; }
    }

    /// <summary>
    /// An owner or waiter of a lock resource.
    /// </summary>
    public class LockProcess
    {
        public string? id { get; set; }
        public string? mode { get; set; }
        public string? requestType { get; set; }
    }
}
