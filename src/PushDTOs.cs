/*
 * Property-bag payload classes for diver, award, judge connection, judge name, panel transition
 * and head-ref call data. Every one of them starts with EventId and GroupId, which identify the
 * event group the payload belongs to. PanelTransitionPayloadDto reuses JudgeSlotDto and
 * NextDiverPayloadDto rather than redefining their fields.
 */
using System.Collections.Generic;

namespace eJudgeController
{
    internal class NextDiverPayloadDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int DiverOrder { get; set; }
        public int CurrentRound { get; set; }
        public int MaxRounds { get; set; }
        public string AthleteName { get; set; }
        public string Gender { get; set; }
        public string AgeYear { get; set; }
        public string Team { get; set; }
        public string DiveNum { get; set; }
        public string DiveDesc { get; set; }
        /// <summary>
        /// DiveDD is a decimal, so a value such as 2.3 is held exactly rather than as a binary
        /// fraction. It defaults to 0 when unset.
        /// </summary>
        public decimal DiveDD { get; set; }
        public string Board { get; set; }
        /// <summary>
        /// EndsAt is a string rather than a DateTime, so no format is checked here and any parsing
        /// falls to the reader.
        /// </summary>
        public string EndsAt { get; set; }
        public string EventName { get; set; }
        public string AthletePhotoUrl { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The Diver2-prefixed properties repeat the athlete fields under a second prefix. They
        /// stay null unless assigned, so readers must handle a payload without them.
        /// </summary>
        public string Diver2FirstName { get; set; }
        public string Diver2LastName { get; set; }
        public string Diver2Gender { get; set; }
        public string Diver2AgeYear { get; set; }
        public string Diver2Team { get; set; }
        public string Diver2CEID { get; set; }
        public string Diver2AthletePhotoUrl { get; set; }
    }

    internal class AwardReceivedPayloadDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int JudgeNo { get; set; }
        public int DiverOrder { get; set; }
        public int CurrentRound { get; set; }
        public decimal AwardValue { get; set; }
        public long AwardId { get; set; }
    }

    /// <summary>
    /// JudgeLostPayloadDto and JudgeReturnedPayloadDto have identical properties, so only the type
    /// itself tells the two apart.
    /// </summary>
    internal class JudgeLostPayloadDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int JudgeNo { get; set; }
    }

    internal class JudgeReturnedPayloadDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int JudgeNo { get; set; }
    }

    internal class JudgeNameUpdatedPayloadDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int JudgeNo { get; set; }
        public string JudgeFirstName { get; set; }
        public string JudgeLastName { get; set; }
    }

    internal class PanelTransitionPayloadDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public long PanelId { get; set; }
        public int RoundNumber { get; set; }
        public List<JudgeSlotDto> Judges { get; set; }
        public NextDiverPayloadDto CurrentDiver { get; set; }
    }

    internal class HeadRefCallPayloadDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public string CallCode { get; set; }
    }
}
