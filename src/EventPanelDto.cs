/*
 * Holds one event panel from the server: its group, name, covered round numbers and judge slots.
 */
using System.Collections.Generic;

namespace eJudgeController
{
    class EventPanelDto
    {
        public long PanelId { get; set; }
        public string GroupId { get; set; }
        public string PanelName { get; set; }          // e.g. "Panel 1", "Panel 2"…
        public List<int> Rounds { get; set; }
        public List<JudgeSlotDto> Judges { get; set; }
    }
}
