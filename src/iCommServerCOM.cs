/*
 * Declares the COM surface through which a VB6 host drives the judging component. It has one main
 * method interface, one dispatch-only event interface that the host sinks, and three method
 * interfaces for panel building, judge-award analysis and network checks. Each member carries an
 * explicit DispId, grouped in a separate numeric range per interface, so late-bound callers
 * resolve members by number rather than by name. Structured data such as panels, awards and
 * athletes crosses the boundary as JSON or CSV strings, which keeps every signature to strings,
 * integers, doubles and booleans.
 */
using System;
using System.Runtime.InteropServices;

namespace eJudgeController
{
    /// <summary>
    /// COM interface the component implements — exposed to VB6 as typelib interface iCommMethods.
    /// </summary>
    [ComVisible(true)]
    [Guid("272BCA2F-24C7-468B-9D1E-25C62B0A1118")]
    public interface iCommMethods
    {
        // ── Desktop client: configuration ────────────────────────────────
        [DispId(1005)] string TestReference(string messageIn);
        [DispId(1010)] void SetServerUrl(string serverBaseUrl);
        /// <summary>
        /// The first 23 parameters here match ShowConfigureDialog's, in the same order, so a change
        /// to one list normally needs the same change to the other. COM passes arguments by
        /// position, so swapping neighbours of the same type, such as the long run of strings,
        /// would silently exchange values at existing callers. Dates travel as strings.
        /// </summary>
        [DispId(1020)] void Configure(
            string eventId, string groupId, string eventPin,
            int expectedJudgeCount, string eventName,
            bool autoSubmit, int autoSubmitDelay,
            bool showSliderValue, bool showSubmittedAward,
            string pageType, bool keepTokens,
            string meetGuid, string meetName,
            string meetStartDate, string meetEndDate,
            string facilityName, string facilityCity, string facilityState,
            string govBody, string licenseKey,
            int headRefJudgeNo, bool headRefIsScoring, bool hasBalkJudge);

        // ── Desktop client: connection ────────────────────────────────────
        [DispId(1030)] void Connect();
        [DispId(1040)] void Disconnect();

        // ── Desktop client: judge management ─────────────────────────────
        [DispId(1050)] void CreateDefaultPanel(int expectedJudgeCount, int maxRounds);
        /// <summary>
        /// Returns void. The only member in this contract that carries a judge URL is the
        /// OnTokenGenerated event.
        /// </summary>
        [DispId(1060)] void GenerateToken(int judgeNo);
        [DispId(1070)] void GetTokenUrl(int judgeNo);
        /// <summary>
        /// The payload is a JSON string whose shape is not fixed by this interface, so the host and
        /// the implementation must agree on it.
        /// </summary>
        [DispId(1080)] void SendAthleteChanged(string athleteJson);
        [DispId(1100)] void SendAllAwards(string awardsJson);

        // ── Desktop client: judge control ─────────────────────────────────
        [DispId(1110)] void RequestReEnterAward(int judgeNo);
        /// <summary>
        /// judgeNo picks one judge. The head ref and balk judge have their own variants further
        /// down, which take no judge number but share the remaining four parameters.
        /// </summary>
        [DispId(1120)] void SendNotification(
            int judgeNo, string message, string notificationType,
            int autoDismissSeconds, bool allowManualDismiss);
        [DispId(1130)] void SendJudgeReplacement(int panelId, int judgeNo);
        [DispId(1140)] void ForceDisconnectJudge(int judgeNo);

        // ── Desktop client: event lifecycle ───────────────────────────────
        [DispId(1150)] void EndJudging(string eventName);
        [DispId(1160)] void CompleteEvent(string eventName);
        [DispId(1170)] void PauseJudging();
        [DispId(1180)] void ResumeJudging();

        // ── Desktop client: head ref / balk judge notifications ───────────
        [DispId(1190)] void SendNotificationToHeadRef(
            string message, string notificationType,
            int autoDismissSeconds, bool allowManualDismiss);
        [DispId(1200)] void SendNotificationToBalkJudge(
            string message, string notificationType,
            int autoDismissSeconds, bool allowManualDismiss);
        /// <summary>
        /// Three fixed slots are flattened into nine scalars: each slot has a dive number and tower
        /// level as strings plus a round count. At most three entries fit, and COM callers must
        /// pass all nine arguments.
        /// </summary>
        [DispId(1260)] void SendBalkJudgeHandstandAlert(
            string r1DiveNum, string r1TowerLevel, int r1Rounds,
            string r2DiveNum, string r2TowerLevel, int r2Rounds,
            string r3DiveNum, string r3TowerLevel, int r3Rounds);

