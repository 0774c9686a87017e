/*
 * Checks, without the scoring server, that the API echoes its argument, how the panel builder
 * writes, reads and describes panels, how duplicate judge names are found, how the judge analyzer
 * bands and explains judges from award strings, and what the network report contains. Each test
 * builds fresh objects and compares their results with fixed text or numbers, so the tests share
 * no state and need no order.
 */
using System.Collections.Generic;
using Xunit;

namespace eJudgeController.Tests
{
    // The jobs that need no server: the round-trip check, the panel builder, the judge analysis
    // and the network check, and the rules they rest on.
    public class LibraryTests
    {
        [Fact]
        public void TestReferenceReturnsItsArgument()
        {
            Assert.Equal("hello from the host", new eJudgeCommAPI().TestReference("hello from the host"));
        }

        [Fact]
        public void PanelBuilderBuildsNamesAndLooksUpRounds()
        {
            var builder = new JudgePanelBuilder();
            // The unreadable item x in the rounds text is dropped, so the JSON below gives Panel B
            // rounds 4 and 5 only.
            builder.AddPanel("Panel B", 3, "4, 5, x", true, 2);
            builder.AddPanel("Panel A", 3, "1,2,3", false, 0);
            builder.SetJudgeName("Panel B", 2, "Ann", "Lee");
            // The panel name is matched without regard to case, so "panel a" reaches Panel A and
            // leaves its rounds at 1, 2, 3, 6.
            builder.SetRounds("panel a", "1,2,3,6");

            string json = builder.GetOutputJson();
            // Panels come out sorted by name, A before B, though B was added first. Judges with no
            // name set carry null first and last names.
            Assert.Equal(
                "[{\"PanelName\":\"Panel A\",\"Rounds\":[1,2,3,6],\"Judges\":[" +
                "{\"JudgeNo\":1,\"JudgeFirstName\":null,\"JudgeLastName\":null},{\"JudgeNo\":2,\"JudgeFirstName\":null,\"JudgeLastName\":null}," +
                "{\"JudgeNo\":3,\"JudgeFirstName\":null,\"JudgeLastName\":null},{\"JudgeNo\":4,\"JudgeFirstName\":null,\"JudgeLastName\":null}]}," +
                "{\"PanelName\":\"Panel B\",\"Rounds\":[4,5],\"Judges\":[" +
                "{\"JudgeNo\":1,\"JudgeFirstName\":null,\"JudgeLastName\":null},{\"JudgeNo\":2,\"JudgeFirstName\":\"Ann\",\"JudgeLastName\":\"Lee\"}," +
                "{\"JudgeNo\":3,\"JudgeFirstName\":null,\"JudgeLastName\":null}]}]",
                json);

            var loaded = new JudgePanelBuilder();
            // Loading the output and writing it again gives the same text, so the JSON round-trips
            // unchanged.
            loaded.LoadPanelsJson(json);
            Assert.Equal(json, loaded.GetOutputJson());
            // Round 3 is Panel A's last before Panel B's round 4, so a new panel comes next. After
            // round 1 Panel A goes on, and no panel follows round 6.
            Assert.True(loaded.NewPanelNextRound(3));
            Assert.False(loaded.NewPanelNextRound(1));
            Assert.False(loaded.NewPanelNextRound(6));
            Assert.Equal("Panel B", loaded.GetPanelNameForRound(5));
            // A round that no panel holds gives an empty name, not null.
            Assert.Equal("", loaded.GetPanelNameForRound(7));
            // The 1, 2, 3 run collapses to 1-3, and the lone 6 stays as it is.
            Assert.Equal("1-3, 6", loaded.PanelRoundsDesc(2));
        }

        [Fact]
        public void PanelBuilderDropsItsPanelsOnUnreadableJson()
        {
            var builder = new JudgePanelBuilder();
            builder.AddPanel("Panel A", 3, "1", true, 1);
            // Unreadable JSON empties the builder rather than keeping the panel added before it.
            builder.LoadPanelsJson("{not json");
            Assert.Equal("[]", builder.GetOutputJson());
        }

        [Fact]
        public void RoundsCollapseIntoRanges()
        {
            // The rounds are sorted and the repeated 3 is counted once, so 1, 2, 3 becomes 1-3, 5
            // stands alone, and 7, 8, 9 becomes 7-9.
            Assert.Equal("1-3, 5, 7-9", JudgePanelBuilder.CollapseRounds(new[] { 9, 1, 2, 3, 5, 7, 8, 3 }));
            Assert.Equal("", JudgePanelBuilder.CollapseRounds(new int[0]));
        }

        [Fact]
        public void DuplicateJudgeNamesAreFoundTrimmedAndCaseInsensitively()
        {
            // Names match after trimming and ignoring case, so "ann " "LEE" equals the first
            // judge; judge 1000 is reported as Head Ref. The two entries with the same first name
            // and empty last names are not reported.
            List<string> duplicates = EditablePanel.DuplicateJudgeNames(new[]
            {
                new JudgeBuilderEntry { JudgeNo = 2, FirstName = "Ann", LastName = "Lee" },
                new JudgeBuilderEntry { JudgeNo = 1000, FirstName = "ann ", LastName = "LEE" },
                new JudgeBuilderEntry { JudgeNo = 3, FirstName = "Bob", LastName = "" },
                new JudgeBuilderEntry { JudgeNo = 4, FirstName = "Bob", LastName = "" }
            });
            Assert.Equal(new[] { "Ann Lee (Head Ref, Judge 2)" }, duplicates);
        }

