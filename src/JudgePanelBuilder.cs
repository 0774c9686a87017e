/*
 * Keeps the judging panels for a setup screen in memory and converts them to and from JSON.
 * LoadPanelsJson replaces the whole list from PanelInfoDto data. AddPanel, SetJudgeName and
 * SetRounds then edit panels, matched by name ignoring case. The round queries return the first
 * panel whose list contains a given round. GetOutputJson writes the panels, ordered by earliest
 * round, as PanelUploadDto objects. Loading discards every panel already held, so it has to run
 * before any edits that should survive.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace eJudgeController
{
    // Internal mutable representation of a single panel being built in the setup screen.
    // Not COM-visible — only the JSON string survives the trip to the UI.
    internal class PanelBuilderEntry
    {
        public string PanelName { get; set; }
        public List<int> Rounds { get; set; }                // 1-based round numbers
        public List<JudgeBuilderEntry> Judges { get; set; }  // ordered by JudgeNo
    }

    internal class JudgeBuilderEntry
    {
        public int JudgeNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    [ComVisible(true), Guid("90042782-7A9A-4D44-93C4-7EE9E50E5BEA"), ClassInterface(ClassInterfaceType.None)]
    [ProgId("eJudgeController.JudgePanelBuilder")]
    public class JudgePanelBuilder : iJudgePanelBuilderMethods
    {
        private List<PanelBuilderEntry> _panels = new List<PanelBuilderEntry>();

        // -------------------------------------------------------------------------
        // Interface methods
        // -------------------------------------------------------------------------

        public void LoadPanelsJson(string panelsJson)
        {
            // The list is reset before parsing, so a blank payload, or one that fails to
            // deserialize, leaves no panels behind from an earlier load.
            _panels = new List<PanelBuilderEntry>();

            if (string.IsNullOrWhiteSpace(panelsJson)) return;

            try
            {
                List<PanelInfoDto> dtos = JsonConvert.DeserializeObject<List<PanelInfoDto>>(panelsJson);
                if (dtos == null) return;

                foreach (PanelInfoDto dto in dtos)
                {
                    // Null Rounds or Judges become empty lists, so the later Contains and Judges
                    // lookups never meet null. Judges keep their JSON order here and are sorted
                    // only on output.
                    _panels.Add(new PanelBuilderEntry
                    {
                        PanelName = dto.PanelName,
                        Rounds = dto.Rounds ?? new List<int>(),
                        Judges = (dto.Judges ?? new List<JudgeSlotDto>())
                                    .Select(j => new JudgeBuilderEntry
                                    {
                                        JudgeNo = j.JudgeNo,
                                        FirstName = j.JudgeFirstName,
                                        LastName = j.JudgeLastName
                                    })
                                    .ToList()
                    });
                }
            }
            catch { }
        }

        public void AddPanel(string panelName, int numJudges, string rounds,
                             bool headRefIsScoring, int headRefJudgeNo)
        {
            // Replace if a panel with this name already exists
            _panels.RemoveAll(p => string.Equals(p.PanelName, panelName, StringComparison.OrdinalIgnoreCase));

            // Build judge slot list
            // Judges 1..numJudges are standard scoring judges (numbered sequentially)
            // If head ref is NOT scoring, they fill the highest slot separately
            List<JudgeBuilderEntry> judges = new List<JudgeBuilderEntry>();

            // Example: numJudges 5 with headRefIsScoring false gives slots 1 to 6, and slot 6 is
            // the head ref. A numJudges of zero or less adds no scoring slots.
            for (int i = 1; i <= numJudges; i++)
            {
                judges.Add(new JudgeBuilderEntry { JudgeNo = i });
            }

            if (!headRefIsScoring)
            {
                // Head ref fills the next slot above all scoring judges
                judges.Add(new JudgeBuilderEntry { JudgeNo = numJudges + 1 });
            }

            _panels.Add(new PanelBuilderEntry
            {
                PanelName = panelName,
                Rounds = ParseRounds(rounds),
                Judges = judges
            });
        }

        public void SetJudgeName(string panelName, int judgeNo, string firstName, string lastName)
        {
            // Naming a judge on a panel that doesn't exist yet creates that panel with no rounds.
            PanelBuilderEntry panel = GetOrCreatePanel(panelName);
            JudgeBuilderEntry judge = panel.Judges.FirstOrDefault(j => j.JudgeNo == judgeNo);

            if (judge == null)
            {
                judge = new JudgeBuilderEntry { JudgeNo = judgeNo };
                // An unknown judge number is appended at the end rather than inserted in order.
                // GetOutputJson sorts by JudgeNo, so the output stays ordered.
                panel.Judges.Add(judge);
            }

            judge.FirstName = firstName;
            judge.LastName = lastName;
        }

        public void SetRounds(string panelName, string rounds)
        {
            // The new list replaces the old one entirely, and entries that don't parse are dropped
            // without notice.
            GetOrCreatePanel(panelName).Rounds = ParseRounds(rounds);
        }

        public bool NewPanelNextRound(int currentRound)
        {
            // Example: panel A holds rounds 1-3 and panel B holds 4-6. Round 3 returns true, round
            // 2 returns false (A both times), and round 6 returns false because no panel holds
            // round 7.
            PanelBuilderEntry current = _panels.FirstOrDefault(p => p.Rounds.Contains(currentRound));
            PanelBuilderEntry next = _panels.FirstOrDefault(p => p.Rounds.Contains(currentRound + 1));

            if (current == null || next == null)
                return false;

            return !string.Equals(current.PanelName, next.PanelName, StringComparison.OrdinalIgnoreCase);
        }

        public string GetPanelNameForRound(int round)
        {
            // If two panels list the same round, the one added earlier to _panels wins.
            // PanelRoundsDesc resolves the same way.
            PanelBuilderEntry panel = _panels.FirstOrDefault(p => p.Rounds.Contains(round));
            return panel == null ? string.Empty : panel.PanelName;
        }

        public string PanelRoundsDesc(int round)
        {
            PanelBuilderEntry panel = _panels.FirstOrDefault(p => p.Rounds.Contains(round));

            if (panel == null)
                return string.Empty;

            return CollapseRounds(panel.Rounds);
        }

        // Collapses a set of round numbers into a compressed description.
        // Consecutive ranges are grouped with a hyphen rather than listed out member by member.
        // e.g. {1,2,3,4,5,6} -> "1-6",  {1,2,3,5,7,8,9} -> "1-3, 5, 7-9",  {2,4} -> "2, 4"
        internal static string CollapseRounds(IEnumerable<int> roundList)
        {
            // Distinct makes "1,1,2" collapse to "1-2" instead of breaking the run at the repeated
            // 1.
            List<int> sorted = roundList.Distinct().OrderBy(r => r).ToList();
            List<string> parts = new List<string>();

            for (int i = 0; i < sorted.Count; i++)
            {
                int start = sorted[i];
                int end = start;

                // Trace for {1,2,3,5}: start is 1 and end climbs to 3, then stops because 5 is not
                // 4, giving "1-3". The loop's i now points at 3, so the next pass starts at 5 and
                // gives "5".
                while (i + 1 < sorted.Count && sorted[i + 1] == end + 1)
                {
                    end = sorted[++i];
                }

                parts.Add(start == end ? start.ToString() : string.Format("{0}-{1}", start, end));
            }

            return string.Join(", ", parts);
        }

        public string GetOutputJson()
        {
            try
            {
                // Sort panels by earliest round
                List<PanelUploadDto> dtos = _panels
                    .OrderBy(p => p.Rounds.Count > 0 ? p.Rounds.Min() : int.MaxValue)
                    .Select(p => new PanelUploadDto
                    {
                        PanelName = p.PanelName,
                        Rounds = p.Rounds,
                        Judges = p.Judges.OrderBy(j => j.JudgeNo)
                                        .Select(j => new JudgeSlotUploadDto
                                        {
                                            JudgeNo = j.JudgeNo,
                                            JudgeFirstName = j.FirstName,
                                            JudgeLastName  = j.LastName
                                        })
                                        .ToList()
                    })
                    .ToList();

                return JsonConvert.SerializeObject(dtos);
            }
            catch
            {
                // On any failure the caller still gets a valid, empty JSON array.
                return "[]";
            }
        }

        // -------------------------------------------------------------------------
        // Private helpers
        // -------------------------------------------------------------------------

        private List<int> ParseRounds(string rounds)
        {
            List<int> result = new List<int>();

            if (string.IsNullOrWhiteSpace(rounds))
                return result;

            foreach (string part in rounds.Split(','))
            {
                // Parts that aren't integers are skipped rather than failing the whole string: "1,
                // 2,,x,4" gives [1, 2, 4]. Duplicates, zero and negative numbers are kept.
                if (int.TryParse(part.Trim(), out int r))
                    result.Add(r);
            }

            return result;
        }

        private PanelBuilderEntry GetOrCreatePanel(string panelName)
        {
            // The case-insensitive match is the same one AddPanel uses when it replaces a panel,
            // so "Panel A" and "panel a" refer to one panel.
            PanelBuilderEntry panel = _panels.FirstOrDefault(p =>
                string.Equals(p.PanelName, panelName, StringComparison.OrdinalIgnoreCase));

            if (panel == null)
            {
                panel = new PanelBuilderEntry
                {
                    PanelName = panelName,
                    Rounds = new List<int>(),
                    Judges = new List<JudgeBuilderEntry>()
                };
                _panels.Add(panel);
            }

            return panel;
        }
    }
}
