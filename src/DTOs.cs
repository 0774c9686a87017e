/*
 * Plain property-bag classes that carry event setup, panel layout and judge-token data. None holds
 * logic, so any rule about their values lives in the code that fills or reads them. Nesting
 * replaces repeated fields: ConfigureEventRequestDto holds a MeetInfoDto, UploadPanelsRequestDto
 * holds PanelUploadDto items that each hold JudgeSlotUploadDto items, and PanelInfoDto holds
 * JudgeSlotDto items. No property has an initializer, so a new instance starts with null strings,
 * lists and nested objects, zero numbers and false flags.
 */
using System;
using System.Collections.Generic;

namespace eJudgeController
{
    internal class MeetInfoDto
    {
        public string MeetGuid { get; set; }
        public string MeetName { get; set; }
        /// <summary>
        /// StartDate and EndDate default to DateTime.MinValue when never assigned, and nothing here
        /// checks that EndDate falls on or after StartDate.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string FacilityName { get; set; }
        public string FacilityCity { get; set; }
        public string FacilityState { get; set; }
        public string GovBody { get; set; }
    }

    internal class ConfigureEventRequestDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int ExpectedJudgeCount { get; set; }
        public bool AutoSubmit { get; set; }
        /// <summary>
        /// AutoSubmitDelay has no unit or range enforced here and is independent of AutoSubmit, so
        /// a nonzero delay can sit alongside AutoSubmit set to false.
        /// </summary>
        public int AutoSubmitDelay { get; set; }
        public bool ShowSliderValue { get; set; }
        public bool ShowSubmittedAward { get; set; }
        public string PageType { get; set; }
        public string MeetGuid { get; set; }
        public string EventName { get; set; }
        public string EventPin { get; set; }
        /// <summary>
        /// Meet and MeetGuid are separate properties, so nothing keeps MeetGuid equal to
        /// Meet.MeetGuid, and Meet stays null unless assigned.
        /// </summary>
        public MeetInfoDto Meet { get; set; }
        public bool KeepTokens { get; set; }
        public string LicenseKey { get; set; }
        /// <summary>
        /// HeadRefJudgeNo defaults to 0, so this value alone cannot tell an unset head ref from one
        /// explicitly numbered 0.
        /// </summary>
        public int HeadRefJudgeNo { get; set; }
        public bool HeadRefIsScoring { get; set; }
        public bool HasBalkJudge { get; set; }
    }

    internal class ConfigureEventResponseDto
    {
        public string AppToken { get; set; }
        public int JudgeTokensCreated { get; set; }
    }

    internal class ConfigureOutcome
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public int JudgeTokensCreated { get; set; }
    }

    /// <summary>
    /// Mirrors most ConfigureEventRequestDto settings but has no EventPin, Meet, KeepTokens or
    /// LicenseKey, and adds the TokensReady, IsPaused and IsCompleted status flags.
    /// </summary>
    internal class GetEventConfigResponseDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int ExpectedJudgeCount { get; set; }
        public bool AutoSubmit { get; set; }
        public int AutoSubmitDelay { get; set; }
        public bool ShowSliderValue { get; set; }
        public bool ShowSubmittedAward { get; set; }
        public string PageType { get; set; }
        public string MeetGuid { get; set; }
        public string EventName { get; set; }
        public bool TokensReady { get; set; }
        public bool IsPaused { get; set; }
        public bool IsCompleted { get; set; }
        public int HeadRefJudgeNo { get; set; }
        public bool HeadRefIsScoring { get; set; }
        public bool HasBalkJudge { get; set; }
    }

    internal class StartPanelChangeRequestDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        /// <summary>
        /// PanelId is a long here and in every other class that has one, while judge and round
        /// numbers are int.
        /// </summary>
        public long PanelId { get; set; }
        public int RoundNumber { get; set; }
    }

    internal class UpdatePageTypeRequestDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public string PageType { get; set; }
        public string EventPin { get; set; }
    }

    internal class UploadPanelsRequestDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public List<PanelUploadDto> Panels { get; set; }
    }

    internal class PanelUploadDto
    {
        public string PanelName { get; set; }
        /// <summary>
        /// Rounds has no ordering or uniqueness enforced, so a list such as [1, 1, 2] is kept
        /// exactly as given.
        /// </summary>
        public List<int> Rounds { get; set; }
        public List<JudgeSlotUploadDto> Judges { get; set; }
    }

    /// <summary>
    /// Has the same three properties as JudgeSlotDto but is a separate type, so converting between
    /// them means copying each field.
    /// </summary>
    internal class JudgeSlotUploadDto
    {
        public int JudgeNo { get; set; }
        public string JudgeFirstName { get; set; }
        public string JudgeLastName { get; set; }
    }

    internal class CreateDefaultPanelRequestDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int ExpectedJudgeCount { get; set; }
        public List<int> Rounds { get; set; }
    }

    internal class CreateDefaultPanelResponseDto
    {
        public long PanelId { get; set; }
    }

    internal class GenerateTokenRequestDto
    {
        public string EventId { get; set; }
        public string GroupId { get; set; }
        public int JudgeNo { get; set; }
    }

    internal class GenerateTokenResponseDto
    {
        public int JudgeNo { get; set; }
        public string JudgeUrl { get; set; }
    }

    internal class JudgeSlotDto
    {
        public int JudgeNo { get; set; }
        public string JudgeFirstName { get; set; }
        public string JudgeLastName { get; set; }
    }

    internal class JudgeSlotInfoDto
    {
        public int JudgeNo { get; set; }
        public bool IsConnected { get; set; }
        public bool IsHeadRef { get; set; }
        /// <summary>
        /// HeadRefIsScoring appears on each slot as well as on the event configuration, and nothing
        /// here keeps the per-slot value equal to the event-level one.
        /// </summary>
        public bool HeadRefIsScoring { get; set; }
        public bool IsBalkJudge { get; set; }
    }

    internal class PanelInfoDto
    {
        public long PanelId { get; set; }
        public string PanelName { get; set; }
        public List<int> Rounds { get; set; }
        public List<JudgeSlotDto> Judges { get; set; }
    }
}