        [Fact]
        public void AnalyzerBandsAJudgeWhoScoresHigh()
        {
            var analyzer = new JudgeAnalyzer();
            // Judge 5 is 1.5 above the kept median on both dives; the others sit on it.
            analyzer.LoadHistoricalAward(1, "D1", "7,7,7,7,8.5");
            // Historical and live awards both add a dive record, as the summary's count of 2
            // shows, and spaces after the commas are accepted.
            analyzer.AnalyzeJudgeAwards(1, "D2", "6, 6, 6, 6, 7.5");

            // Judge 5's steady lean gives the top band 2, while judge 1, sitting on the median,
            // gets 0.
            Assert.Equal(2, analyzer.GetJudgeAnalysisBand(5));
            Assert.Equal(2, analyzer.GetJudgeAnalysisBandAllTime(5));
            Assert.Equal(0, analyzer.GetJudgeAnalysisBand(1));
            // Only judge 5 differs, by 1.5 on each dive, so the panel difference is 1.5 both
            // recent and all-time.
            Assert.Equal(1.5, analyzer.GetAveragePanelDifference());
            Assert.Equal(1.5, analyzer.GetAveragePanelDifferenceAllTime());
            // No timing was recorded, so the average seconds per dive is 0.
            Assert.Equal(0, analyzer.AverageSecondsPerDive());
            // With only two dives, the last-20 and all-scores rows hold the same figures. The
            // carriage returns are removed so the check does not depend on line endings.
            Assert.Equal("TotalDiveRecords=2\nUniqueDiverIds=2\nDistinctRounds=1\nLast20=0, 0, 0, 0, 100\nAllScores=0, 0, 0, 0, 100",
                analyzer.GetDiagnosticsSummary().Replace("\r", ""));
            Assert.Contains("really high (dark green)", analyzer.GetJudgeRatingExplanation(5));
            Assert.Contains("all 2 dives you've scored", analyzer.GetJudgeRatingExplanationAllTime(5));
            // A judge with no record gets a fixed sentence instead of an explanation.
            Assert.Equal("Judge 7: no scores recorded yet.", analyzer.GetJudgeRatingExplanation(7));
        }

        [Fact]
        public void AnalyzerTakesOnlyOddPanelsOfThreeOrMore()
        {
            var analyzer = new JudgeAnalyzer();
            // Each of these five is skipped: an even panel of four, a panel of two, an unreadable
            // score, a zero first argument and an empty dive id, so no record is kept.
            analyzer.AnalyzeJudgeAwards(1, "D1", "7,7,7,7");
            analyzer.AnalyzeJudgeAwards(1, "D2", "7,7");
            analyzer.AnalyzeJudgeAwards(1, "D3", "7,x,7");
            analyzer.AnalyzeJudgeAwards(0, "D4", "7,7,7");
            analyzer.AnalyzeJudgeAwards(1, "", "7,7,7");
            Assert.StartsWith("TotalDiveRecords=0", analyzer.GetDiagnosticsSummary());
        }

        [Fact]
        public void AnalyzerKeepsTheMiddleThreeAndUpdatesARepeatedDiveInPlace()
        {
            var analyzer = new JudgeAnalyzer();
            // Seven judges: two dropped from each end leaves 3, 4, 5, so judge 7 is 6 above.
            analyzer.AnalyzeJudgeAwards(2, "D1", "1,2,3,4,5,6,9");
            // The same first argument and dive id replace the earlier record rather than adding
            // one, so the count stays at 1.
            analyzer.AnalyzeJudgeAwards(2, "D1", "1,2,3,4,5,6,10");
            Assert.StartsWith("TotalDiveRecords=1", analyzer.GetDiagnosticsSummary());
            Assert.Equal(9, analyzer.GetAveragePanelDifference());
            // One severe stray is 100% of the all-time record but under the rolling count of two.
            Assert.Equal(2, analyzer.GetJudgeAnalysisBandAllTime(7));
            // Judge 1, who is 3 below the kept median of 4, lands in the low band, -2.
            Assert.Equal(-2, analyzer.GetJudgeAnalysisBandAllTime(1));
            Assert.Equal(0, analyzer.GetJudgeAnalysisBand(7));
        }

        [Fact]
        public void AnalyzerShowsAModerateLeanFromStrays()
        {
            var analyzer = new JudgeAnalyzer();
            // Judge 3 is 1.0 below the median twice: moderate strays, not severe ones.
            analyzer.AnalyzeJudgeAwards(1, "D1", "7,7,6");
            analyzer.AnalyzeJudgeAwards(1, "D2", "8,8,7");
            // Two moderate low strays give -1, one step below the neutral 0.
            Assert.Equal(-1, analyzer.GetJudgeAnalysisBand(3));
            Assert.Contains("2 of those scores were 1.0 points or more low", analyzer.GetJudgeRatingExplanation(3));
        }

        [Fact]
        public void NetworkDiagnosticProbesTheConfiguredAddressAndEndsWithItsSummary()
        {
            string report = new NetworkAnalyzer().RunNetworkDiagnostic();
            Assert.Contains("TCP FAIL: 127.0.0.1:53 ", report);
            Assert.DoesNotContain("8.8.8.8", report);
            // The summary must follow the end marker and so cannot sit at the start, and the part
            // after it names a likely cause.
            int summary = report.IndexOf("=== SUMMARY ===");
            Assert.True(summary > report.IndexOf("=== END DIAGNOSTIC ===") && summary > 0);
            Assert.Contains("Likely cause: ", report.Substring(summary));
        }
    }
}