        // ── Desktop client: event configuration ───────────────────────────
        [DispId(1210)] void GetEventConfig(string eventId, string groupId);
        /// <summary>
        /// GetEventConfig returns nothing, while this member returns the configuration directly as
        /// JSON. The event interface also has OnEventConfigReceived, which spreads configuration
        /// fields over separate arguments.
        /// </summary>
        [DispId(1310)] string FetchEventConfigJson(string eventId, string groupId);
        /// <summary>
        /// DispIds here are not in declaration order (1310 sits between 1210 and 1220). Late-bound
        /// callers are unaffected, but for a dual interface the declaration order fixes the vtable
        /// slots, so inserting members mid-list would shift the slots that early-bound callers
        /// depend on.
        /// </summary>
        [DispId(1220)] void StartPanelChange(int panelId, int roundNumber);
        [DispId(1340)] void UpdatePageType(string eventPin, string pageType);

        // ── Panel builder ─────────────────────────────────────────────────
        [DispId(1230)] void UploadPanels(string panelsJson);
        [DispId(1240)] void GetPanels();

        // ── Embedded desktop UI ───────────────────────────────────────────
        [DispId(1250)] void ShowConfigureDialog(
            string eventId, string groupId, string eventPin,
            int expectedJudgeCount, string eventName,
            bool autoSubmit, int autoSubmitDelay,
            bool showSliderValue, bool showSubmittedAward,
            string pageType, bool keepTokens,
            string meetGuid, string meetName,
            string meetStartDate, string meetEndDate,
            string facilityName, string facilityCity, string facilityState,
            string govBody, string licenseKey,
            int headRefJudgeNo, bool headRefIsScoring, bool hasBalkJudge,
            bool isTowerEvent, bool isAlreadyConfigured, int vb6Hwnd);
        /// <summary>
        /// This is the synchronous counterpart of the void GetPanels. FetchPanelsJsonForEvent takes
        /// an explicit event and group instead.
        /// </summary>
        [DispId(1300)] string FetchPanelsJson();
        [DispId(1320)] string FetchPanelsJsonForEvent(string eventId, string groupId);
        [DispId(1330)] int GetConnectedScoringJudgeCount();
        /// <summary>
        /// vb6Hwnd carries the host window handle as a 32-bit integer. The event interface declares
        /// OnEventControlClosed for this dialog.
        /// </summary>
        [DispId(1270)] void ShowEventControlDialog(int currentRound, string panelsJson, int vb6Hwnd);
        [DispId(1350)] void OpenQRSheet();

        // ── Read-only state ───────────────────────────────────────────────
        [DispId(1280)] bool IsStarted { get; }
        /// <summary>
        /// Get-only, so COM clients can read these flags but not set them. The DispId applies to
        /// the getter.
        /// </summary>
        [DispId(1290)] bool IsPaused  { get; }

        // ── Configure / start dialog support ──────────────────────────────

        [DispId(1360)] string FetchGroupIdsCsv();

        /// <summary>
        /// This dialog returns a bool, and the event interface also declares OnPanelsDialogClosed
        /// with a saved flag.
        /// </summary>
        [DispId(1370)] bool ShowPanelsDialog(
            string serverUrl, string eventName, string eventId,
            string meetName, string meetGuid,
            int numRounds, int numJudges, int vb6Hwnd);

        [DispId(1380)] string FetchEventPanelsJson(string eventId);
        [DispId(1390)] string GetEventPanelsDescription(string serverUrl, string eventId);

        [DispId(1400)] string FetchConfiguredGroupIdsCsv(string serverUrl, string eventId);
    }

    /// <summary>
    /// COM event interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("8CB6F194-8BCB-4098-A3F3-415152EBF821")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iCommEvents
    {
        /// <summary>
        /// iCommEvents is dispatch-only, so sinks such as VB6 WithEvents handlers are invoked
        /// through IDispatch by these DispIds. Renumbering one would disconnect existing handlers.
        /// </summary>
        [DispId(2010)] void OnConnected();
        [DispId(2020)] void OnDisconnected(string reason);
        [DispId(2030)] void OnReconnecting();
        [DispId(2040)] void OnReconnected();
        [DispId(2050)] void OnError(string source, string message);
        /// <summary>
        /// Carries a count of created judge tokens rather than the tokens themselves.
        /// </summary>
        [DispId(2060)] void OnConfigured(int judgeTokensCreated);
        [DispId(2070)] void OnPanelCreated(int panelId);
        [DispId(2080)] void OnTokenGenerated(int judgeNo, string judgeUrl);
        /// <summary>
        /// eventId and groupId travel with every award so a single sink can tell concurrent events
        /// apart. The award itself is a double, with awardId as its integer key.
        /// </summary>
        [DispId(2090)] void OnAwardReceived(
            string eventId, string groupId, int judgeNo, int diverOrder,
            int currentRound, double awardValue, int awardId);
        [DispId(2100)] void OnJudgeLost(string eventId, string groupId, int judgeNo);
        [DispId(2110)] void OnJudgeReturned(string eventId, string groupId, int judgeNo);
        [DispId(2120)] void OnJudgeNameUpdated(
            string eventId, string groupId, int judgeNo, string firstName, string lastName);
        [DispId(2130)] void OnPanelTransition(
            string eventId, string groupId, int panelId, int roundNumber,
            string judgesJson, string currentDiverJson);

        // Head Ref / Balk Judge events
        [DispId(2140)] void OnHeadRefCall(string eventId, string groupId, string callCode);
        /// <summary>
        /// Sixteen arguments repeat many of Configure's fields and add three state flags:
        /// tokensReady, isPaused and isCompleted.
        /// </summary>
        [DispId(2150)] void OnEventConfigReceived(
            string eventId, string groupId,
            int expectedJudgeCount, bool autoSubmit, int autoSubmitDelay,
            bool showSliderValue, bool showSubmittedAward,
            string pageType, string meetGuid, string eventName,
            bool tokensReady, bool isPaused, bool isCompleted,
            int headRefJudgeNo, bool headRefIsScoring, bool hasBalkJudge);
        [DispId(2160)] void OnPanelsReceived(string panelsJson);
        [DispId(2170)] void OnEventControlClosed();
        /// <summary>
        /// The saved flag lets the host tell a saved configuration from a cancelled one.
        /// </summary>
        [DispId(2180)] void OnConfigureDialogClosed(bool saved);
        [DispId(2190)] void OnPanelsDialogClosed(bool saved);
    }

