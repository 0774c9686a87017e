/*
 * Holds the editable state of one judging panel: its group, name, round numbers and judge seats.
 * It also offers two helpers. One finds judge names that are entered more than once and reports
 * the seats each name occupies. The other copies the panel, so edits to the copy leave the source
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Windows.Forms;

namespace eJudgeController
{   
    // ============================================================
    // Editable panel model (builder state).
    // ============================================================
    internal class EditablePanel
    {
        public string GroupId { get; set; }
        public string PanelName { get; set; }
        public List<int> Rounds { get; set; } = new List<int>();
        public List<JudgeBuilderEntry> Judges { get; set; } = new List<JudgeBuilderEntry>();

        /// <summary>
        /// Return every judge name (case-insensitively "First Last")
        /// that appears more than once in the given group, followed by
        /// the seats it occupies.
        /// </summary>
        public static List<string> DuplicateJudgeNames(IEnumerable<JudgeBuilderEntry> judges)
        {
            // Entries with a blank first or last name are skipped. Names are matched after
            // trimming and upper-casing, and the output keeps the first entry's spelling. For
            // example, "ann lee" at seat 2 plus "Ann Lee" at seats 1000 and 5 gives "ann lee (Head
            // Ref, Judge 2, Judge 5)".
            return judges
                .Where(j => !string.IsNullOrWhiteSpace(j.FirstName) && !string.IsNullOrWhiteSpace(j.LastName))
                .GroupBy(j => (j.FirstName.Trim() + " " + j.LastName.Trim()).ToUpperInvariant())
                .Where(g => g.Count() > 1)
                .Select(g => g.First().FirstName.Trim() + " " + g.First().LastName.Trim()
                    + " (" + string.Join(", ", g.OrderByDescending(j => IsHeadRefNo(j.JudgeNo))
                                                .ThenBy(j => j.JudgeNo)
                                                .Select(j => JudgeLabel(j.JudgeNo))) + ")")
                .ToList();
        }

        // Head refs are encoded as judgeNo >= 1000.
        private static bool IsHeadRefNo(int judgeNo)
        {
            return judgeNo >= 1000;
        }

        // Human-readable role label used in duplicate-name errors.
        public static string JudgeLabel(int judgeNo)
        {
            // Every number of 1000 or more gets the same "Head Ref" label.
            return IsHeadRefNo(judgeNo) ? "Head Ref" : "Judge " + judgeNo;
        }

        public EditablePanel Clone()
        {
            // The lists and judge entries are new objects, and each entry copy carries JudgeNo,
            // FirstName and LastName.
            return new EditablePanel
            {
                GroupId   = GroupId,
                PanelName = PanelName,
                Rounds    = Rounds.ToList(),
                Judges    = Judges.Select(j => new JudgeBuilderEntry
                {
                    JudgeNo   = j.JudgeNo,
                    FirstName = j.FirstName,
                    LastName  = j.LastName
                }).ToList()
            };
        }
    }
}
