/*
 * Exercises Util's static helpers one behaviour at a time: XML to JSON conversion, error counters
 * keyed by segment and instance, number parsing and arithmetic, file reading and moving,
 * list-to-DataTable conversion, timer setup, killing processes by name, and caller and host
 * lookup. Error counts live in Util across calls, so tests use unique segment names or reset the
 * counters before they assert.
 */
using System.Diagnostics;
using System.Xml;

namespace TelteFen.Tools.Tests
{
    public class UtilTests
    {
        [Fact]
        public void XmlToJSON_turns_attributes_text_and_repeats_into_json()
        {
            const string xml = "<r a=\"1\"><item>x</item><item>y</item><empty /><t b=\"2\">it's</t></r>";
            var expected = """{"r": {"a": "1", "empty": null,  "item": [ "x", "y" ], "t": {"b": "2", "value": "it\u0027s" } }}""";
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            Assert.Equal(expected, Util.XmlToJSON(xml));
            // The XmlDocument overload must give the same string as the text overload.
            Assert.Equal(expected, Util.XmlToJSON(doc));
            // An element with no attributes or children gives an empty object.
            Assert.Equal("""{"a": { }}""", Util.XmlToJSON("<a/>"));
        }

        [Fact]
        public void ErrorCounter_adds_resets_and_reports_by_segment_and_instance()
        {
            // A fresh Guid in the segment name keeps counts from other tests out of this one.
            var segment = "Load" + Guid.NewGuid();
            Util.ErrorCounter(2, segment, "A");
            Util.ErrorCounter(3, segment, "A");
            Assert.Equal(5, Util.ErrorCountValue(segment, "A"));
            // The listing key joins segment and instance with ">".
            Assert.Equal(5, Util.ErrorCountListing[segment + ">A"]);
            // An instance that was never counted reports -1, unlike the 0 seen after a reset.
            Assert.Equal(-1, Util.ErrorCountValue(segment, "B"));

            Util.ErrorCounterReset(segment, "A");
            Assert.Equal(0, Util.ErrorCountValue(segment, "A"));
        }

        [Fact]
        public void ErrorCounter_keys_on_the_caller_when_no_segment_is_given()
        {
            // Without arguments, the counter is keyed on the calling method, which this call
            // clears first.
            Util.ErrorCounterReset();
            Util.ErrorCounter(1);
            Assert.Equal(1, Util.ErrorCountValue());
            // Passing the method's own name reaches the same counter as the argument-free call.
            Assert.Equal(1, Util.ErrorCountValue(nameof(ErrorCounter_keys_on_the_caller_when_no_segment_is_given)));
        }

        [Theory]
        [InlineData("$1,234.50", 1234.50)]
        [InlineData("12.5%", 12.5)]
        [InlineData("-", 0)]
        [InlineData("n/a", 0)]
        [InlineData("1+2", 0)]
        public void ScrubNumber_reads_the_number_in_formatted_text(string text, double expected)
        {
            // InlineData cannot hold decimal, so the double is cast. Currency signs, commas and %
            // are dropped, while "-", "n/a" and "1+2" give 0.
            Assert.Equal((decimal)expected, Util.ScrubNumber(text));
        }

        [Fact]
        public void Number_helpers_compare_negate_and_convert()
        {
            Assert.True(Util.ValueCompare(5, 3, ">"));
            Assert.True(Util.ValueCompare(3, 3, ">="));
            Assert.False(Util.ValueCompare(5, 3, "<"));
            Assert.True(Util.ValueCompare(3, 3, "<="));
            Assert.True(Util.ValueCompare("a", "a", "=="));
            Assert.False(Util.ValueCompare(5, 3, "!="));
            Assert.Equal(-5, Util.NegativeNumber(5));
            // The result is always negative, so an already negative input stays -5.
            Assert.Equal(-5, Util.NegativeNumber(-5));
#pragma warning disable CS0618
            Assert.True(Util.IsEven(4));
            Assert.True(Util.IsOdd(-3));
#pragma warning restore CS0618
            // The divisors are powers of 1000, not 1024: 1,500,000,000 / 10^9 = 1.5 and 2,500,000
            // / 10^6 = 2.5.
            Assert.Equal(1.5, Util.ByteToGigaByte(1_500_000_000));
            Assert.Equal(2.5, Util.ByteToMegaByte(2_500_000));
        }