    // ── Sub-object interfaces ─────────────────────────────────────────────────

    [ComVisible(true)]
    [Guid("A9AE8D3A-4779-4130-81C6-DF46AA53E1D4")]
    public interface iJudgePanelBuilderMethods
    {
        /// <summary>
        /// The builder methods address panels by panelName, and rounds is passed as a string.
        /// GetOutputJson returns the assembled result as JSON.
        /// </summary>
        [DispId(3010)] void LoadPanelsJson(string panelsJson);
        [DispId(3020)] void AddPanel(string panelName, int numJudges, string rounds, bool headRefIsScoring, int headRefJudgeNo);
        [DispId(3030)] void SetJudgeName(string panelName, int judgeNo, string firstName, string lastName);
        [DispId(3040)] void SetRounds(string panelName, string rounds);
        [DispId(3050)] string GetOutputJson();
        /// <summary>
        /// Takes the current round and answers with a bool. GetPanelNameForRound and
        /// PanelRoundsDesc take a round number and return strings.
        /// </summary>
        [DispId(3060)] bool NewPanelNextRound(int currentRound);
        [DispId(3070)] string GetPanelNameForRound(int round);
        [DispId(3080)] string PanelRoundsDesc(int round);
    }

    [ComVisible(true)]
    [Guid("7ADB7934-34F0-4672-B5C0-7E4E41B703B4")]
    public interface iJudgeAnalyzerMethods
    {
        /// <summary>
        /// LoadHistoricalAward has the same signature. The separate session-level and all-time
        /// getters below are paired the same way, one for each scope.
        /// </summary>
        [DispId(4010)] void AnalyzeJudgeAwards(int currentRound, string diverId, string awardsCsv);
        // Session-level band:
        [DispId(4020)] int GetJudgeAnalysisBand(int judgeNo);
        // All-time band:
        [DispId(4040)] int GetJudgeAnalysisBandAllTime(int judgeNo);
        /// <summary>
        /// Returns a double average over dives. The two panel-difference getters split into session
        /// and all-time scopes like the bands.
        /// </summary>
        [DispId(4030)] double AverageSecondsPerDive();
        [DispId(4050)] double GetAveragePanelDifference();
        [DispId(4060)] double GetAveragePanelDifferenceAllTime();
        [DispId(4070)] void LoadHistoricalAward(int currentRound, string diverId, string awardsCsv);
        /// <summary>
        /// Returns a text summary as a string, which VB6 can display directly.
        /// </summary>
        [DispId(4080)] string GetDiagnosticsSummary();
        [DispId(4090)] string GetJudgeRatingExplanation(int judgeNo);
        [DispId(4100)] string GetJudgeRatingExplanationAllTime(int judgeNo);
    }

    [ComVisible(true)]
    [Guid("40657C06-9A5C-4D11-9717-CBF4142CFA6B")]
    public interface iNetworkAnalyzerMethods
    {
        /// <summary>
        /// Returns only a bool. RunNetworkDiagnostic returns its findings as a string.
        /// </summary>
        [DispId(5010)] bool HasInternetConnection();
        [DispId(5020)] string RunNetworkDiagnostic();
    }

    // ── Network diagnostics ───────────────────────────────────────────────────
    internal enum ConnectivityIssue
    {
        /// <summary>
        /// The enum is internal and so not exposed through COM. Members take the default values 0
        /// to 5, so None is 0, which is also the default value of an unset field of this type.
        /// </summary>
        None,
        NoNetworkHardware,
        AuthenticatingProxy,
        AppSpecificallyBlocked,
        NorneViaSpecificallyBlocked,
        NoInternetAtAll
    }
}
