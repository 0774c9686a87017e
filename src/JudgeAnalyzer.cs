using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace eJudgeController
{
    // One record per newly scored dive, grouping both JudgeDeviations and PanelDifference
    // so they stay in step without a risk of drifting apart:
    //   JudgeDeviations - calculated deviation from the panel median for each judge
    //   PanelDifference - spread between the highest and lowest award on the dive,
    //                     regardless of which judges tabled them.
    //   JudgeDeviations.Count == actual number of judges who have tabled scores on dive
    internal class DiveRecord
    {
        public Dictionary<int, double> JudgeDeviations { get; set; } = new Dictionary<int, double>();
        public double PanelDifference { get; set; }
    }

    [ComVisible(true), Guid("4BB710CF-725B-454B-A247-DCC74D04DE85"), ClassInterface(ClassInterfaceType.None)]
    [ProgId("eJudgeController.JudgeAnalyzer")]
    public class JudgeAnalyzer : iJudgeAnalyzerMethods
    {
        // Share of a judge's record (all-time view) that severe or moderate strays
        // must reach before the judge is escalated.
        private const double EscalationThresholdPercent = 5.0;
        // Share of a judge's record (all-time view) that must lie on one side of the
        // median before the judge is shown as leaning that way.
        private const double MajorityThresholdPercent = 60.0;
        // Stray count (rolling view) needed before a judge is escalated.
        private const int EscalationCountThreshold = 2;
        // Number of scores on one side of the median (rolling view) needed to show a lean.
        private const int MajorityCountThreshold = 12;
        /// <summary>
        /// A deviation of exactly 1.0 counts as a moderate stray.
        /// </summary>
        private const double ModerateDeviationThreshold = 1.0;
        private const double SevereDeviationThreshold = 1.5;
        /// <summary>
        /// Used both as the per-judge rolling count and as the number of recent dives for panel
        /// difference and timing averages.
        /// </summary>
        private const int RollingWindowSize = 20;

        // A pause of this length (measured without a single new dive) is taken to be a
        // round being closed off rather than normal scoring time between dives.  When that
        // happens the gap is left out and the clock is simply restarted, so the next dive
        // after the break is timed from the first dive after it rather than contributing
        // one enormous gap that would drag the average panel time up.
        private const double RoundBreakCutoffSeconds = 180;

        private readonly List<DiveRecord> _diveRecords = new List<DiveRecord>();

        // (DiverId, Round) -> the single DiveRecord for that dive.  Lets a re-request
        // for a dive we already hold update the existing entry in place rather than
        // adding a second copy of it, which would otherwise double its weight in every
        // judge's record.
        private readonly Dictionary<(string DiverId, int Round), DiveRecord> _diveIndex =
            new Dictionary<(string DiverId, int Round), DiveRecord>();

        // The UTC timestamp of the most recent new dive, so the next one can be timed
        // against it.  Starts empty - the very first dive of the meet has nothing
        // before it to measure from.
        private DateTime? _lastNewDiveTimestampUtc;
        /// <summary>
        /// Only intervals at or below the round-break cutoff are kept, so each value lies between 0
        /// and 180 seconds.
        /// </summary>
        private readonly List<double> _diveIntervalSeconds = new List<double>();

        public void AnalyzeJudgeAwards(int currentRound, string diverId, string awardsCsv)
        {
            ApplyAward(currentRound, diverId, awardsCsv, recordTiming: true);
        }

        public void LoadHistoricalAward(int currentRound, string diverId, string awardsCsv)
        {
            ApplyAward(currentRound, diverId, awardsCsv, recordTiming: false);
        }

        // Shared by the live path (AnalyzeJudgeAwards, which times the request against
        // the previous dive) and the startup recovery path (LoadHistoricalAward), which
        // only needs the deviation/difference data back and leaves _diveIntervalSeconds
        // entirely untouched - it has no meaningful way to time dives that happened before
        // this process started.
        private void ApplyAward(int currentRound, string diverId, string awardsCsv, bool recordTiming)
        {
            try
            {
                // Round numbers must be positive; zero or a missing diver id drops the award
                // without any record.
                if (string.IsNullOrEmpty(diverId) || currentRound <= 0)
                    return;

                if (!ParseAwards(awardsCsv, out List<double> awards))
                    return;

                // With awards 6, 7, 7.5, 8, 9 one score is dropped from each end, leaving 7, 7.5,
                // 8 with median 7.5, so judge 5 gets a deviation of 1.5.
                double keptMedian = ComputeKeptMedian(awards);
                Dictionary<int, double> deviations = new Dictionary<int, double>();

                for (int i = 0; i < awards.Count; i++)
                {
                    // Judge numbers come from position in the CSV, so the payload order must match
                    // judge numbering.
                    deviations[i + 1] = awards[i] - keptMedian;  // 1-based judge number
                }

                // Panel Difference is the full panel spread - on the same full 0-10 dive
                // score scale JudgeDeviations uses, i.e. raw awards with no median applied.
                double panelDifference = (awards.Max() - awards.Min());

                (string DiverId, int Round) key = (diverId, currentRound);

                // The key is case-sensitive on diver id, so "A1" and "a1" in the same round count
                // as two dives.
                if (_diveIndex.TryGetValue(key, out DiveRecord existingDive))
                {
                    // Re-request for a dive we already hold - overwrite the one dive in
                    // place instead of adding a second copy, and leave the timing clock
                    // entirely alone, both on the live path and on recovery.
                    existingDive.JudgeDeviations = deviations;
                    // The record keeps its original place in _diveRecords, so an update does not
                    // move the dive to the most recent end of the rolling window.
                    existingDive.PanelDifference = panelDifference;
                }
                else
                {
                    // A genuinely new dive.  On the live path this is where the timing
                    // bookkeeping gets its single entry - called once per dive by
                    // design - but it's skipped entirely for recovery, which has no
                    // meaningful clock to consult.
                    DiveRecord record = new DiveRecord
                    {
                        JudgeDeviations = deviations,
                        PanelDifference = panelDifference
                    };

                    _diveRecords.Add(record);
                    // Index and list are updated together so each key maps to exactly one entry in
                    // the list.
                    _diveIndex[key] = record;

                    if (recordTiming)
                    {
                        RecordDiveTiming();
                    }
                }
            }
            catch { }
        }

        // Rolling view: only the last 20 dives any one judge has tabled.
        // A judge with nothing on file yet is treated as on-par rather than an error.
        public int GetJudgeAnalysisBand(int judgeNo)
        {
            List<double> deviations = GetJudgeDeviations(judgeNo, RollingWindowSize);
            return ClassifyJudgeBand(TallyDeviations(deviations), deviations.Count, true).Band;
        }

        // All-time view: every dive this judge has tabled this event, no recency
        // limit.  A judge with nothing on file yet is treated as on-par rather
        // than an error.
        public int GetJudgeAnalysisBandAllTime(int judgeNo)
        {
            List<double> deviations = GetJudgeDeviations(judgeNo, null);
            return ClassifyJudgeBand(TallyDeviations(deviations), deviations.Count, false).Band;
        }

        // Scans back from the most recent dive only as far as maxCount judge-specific
        // entries - not the whole event - so the rolling view reflects current
        // scoring style rather than drifting toward an ever-growing average.
        private List<double> GetJudgeDeviations(int judgeNo, int? maxCount)
        {
            List<double> deviations = new List<double>();

            // Dives on which this judge has no deviation are skipped without using up the window,
            // so the 20 can span more than 20 dives.
            for (int i = _diveRecords.Count - 1; i >= 0 && (!maxCount.HasValue || deviations.Count < maxCount.Value); i--)
            {
                if (_diveRecords[i].JudgeDeviations.TryGetValue(judgeNo, out double deviation))
                {
                    deviations.Add(deviation);
                }
            }

            return deviations;
        }

        public double GetAveragePanelDifference()
        {
            return AveragePanelDifference(RollingWindowSize);
        }

        public double GetAveragePanelDifferenceAllTime()
        {
            return AveragePanelDifference(null);
        }

        // How long, on average, a dive has taken between requests, in seconds,
        // over the most recent 20 recorded intervals.  Returns 0 until at least
        // one fully-timed dive exists.
        public double AverageSecondsPerDive()
        {
            if (_diveIntervalSeconds.Count == 0)
                return 0;

            // With 25 intervals only the last 20 are averaged; the result is rounded to one
            // decimal.
            return Math.Round(_diveIntervalSeconds.Skip(Math.Max(0, _diveIntervalSeconds.Count - RollingWindowSize)).Average(), 1);
        }

        // Called once per new dive: records the gap since the previous new dive
        // and restarts the clock from this one.
        private void RecordDiveTiming()
        {
            DateTime now = DateTime.UtcNow;

            if (_lastNewDiveTimestampUtc.HasValue)
            {
                // Uses UTC so clock changes to local time cannot produce negative or inflated
                // gaps.
                double interval = (now - _lastNewDiveTimestampUtc.Value).TotalSeconds;

                // A gap this long is a round break (see RoundBreakCutoffSeconds) and is
                // left out rather than being allowed to skew the average.
                if (interval <= RoundBreakCutoffSeconds)
                {
                    // The clock restarts after a break, so a 300-second gap adds nothing and the
                    // next interval is measured from the dive after it.
                    _diveIntervalSeconds.Add(interval);
                }
            }

            _lastNewDiveTimestampUtc = now;
        }

        private double AveragePanelDifference(int? maxCount)
        {
            List<double> differences = new List<double>();

            // Unlike the per-judge view this counts dives, so the rolling average covers exactly
            // the last 20 dives, or all when fewer exist.
            for (int i = _diveRecords.Count - 1; i >= 0 && (!maxCount.HasValue || differences.Count < maxCount.Value); i--)
            {
                differences.Add(_diveRecords[i].PanelDifference);
            }

            if (differences.Count == 0)
                return 0;

            return Math.Round(differences.Average(), 4);
        }

        // Parses "a, b, c, ..." (odd count) into its individual values.
        // Returns false if the payload is empty, non-numeric, or not an acceptable shape.
        private bool ParseAwards(string awardsCsv, out List<double> awards)
        {
            awards = new List<double>();

            if (string.IsNullOrWhiteSpace(awardsCsv))
                return false;

            foreach (string part in awardsCsv.Split(','))
            {
                // Invariant culture means "7.5" always parses and "7,5" splits into two parts
                // regardless of system locale.
                if (!double.TryParse(part.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return false;
                awards.Add(value);
            }

            // A valid panel has an odd number of judges, at least 3.
            // Anything else is a corrupt/incomplete payload.
            return awards.Count >= 3 && awards.Count % 2 == 1;
        }

        // Middle value of the *kept* scores only - the same number of outer scores is
        // dropped from each end of the sorted range until three remain (none for
        // 3-judge panels, one from each end for 5, two from each end for 7), and the
        // median of those three is used.
        private double ComputeKeptMedian(List<double> awards)
        {
            List<double> sorted = awards.OrderBy(a => a).ToList();
            // Seven awards give drop = 2, keeping the middle three; three awards give drop = 0.
            int drop = (sorted.Count - 3) / 2;
            List<double> kept = sorted.Skip(drop).Take(sorted.Count - 2 * drop).ToList();

            // kept always has three items here, so index 1 is the median.
            return kept[kept.Count / 2];
        }

        // Counts a judge's scores above, below and on the panel median, plus how many
        // were 1.0 points or more off it (moderate strays) and how many 1.5 points or
        // more (severe strays), each split by direction.
        private (int Above, int Below, int Even, int LaxStray, int TightStray,
                 int SevereLaxStray, int SevereTightStray) TallyDeviations(List<double> deviations)
        {
            int above = 0, below = 0, even = 0, laxStray = 0, tightStray = 0, severeLaxStray = 0, severeTightStray = 0;

            foreach (double deviation in deviations)
            {
                if (deviation > 0)
                {
                    above++;
                }
                else if (deviation < 0)
                {
                    below++;
                }
                else
                {
                    even++;
                }

                // A deviation of 1.5 counts in both the moderate and severe tallies, so severe
                // strays are a subset of moderate ones.
                if (deviation >= ModerateDeviationThreshold)
                {
                    laxStray++;
                }
                else if (deviation <= -ModerateDeviationThreshold)
                {
                    tightStray++;
                }

                if (deviation >= SevereDeviationThreshold)
                {
                    severeLaxStray++;
                }
                else if (deviation <= -SevereDeviationThreshold)
                {
                    severeTightStray++;
                }
            }

            return (above, below, even, laxStray, tightStray, severeLaxStray, severeTightStray);
        }

        // Signed net lean (above minus below), as a percentage of this judge's total dives.
        private double NetLeanPercent((int Above, int Below, int Even, int LaxStray, int TightStray,
                                       int SevereLaxStray, int SevereTightStray) tally, int total)
        {
            // Callers must pass total > 0; scores of +3 above and 1 below out of 20 give +10.
            return 100.0 * (tally.Above - tally.Below) / total;
        }

        // Shared banding logic for both the rolling and all-time views.  Returns
        // which band applies (-2..+2, 0 = on-par) and whether a +/-1 band comes from
        // the moderate stray count rather than from the number of scores on one side.
        //
        // The direction is the side of the median with more scores; an even split is
        // on-par.  The rolling view compares raw counts, the all-time view compares
        // shares of the judge's whole record.
        private (int Band, bool LeanByStrayScale) ClassifyJudgeBand(
            (int Above, int Below, int Even, int LaxStray, int TightStray,
             int SevereLaxStray, int SevereTightStray) tally,
            int total, bool useCountThresholds)
        {
            if (total == 0)
                return (0, false);

            int direction;
            // Direction is decided before thresholds, so a judge with more scores below the median
            // is only tested for low strays, however many high strays exist.
            if (tally.Below > tally.Above)
            {
                direction = -1;
            }
            else if (tally.Above > tally.Below)
            {
                direction = 1;
            }
            else
            {
                return (0, false);  // even split
            }

            int severeCount = direction > 0 ? tally.SevereLaxStray : tally.SevereTightStray;
            int moderateCount = direction > 0 ? tally.LaxStray : tally.TightStray;
            int leanCount = direction > 0 ? tally.Above : tally.Below;

            if (useCountThresholds)
            {
                // Checks run from strongest band down; two severe strays give ±2 even if the lean
                // count is small.
                if (severeCount >= EscalationCountThreshold)
                    return (direction * 2, false);

                if (moderateCount >= EscalationCountThreshold)
                    return (direction, true);

                if (leanCount >= MajorityCountThreshold)
                    return (direction, false);
            }
            else
            {
                // At 5%, a judge with 20 dives escalates on one severe stray, while one with 60
                // needs three.
                if (100.0 * severeCount / total >= EscalationThresholdPercent)
                    return (direction * 2, false);

                if (100.0 * moderateCount / total >= EscalationThresholdPercent)
                    return (direction, true);

                // The all-time lean test is strictly greater than 60%, while the rolling count
                // test allows equality at 12.
                if (100.0 * leanCount / total > MajorityThresholdPercent)
                    return (direction, false);
            }

            return (0, false);
        }

        // Formats one judge's net lean for the diagnostics string - "NA" if they have
        // no dives on record in this window, otherwise a plain percentage (e.g. "6.5"
        // for +6.5%), taken from NetLeanPercent.
        private string FormatJudgeNetLean(List<double> deviations)
        {
            if (deviations.Count == 0)
                return "NA";

            double pct = NetLeanPercent(TallyDeviations(deviations), deviations.Count);
            // Up to three decimals with no percent sign or plus sign, e.g. -12.5 or 6.667.
            return pct.ToString("0.###", CultureInfo.InvariantCulture);
        }

        // Diagnostics text - total dive count, distinct divers and rounds actually
        // stored, and each judge's net-lean percentage under the two views (last 20
        // dives vs the whole event), built from the same per-judge lookups the
        // ratings use.
        public string GetDiagnosticsSummary()
        {
            try
            {
                // Counts come from the index keys, so a re-requested dive is counted once.
                int distinctDivers = _diveIndex.Keys.Select(k => k.DiverId).Distinct().Count();
                int distinctRounds = _diveIndex.Keys.Select(k => k.Round).Distinct().Count();

                // Judge numbers are gathered from all dives, so a judge appearing only on some
                // dives still gets an entry, possibly "NA" in neither view.
                List<int> judgeNos = _diveRecords
                    .SelectMany(d => d.JudgeDeviations.Keys)
                    .Distinct()
                    .OrderBy(j => j)
                    .ToList();

                string last20 = string.Join(", ",
                    judgeNos.Select(j => FormatJudgeNetLean(GetJudgeDeviations(j, RollingWindowSize))));

                string allScores = string.Join(", ",
                    judgeNos.Select(j => FormatJudgeNetLean(GetJudgeDeviations(j, null))));

                return string.Format(
                    CultureInfo.InvariantCulture,
                    "TotalDiveRecords={0}{5}UniqueDiverIds={1}{5}DistinctRounds={2}{5}Last20={3}{5}AllScores={4}",
                    _diveRecords.Count, distinctDivers, distinctRounds,
                    last20, allScores, Environment.NewLine);
            }
            catch (Exception ex)
            {
                // Failure text is returned instead of thrown so the caller always receives a
                // string.
                return "Error building diagnostics: " + ex.Message;
            }
        }

        public string GetJudgeRatingExplanation(int judgeNo)
        {
            return BuildRatingExplanation(judgeNo, GetJudgeDeviations(judgeNo, RollingWindowSize), allTime: false);
        }

        public string GetJudgeRatingExplanationAllTime(int judgeNo)
        {
            return BuildRatingExplanation(judgeNo, GetJudgeDeviations(judgeNo, null), allTime: true);
        }

        // States the raw tallies and which threshold the rating falls under, so it
        // shows exactly why a judge was rated the way they were. See ClassifyJudgeBand
        // for the rules this mirrors.
        private string BuildRatingExplanation(int judgeNo, List<double> deviations, bool allTime)
        {
            if (deviations.Count == 0)
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Judge {0}: no scores recorded yet.", judgeNo);
            }

            var tally = TallyDeviations(deviations);

            // The explanation reuses ClassifyJudgeBand so the wording can never disagree with the
            // band returned by the rating methods.
            var result = ClassifyJudgeBand(tally, deviations.Count, !allTime);
            int band = result.Band;
            bool strayCountDriven = result.LeanByStrayScale;

            string reason;

            switch (band)
            {
                case -2:
                case 2:
                    int strongStrayCount = band > 0 ? tally.SevereLaxStray : tally.SevereTightStray;
                    reason = string.Format(
                        CultureInfo.InvariantCulture,
                        "a strong enough lean, including {0} scores 1.5 points or more off the median, to show as really {1} ({2})",
                        strongStrayCount,
                        band > 0 ? "high" : "low",
                        band > 0 ? "dark green" : "dark red");
                    break;
                case -1:
                case 1:
                    string bandWord = band > 0 ? "high" : "low";
                    string colorName = band > 0 ? "light green" : "light red";

                    // A stray-driven ±1 band reports stray counts instead of the lean count, which
                    // may itself be below threshold.
                    if (strayCountDriven)
                    {
                        int strayCount = band > 0 ? tally.LaxStray : tally.TightStray;
                        reason = string.Format(
                            CultureInfo.InvariantCulture,
                            "{0} of those scores were 1.0 points or more {1}, enough to show as a little {1} ({2})",
                            strayCount,
                            bandWord,
                            colorName);
                    }
                    else
                    {
                        int leanCount = band > 0 ? tally.Above : tally.Below;
                        string dirWord = band > 0 ? "above the median" : "below the median";
                        if (allTime)
                        {
                            double pct = 100.0 * leanCount / deviations.Count;
                            reason = string.Format(
                                CultureInfo.InvariantCulture,
                                "{0:0.#}% of those scores were {1}, enough to show as a little {2} ({3})",
                                pct,
                                dirWord,
                                bandWord,
                                colorName);
                        }
                        else
                        {
                            reason = string.Format(
                                CultureInfo.InvariantCulture,
                                "{0} of your last {1} dives were {2}, enough to show as a little {3} ({4})",
                                leanCount,
                                deviations.Count,
                                dirWord,
                                bandWord,
                                colorName);
                        }
                    }
                    break;
                default:
                    // Covers band 0 whether from an even split or a lean that met no threshold.
                    reason = "well balanced enough to show as on-par";
                    break;
            }

            string windowDesc = allTime
                ? string.Format(CultureInfo.InvariantCulture, "all {0} dives you've scored this event", deviations.Count)
                : string.Format(CultureInfo.InvariantCulture, "your last {0} dives", deviations.Count);

            return string.Format(
                CultureInfo.InvariantCulture,
                "Judge {0}: after dropping the high and low scores, you scored above the median {1} times, below it {2} times, and right on it {3} times out of {4} - {5}.",
                judgeNo,
                tally.Above,
                tally.Below,
                tally.Even,
                windowDesc,
                reason);
        }
    }
}