        [Fact]
        public void File_helpers_read_search_and_move_a_file()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var source = Path.Combine(dir, "a.txt");
            var destination = Path.Combine(dir, "b.txt");
            File.WriteAllLines(source, new[] { "one", "two" });

            Assert.Equal(new[] { "one", "two" }, Util.FileToList(source));
            Assert.True(Util.StringExistsInfile("two", source));
            // "tw" appears inside "two" yet is not found, so the search needs more than a
            // substring match.
            Assert.False(Util.StringExistsInfile("tw", source));
            Assert.True(Util.MoveFile(source, destination, false));
            Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(destination));
            Directory.Delete(dir, true);
        }

        record Sample(string Name, int? Count);

        [Fact]
        public void ListToDataTable_makes_a_column_per_property_and_a_row_per_item()
        {
            var t = Util.ListToDataTable(new List<Sample> { new("a", 1), new("b", null) });
            // A nullable property gets a column of its underlying type, and a null value becomes
            // DBNull.
            Assert.Equal(typeof(int), t.Columns["Count"].DataType);
            Assert.Equal("a", t.Rows[0]["Name"]);
            Assert.Equal(DBNull.Value, t.Rows[1]["Count"]);
        }

        [Fact]
        public void SetTimer_sets_the_interval_in_seconds_and_stop_wins_over_start()
        {
            using var timer = new System.Timers.Timer(1000);
            // The interval is given in seconds: 30 × 1000 = 30000 ms.
            Util.SetTimer(timer, 30, Start: true);
            Assert.Equal(30000, timer.Interval);
            Assert.True(timer.Enabled);
            // With no interval given, the earlier 30000 stays, and Stop overrides Start.
            Util.SetTimer(timer, Start: true, Stop: true);
            Assert.Equal(30000, timer.Interval);
            Assert.False(timer.Enabled);
        }

        [Fact]
        public void KillProcess_kills_the_processes_of_that_name()
        {
            // A copy of sleep under a unique name of at most 15 characters, the length the
            // system keeps of a process name.
            var name = "tf" + Guid.NewGuid().ToString("N")[..10];
            var copy = Path.Combine(Path.GetTempPath(), name);
            // The copy under a unique name lets KillProcess target only this process and no other
            // sleep.
            File.Copy("/bin/sleep", copy);
            // The owner needs execute permission for Process.Start to run the copy.
            File.SetUnixFileMode(copy, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            using var process = Process.Start(copy, "60");
            try
            {
                Util.KillProcess(name);
                Assert.True(process.WaitForExit(10000));
            }
            finally
            {
                // A process that survived the kill is ended here, so no 60-second sleep is left
                // running.
                if (!process.HasExited) process.Kill();
                File.Delete(copy);
            }
        }

        /// <summary>
        /// The compiler fills in the line of the call site.
        /// </summary>
        static int CallerLine([System.Runtime.CompilerServices.CallerLineNumber] int line = 0) => line;

        [Fact]
        public void LineNumber_gives_the_callers_line()
        {
            // Both calls sit on one line, so a correct LineNumber matches CallerLine.
            Assert.Equal(CallerLine(), Util.LineNumber());
        }

        [Fact]
        public void GetFullyQualifiedDomainName_starts_with_the_host_name()
        {
            // Host name case can differ between sources, hence the case-insensitive comparison.
            Assert.StartsWith(Environment.MachineName, Util.GetFullyQualifiedDomainName(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
