/*
 * Bridges a COM host (the window handle parameters are named after VB6) to an eJudge scoring
 * server. It uses plain HTTP calls for setup and queries, and a SignalR hub connection for live
 * judging traffic. The host calls SetServerUrl first, then Configure, which stores the app token
 * and the event and group ids that almost every later call sends. Connect then registers with the
 * hub using that token. Most methods return at once and report back by raising COM events from
 * thread-pool threads. The Fetch and Get methods with return values block until the HTTP call
 * finishes, and the Show methods open WinForms dialogs owned by a host window.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace eJudgeController
{
    /// <summary>
    /// ClassInterfaceType.None exposes no generated class interface, so COM clients see only the
    /// iCommMethods methods. ComSourceInterfaces publishes the C# events below as connection-point
    /// events through iCommEvents, and the ProgId is the name a COM client creates the object by.
    /// </summary>
    [ComVisible(true)]
    [Guid("C5968A83-E59F-4656-BFEC-E1CA7E2A63B1")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iCommEvents))]
    [ProgId("eJudgeController.eJudgeCommAPI")]
    public class eJudgeCommAPI : iCommMethods
    {
        // ---------------- HTTP ----------------
        internal static readonly HttpClient _http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(10)
        };

        /// <summary>
        /// Runs once per process before the type is first used. Assigning rather than OR-ing sets
        /// the allowed protocol set to TLS 1.2 alone for every ServicePointManager-based connection
        /// in the process, including the shared HttpClient.
        /// </summary>
        static eJudgeCommAPI()
        {
            // This must happen before the first request over a connection; connections already
            // open keep whatever protocol they negotiated.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Every HTTP and hub URL is built from this value, so SetServerUrl has to run before any
        /// other call. While it is null, ApiUrl and Connect throw, and the async methods turn that
        /// into OnError.
        /// </summary>
        private string _serverBaseUrl;
        /// <summary>
        /// Returned by a successful ConfigureCoreAsync and sent only with RegisterApp, both on the
        /// first Connect and after each reconnect.
        /// </summary>
        private string _appToken;
        /// <summary>
        /// Set only when a Configure succeeds. The HTTP calls and hub methods that take no event id
        /// read this and _groupId, so they are meant to run after Configure.
        /// </summary>
        private string _eventId;
        private string _groupId;
        private string _eventName;
        /// <summary>
        /// Stored as passed to Configure. The Head Ref's judge number is derived from it separately
        /// and kept in _headRefJudgeNo.
        /// </summary>
        private int _expectedJudgeCount;
        /// <summary>
        /// Holds the judge number actually sent to the server: the caller's value when the Head Ref
        /// scores, otherwise expectedJudgeCount + 1.
        /// </summary>
        private int _headRefJudgeNo;
        private bool _headRefIsScoring;
        private bool _hasBalkJudge;

        // ---------------- SignalR ----------------
        private HubConnection _connection;
        /// <summary>
        /// Replaced on each Connect and set to null by Disconnect. InvokeHub treats null as not
        /// connected.
        /// </summary>
        private IHubProxy _hub;
        /// <summary>
        /// True only after Start and RegisterApp have both succeeded. It is cleared by the Closed
        /// event, Disconnect, EndJudging and CompleteEvent.
        /// </summary>
        private bool _isStarted;
        /// <summary>
        /// Records only the last pause or resume request sent; the server does not confirm it.
        /// </summary>
        private bool _isPaused;

        // ---------------- Delegates ----------------
        public delegate void OnAwardReceivedDelegate(string eventId, string groupId, int judgeNo, int diverOrder, int currentRound, double awardValue, int awardId);
        public delegate void OnConfigureDialogClosedDelegate(bool saved);
        public delegate void OnConfiguredDelegate(int judgeTokensCreated);
        public delegate void OnConnectedDelegate();
        public delegate void OnDisconnectedDelegate(string reason);
        public delegate void OnErrorDelegate(string source, string message);
        public delegate void OnEventConfigReceivedDelegate(string eventId, string groupId, int expectedJudgeCount, bool autoSubmit, int autoSubmitDelay, bool showSliderValue, bool showSubmittedAward, string pageType, string meetGuid, string eventName, bool tokensReady, bool isPaused, bool isCompleted, int headRefJudgeNo, bool headRefIsScoring, bool hasBalkJudge);
        public delegate void OnEventControlClosedDelegate();
        public delegate void OnHeadRefCallDelegate(string eventId, string groupId, string callCode);
        public delegate void OnJudgeLostDelegate(string eventId, string groupId, int judgeNo);
        public delegate void OnJudgeNameUpdatedDelegate(string eventId, string groupId, int judgeNo, string firstName, string lastName);
        public delegate void OnJudgeReturnedDelegate(string eventId, string groupId, int judgeNo);
        public delegate void OnPanelCreatedDelegate(int panelId);
        public delegate void OnPanelTransitionDelegate(string eventId, string groupId, int panelId, int roundNumber, string judgesJson, string currentDiverJson);
        public delegate void OnPanelsDialogClosedDelegate(bool saved);
        public delegate void OnPanelsReceivedDelegate(string panelsJson);
        public delegate void OnReconnectedDelegate();
        public delegate void OnReconnectingDelegate();
        public delegate void OnTokenGeneratedDelegate(int judgeNo, string judgeUrl);

        // ---------------- Events ----------------
        public event OnConnectedDelegate OnConnected;
        public event OnDisconnectedDelegate OnDisconnected;
        public event OnReconnectingDelegate OnReconnecting;
        public event OnReconnectedDelegate OnReconnected;
        public event OnErrorDelegate OnError;
        public event OnConfiguredDelegate OnConfigured;
        public event OnPanelCreatedDelegate OnPanelCreated;
        public event OnTokenGeneratedDelegate OnTokenGenerated;
        public event OnAwardReceivedDelegate OnAwardReceived;
        public event OnJudgeLostDelegate OnJudgeLost;
        public event OnJudgeReturnedDelegate OnJudgeReturned;
        public event OnJudgeNameUpdatedDelegate OnJudgeNameUpdated;
        public event OnPanelTransitionDelegate OnPanelTransition;
        public event OnHeadRefCallDelegate OnHeadRefCall;
        public event OnEventConfigReceivedDelegate OnEventConfigReceived;
        public event OnPanelsReceivedDelegate OnPanelsReceived;
        public event OnEventControlClosedDelegate OnEventControlClosed;
        public event OnConfigureDialogClosedDelegate OnConfigureDialogClosed;
        public event OnPanelsDialogClosedDelegate OnPanelsDialogClosed;

        // ---------------- Helpers ----------------

        private string ApiUrl(string relativePath)
        {
            // Trimming both sides yields exactly one slash at each join. For example, a base of
            // "srv/" and a path of "/events/configure" give "srv/api/ejudge/events/configure".
            return _serverBaseUrl.TrimEnd('/') + "/api/ejudge/" + relativePath.TrimStart('/');
        }

        /// <summary>
        /// Both the source and the message go to the host. The source is the name of the public
        /// method or hub call that failed, and the message is usually "HTTP &lt;code&gt;:
        /// &lt;body&gt;" or an exception text.
        /// </summary>
        private void FireError(string source, string message)
        {
            // Discarding handler exceptions keeps a faulty host handler from crashing a background
            // task or hiding the error being reported.
            try { OnError?.Invoke(source, message); }
            catch { }
        }

        /// <summary>
        /// Adds only one level of inner exception. An HttpRequestException wrapping a WebException,
        /// for example, becomes "outer message (inner message)", which is usually where the network
        /// cause is.
        /// </summary>
        private static string ExMessage(Exception ex)
        {
            return ex.InnerException != null
                ? $"{ex.Message} ({ex.InnerException.Message})"
                : ex.Message;
        }

        /// <summary>
        /// Invokes a host callback, swallowing any exception raised by the
        /// host's event handler so it doesn't escape on this worker thread.
        /// </summary>
        private void Fire(Action action)
        {
            try { action(); }
            catch { }
        }

        // Read-only access to internal state, for auxiliary forms (EventConfigForm)
        internal string ServerBaseUrl => _serverBaseUrl;
        internal string EventId => _eventId;
        internal string GroupId => _groupId;
        internal string EventName => _eventName;
        internal int ExpectedJudgeCount => _expectedJudgeCount;
        internal int HeadRefJudgeNo => _headRefJudgeNo;
        internal bool HeadRefIsScoring => _headRefIsScoring;
        internal bool HasBalkJudge => _hasBalkJudge;

        public bool IsStarted => _isStarted;
        public bool IsPaused => _isPaused;

        // ---------------- Misc ----------------

        public string TestReference(string messageIn)
        {
            // Echoes the input unchanged, so a host can check that calls and string marshalling
            // through COM work.
            return messageIn; // round-trip COM interop test
        }

        public void SetServerUrl(string serverBaseUrl)
        {
            // Stored as given. Trailing slashes are tolerated because each URL builder trims them.
            _serverBaseUrl = serverBaseUrl;
        }

        // ---------------- ConfigureEvent ----------------
        // Calls POST /api/ejudge/events/configure. Sets _appToken, _eventId,
        // _groupId, _eventName, _expectedJudgeCount, and _headRef* on success.
        // If headRefIsScoring is False, the Head Ref is assigned judge number
        // expectedJudgeCount + 1.

        public void Configure(
            string eventId,
            string groupId,
            string eventPin,
            int expectedJudgeCount,
            string eventName,
            bool autoSubmit,
            int autoSubmitDelay,
            bool showSliderValue,
            bool showSubmittedAward,
            string pageType,
            bool keepTokens,
            // meet info
            string meetGuid,
            string meetName,
            string meetStartDate,
            string meetEndDate,
            string facilityName,
            string facilityCity,
            string facilityState,
            string govBody,
            string licenseKey,
            int headRefJudgeNo,
            bool headRefIsScoring,
            bool hasBalkJudge)
        {
            // Runs in the background; completion is reported via OnConfigured or OnError.
            Task.Run(async () =>
            {
                // ConfigureCoreAsync catches every exception and returns a failure outcome
                // instead, so this task never faults. The only results the host sees are the two
                // events below.
                var outcome = await ConfigureCoreAsync(
                    eventId, groupId, eventPin, expectedJudgeCount, eventName,
                    autoSubmit, autoSubmitDelay, showSliderValue, showSubmittedAward,
                    pageType, keepTokens, meetGuid, meetName, meetStartDate, meetEndDate,
                    facilityName, facilityCity, facilityState, govBody, licenseKey,
                    headRefJudgeNo, headRefIsScoring, hasBalkJudge).ConfigureAwait(false);

                // JudgeTokensCreated is passed through from the server response without any check.
                if (outcome.Success)
                    Fire(() => OnConfigured?.Invoke(outcome.JudgeTokensCreated));
                else
                    FireError("Configure", outcome.ErrorMessage);
            });
        }

        /// <summary>
        /// Returns an outcome instead of raising events, so a caller inside the process can await
        /// the result directly. The fire-and-forget Configure wraps it with events for COM.
        /// </summary>
        internal async Task<ConfigureOutcome> ConfigureCoreAsync(
            string eventId,
            string groupId,
            string eventPin,
            int expectedJudgeCount,
            string eventName,
            bool autoSubmit,
            int autoSubmitDelay,
            bool showSliderValue,
            bool showSubmittedAward,
            string pageType,
            bool keepTokens,
            string meetGuid,
            string meetName,
            string meetStartDate,
            string meetEndDate,
            string facilityName,
            string facilityCity,
            string facilityState,
            string govBody,
            string licenseKey,
            int headRefJudgeNo,
            bool headRefIsScoring,
            bool hasBalkJudge)
        {
            // Every failure, from date parsing and network errors to the timeout and a bad
            // response body, lands in the single catch and is returned as a failure. Stored fields
            // change only after a successful parse.
            try
            {
                // For example, with expectedJudgeCount 5 and headRefIsScoring false, the Head Ref
                // becomes judge 6 whatever headRefJudgeNo was passed. When the Head Ref scores,
                // the caller's number is used unchanged.
                int actualHeadRefJudgeNo = headRefIsScoring
                    ? headRefJudgeNo
                    : expectedJudgeCount + 1;

                // Only the exact yyyy-MM-dd form is accepted, parsed with the invariant culture so
                // the host's regional settings play no part. Any other form throws
                // FormatException, which fails the call before any request is sent.
                var start = DateTime.ParseExact(meetStartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                var end = DateTime.ParseExact(meetEndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                var meet = new MeetInfoDto
                {
                    MeetGuid = meetGuid,
                    MeetName = meetName,
                    StartDate = start,
                    EndDate = end,
                    FacilityName = facilityName,
                    FacilityCity = facilityCity,
                    FacilityState = facilityState,
                    GovBody = govBody
                };

                // The Head Ref number sent is the adjusted one, so the server and the locally
                // stored _headRefJudgeNo always agree.
                var request = new ConfigureEventRequestDto
                {
                    EventId = eventId,
                    GroupId = groupId,
                    EventPin = eventPin,
                    ExpectedJudgeCount = expectedJudgeCount,
                    EventName = eventName,
                    AutoSubmit = autoSubmit,
                    AutoSubmitDelay = autoSubmitDelay,
                    ShowSliderValue = showSliderValue,
                    ShowSubmittedAward = showSubmittedAward,
                    PageType = pageType,
                    KeepTokens = keepTokens,
                    Meet = meet,
                    LicenseKey = licenseKey,
                    HeadRefJudgeNo = actualHeadRefJudgeNo,
                    HeadRefIsScoring = headRefIsScoring,
                    HasBalkJudge = hasBalkJudge
                };

                // Each request body is the DTO serialized by Newtonsoft.Json with default settings
                // and sent as UTF-8 JSON. The other POST calls in this class build their bodies
                // the same way.
                var content = new StringContent(
                    Newtonsoft.Json.JsonConvert.SerializeObject(request),
                    Encoding.UTF8,
                    "application/json");

                // Uses the shared client with its 10-second timeout. A timeout surfaces as a
                // cancellation exception, which is caught below.
                HttpResponseMessage response = await _http.PostAsync(ApiUrl("events/configure"), content).ConfigureAwait(false);

                // A non-success status returns before any stored field is touched, so a rejected
                // reconfigure leaves the previous event's state and token in place.
                if (!response.IsSuccessStatusCode)
                {
                    string err = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return new ConfigureOutcome
                    {
                        Success = false,
                        ErrorMessage = $"HTTP {(int)response.StatusCode}: {err}"
                    };
                }

                // A missing or "null" body deserializes to null, and the next line then throws and
                // is reported as a failure. _appToken is the first field assigned, so nothing
                // changes in that case either.
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigureEventResponseDto>(body);

                // Together these fields form the current event context that Connect, the panel and
                // token calls, and the hub methods all read.
                _appToken = result.AppToken;
                _eventId = eventId;
                _groupId = groupId;
                _eventName = eventName;
                _expectedJudgeCount = expectedJudgeCount;
                _headRefJudgeNo = actualHeadRefJudgeNo;
                _headRefIsScoring = headRefIsScoring;
                _hasBalkJudge = hasBalkJudge;

                return new ConfigureOutcome
                {
                    Success = true,
                    JudgeTokensCreated = result.JudgeTokensCreated
                };
            }
            catch (Exception ex)
            {
                return new ConfigureOutcome { Success = false, ErrorMessage = ExMessage(ex) };
            }
        }

        // ---------------- Connect (SignalR) ----------------

        public void Connect()
        {
            // Connect returns at once. The host learns the result from OnConnected or from OnError
            // with source "Connect".
            Task.Run(async () =>
            {
                try
                {
                    // The hub endpoint sits outside the /api/ejudge prefix that ApiUrl adds, so
                    // this URL is built by hand.
                    string hubUrl = _serverBaseUrl.TrimEnd('/') + "/hubs/scoring";
                    // Each Connect builds a new connection and proxy and replaces the old ones,
                    // stopping the old connection first so its handlers no longer raise host
                    // events; Connect is expected to follow Configure so the registration carries
                    // a valid token.
                    _connection?.Stop();
                    // The proxy is created before Start because the classic SignalR client fixes
                    // which hubs a connection subscribes to when it starts.
                    _connection = new HubConnection(hubUrl);
                    _hub = _connection.CreateHubProxy("scoringHub");

                    // === HUB -> host event wiring ===

                    _hub.On<AwardReceivedPayloadDto>("awardReceived", p =>
                        Fire(() => OnAwardReceived?.Invoke(
                            p.EventId, p.GroupId, p.JudgeNo, p.DiverOrder, p.CurrentRound,
                            (double)p.AwardValue, (int)p.AwardId)));

                    // Each hub message is unpacked from its payload DTO into the flat argument
                    // list of the matching COM event.
                    _hub.On<JudgeLostPayloadDto>("judgeLost", p =>
                        Fire(() => OnJudgeLost?.Invoke(p.EventId, p.GroupId, p.JudgeNo)));

                    _hub.On<JudgeReturnedPayloadDto>("judgeReturned", p =>
                        Fire(() => OnJudgeReturned?.Invoke(p.EventId, p.GroupId, p.JudgeNo)));

                    _hub.On<JudgeNameUpdatedPayloadDto>("judgeNameUpdated", p =>
                        Fire(() => OnJudgeNameUpdated?.Invoke(
                            p.EventId, p.GroupId, p.JudgeNo, p.JudgeFirstName, p.JudgeLastName)));

                    // Judges and CurrentDiver are serialized back to JSON here, because the COM
                    // event can only carry them as strings.
                    _hub.On<PanelTransitionPayloadDto>("panelTransition", p =>
                        Fire(() => OnPanelTransition?.Invoke(
                            p.EventId, p.GroupId, (int)p.PanelId, p.RoundNumber,
                            Newtonsoft.Json.JsonConvert.SerializeObject(p.Judges),
                            Newtonsoft.Json.JsonConvert.SerializeObject(p.CurrentDiver))));

                    _hub.On<HeadRefCallPayloadDto>("headRefCall", p =>
                        Fire(() => OnHeadRefCall?.Invoke(p.EventId, p.GroupId, p.CallCode)));

                    // === SignalR connection lifecycle wiring ===

                    _connection.Reconnecting += () =>
                        Fire(() => OnReconnecting?.Invoke());

                    // This handler reads _hub and the event fields when the reconnect happens, not
                    // when Connect ran, so it uses the latest Configure values. OnReconnected is
                    // raised without waiting for registration, so a failed re-register can arrive
                    // as OnError after it.
                    _connection.Reconnected += () =>
                    {
                        // Re-register the app with the hub after reconnecting.
                        _hub.Invoke("RegisterApp", _eventId, _groupId, _appToken)
                            .ContinueWith(t =>
                            {
                                // GetBaseException unwraps the AggregateException of the faulted
                                // task, so the host sees the hub or transport message itself.
                                if (t.IsFaulted)
                                    FireError("RegisterApp", t.Exception?.GetBaseException().Message);
                            }, TaskScheduler.Default);

                        Fire(() => OnReconnected?.Invoke());
                    };

                    // Clearing the flag here keeps IsStarted accurate when the server or network
                    // ends the connection without the host calling Disconnect.
                    _connection.Closed += () =>
                    {
                        _isStarted = false;
                        Fire(() => OnDisconnected?.Invoke("Connection closed."));
                    };

                    // RegisterApp runs only after Start completes, so the hub receives the event,
                    // group and app token on a live connection. If either step throws, _isStarted
                    // is not set and OnConnected is not raised.
                    await _connection.Start().ConfigureAwait(false);
                    await _hub.Invoke("RegisterApp", _eventId, _groupId, _appToken)
                              .ConfigureAwait(false);

                    // Set only after registration succeeds, so IsStarted means connected and
                    // registered, not merely transport-connected.
                    _isStarted = true;
                    Fire(() => OnConnected?.Invoke());
                }
                catch (Exception ex)
                {
                    FireError("Connect", ExMessage(ex));
                }
            });
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, unlike Connect. Clearing _hub afterwards
        /// makes every later judging action report "Not connected." through OnError instead of
        /// using a stopped proxy.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // The flags are cleared before Stop, so they read false even if Stop throws into
                // the catch below.
                _isStarted = false;
                _isPaused = false;
                _connection?.Stop();
                _connection = null;
                _hub = null;
            }
            catch (Exception ex)
            {
                FireError("Disconnect", ExMessage(ex));
            }
        }

        // ---------------- CreateDefaultPanel ----------------
        public void CreateDefaultPanel(int expectedJudgeCount, int maxRounds)
        {
            // Runs in the background; result via OnPanelCreated or OnError.
            Task.Run(async () =>
            {
                try
                {
                    // Round numbers run from 1 to maxRounds. For example, maxRounds 3 gives [1, 2,
                    // 3], and 0 or a negative value gives an empty list.
                    var rounds = new List<int>();
                    for (int r = 1; r <= maxRounds; r++) rounds.Add(r);

                    // The judge count comes from the argument, not the stored _expectedJudgeCount,
                    // while the event and group come from the last Configure.
                    var request = new CreateDefaultPanelRequestDto
                    {
                        EventId = _eventId,
                        GroupId = _groupId,
                        ExpectedJudgeCount = expectedJudgeCount,
                        Rounds = rounds
                    };

                    var content = new StringContent(
                        Newtonsoft.Json.JsonConvert.SerializeObject(request),
                        Encoding.UTF8,
                        "application/json");

                    HttpResponseMessage response = await _http
                        .PostAsync(ApiUrl("panels/default"), content)
                        .ConfigureAwait(false);

                    // The body is read before the status check so that it can go into the error
                    // message.
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        FireError("CreateDefaultPanel", $"HTTP {(int)response.StatusCode}: {body}");
                        return;
                    }

                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<CreateDefaultPanelResponseDto>(body);

                    // The server's panel id is cast to the int that the COM event signature takes.
                    Fire(() => OnPanelCreated?.Invoke((int)result.PanelId));
                }
                catch (Exception ex)
                {
                    FireError("CreateDefaultPanel", ExMessage(ex));
                }
            });
        }

        // ---------------- GenerateToken ----------------

        public void GenerateToken(int judgeNo)
        {
            Task.Run(async () =>
            {
                try
                {
                    // The judge number is sent as given. OnTokenGenerated reports the JudgeNo
                    // returned by the server, not this argument.
                    var request = new GenerateTokenRequestDto
                    {
                        EventId = _eventId,
                        GroupId = _groupId,
                        JudgeNo = judgeNo
                    };

                    var content = new StringContent(
                        Newtonsoft.Json.JsonConvert.SerializeObject(request),
                        Encoding.UTF8,
                        "application/json");

                    HttpResponseMessage response = await _http
                        .PostAsync(ApiUrl("tokens/generate"), content)
                        .ConfigureAwait(false);

                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        FireError("GenerateToken", $"HTTP {(int)response.StatusCode}: {body}");
                        return;
                    }

                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<GenerateTokenResponseDto>(body);

                    // GenerateToken and GetTokenUrl both report through OnTokenGenerated with the
                    // same arguments, so the host cannot tell which call produced a given event.
                    Fire(() => OnTokenGenerated?.Invoke(result.JudgeNo, result.JudgeUrl));
                }
                catch (Exception ex)
                {
                    FireError("GenerateToken", ExMessage(ex));
                }
            });
        }

        // ---------------- GetTokenUrl ----------------

        public void GetTokenUrl(int judgeNo)
        {
            Task.Run(async () =>
            {
                try
                {
                    // Read-only counterpart of GenerateToken: it looks up the judge's existing
                    // token URL for the stored event and group and creates nothing.
                    string url = ApiUrl($"events/{_eventId}/groups/{_groupId}/tokens/{judgeNo}");

                    HttpResponseMessage response = await _http.GetAsync(url).ConfigureAwait(false);
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        FireError("GetTokenUrl", $"HTTP {(int)response.StatusCode}: {body}");
                        return;
                    }

                    // reuse GenerateTokenResponseDto since shape matches (JudgeNo + JudgeUrl)
                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<GenerateTokenResponseDto>(body);

                    Fire(() => OnTokenGenerated?.Invoke(result.JudgeNo, result.JudgeUrl));
                }
                catch (Exception ex)
                {
                    FireError("GetTokenUrl", ExMessage(ex));
                }
            });
        }

        // ---------------- GetEventConfig ----------------

        public void GetEventConfig(string eventId, string groupId)
        {
            // Uses the ids passed in, not the stored ones, and updates no stored state. It can
            // therefore query any event and group, before or after Configure.
            Task.Run(async () =>
            {
                try
                {
                    // Uses the same endpoint as FetchEventConfigJson. This variant reports the
                    // result through OnEventConfigReceived instead of returning it.
                    string url = ApiUrl($"events/{eventId}/groups/{groupId}/config");

                    HttpResponseMessage response = await _http.GetAsync(url).ConfigureAwait(false);
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        FireError("GetEventConfig", $"HTTP {(int)response.StatusCode}: {body}");
                        return;
                    }

                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<GetEventConfigResponseDto>(body);

                    // Passes sixteen values in the order OnEventConfigReceivedDelegate declares
                    // them. A new config field has to be added to the delegate, to this call and
                    // to the response DTO together.
                    Fire(() => OnEventConfigReceived?.Invoke(
                        result.EventId,
                        result.GroupId,
                        result.ExpectedJudgeCount,
                        result.AutoSubmit,
                        result.AutoSubmitDelay,
                        result.ShowSliderValue,
                        result.ShowSubmittedAward,
                        result.PageType,
                        result.MeetGuid,
                        result.EventName,
                        result.TokensReady
                        ,result.IsPaused
                        ,result.IsCompleted
                        ,result.HeadRefJudgeNo
                        ,result.HeadRefIsScoring
                        ,result.HasBalkJudge
                    ));
                }
                catch (Exception ex)
                {
                    FireError("GetEventConfig", ExMessage(ex));
                }
            });
        }

        // Blocking version without an event: returns the config serialized
        // as a single JSON string, or empty string on failure.
        public string FetchEventConfigJson(string eventId, string groupId)
        {
            // Blocks the calling thread until the request and body read finish or the 10-second
            // timeout expires. The result is an empty string on failure, and every failure raises
            // OnError as well.
            try
            {
                string url = ApiUrl($"events/{eventId}/groups/{groupId}/config");

                // Running the awaits on a pool thread, then blocking on the result, keeps their
                // continuations off the caller's synchronization context. This avoids the classic
                // deadlock when a UI thread calls GetResult directly.
                HttpResponseMessage response = Task.Run(() => _http.GetAsync(url)).GetAwaiter().GetResult();
                string body = Task.Run(() => response.Content.ReadAsStringAsync()).GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode)
                {
                    FireError("FetchEventConfigJson", $"HTTP {(int)response.StatusCode}: {body}");
                    return string.Empty;
                }

                // Deserializing, then serializing again normalizes the JSON to the DTO's shape.
                // Fields the DTO does not declare are dropped, because Newtonsoft ignores unknown
                // members by default.
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<GetEventConfigResponseDto>(body);
                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                FireError("FetchEventConfigJson", ExMessage(ex));
                return string.Empty;
            }
        }

        // ---------------- StartPanelChange ----------------

        public void StartPanelChange(int panelId, int roundNumber)
        {
            Task.Run(async () =>
            {
                try
                {
                    // Only the panel id and round are passed in; the event and group come from the
                    // last Configure.
                    var request = new StartPanelChangeRequestDto
                    {
                        EventId = _eventId,
                        GroupId = _groupId,
                        PanelId = panelId,
                        RoundNumber = roundNumber
                    };

                    var content = new StringContent(
                        Newtonsoft.Json.JsonConvert.SerializeObject(request),
                        Encoding.UTF8,
                        "application/json");

                    HttpResponseMessage response = await _http
                        .PostAsync(ApiUrl("panels/startchange"), content)
                        .ConfigureAwait(false);

                    // Success raises no event. The host hears from this call only when it fails,
                    // and any panel change is expected to arrive as a hub message.
                    if (!response.IsSuccessStatusCode)
                    {
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        FireError("StartPanelChange", $"HTTP {(int)response.StatusCode}: {body}");
                        return;
                    }

                    // no payload to parse
                }
                catch (Exception ex)
                {
                    FireError("StartPanelChange", ExMessage(ex));
                }
            });
        }

        // ---------------- UpdatePageType ----------------

        public void UpdatePageType(string eventPin, string pageType)
        {
            Task.Run(async () =>
            {
                try
                {
                    // The event PIN is not stored by Configure, so the caller supplies it with
                    // each page-type change.
                    var request = new UpdatePageTypeRequestDto
                    {
                        EventId = _eventId,
                        GroupId = _groupId,
                        PageType = pageType,
                        EventPin = eventPin
                    };

                    var content = new StringContent(
                        Newtonsoft.Json.JsonConvert.SerializeObject(request),
                        Encoding.UTF8,
                        "application/json");

                    HttpResponseMessage response = await _http
                        .PostAsync(ApiUrl("events/pagetype"), content)
                        .ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        FireError("UpdatePageType", $"HTTP {(int)response.StatusCode}: {body}");
                        return;
                    }

                    // no payload to parse
                }
                catch (Exception ex)
                {
                    FireError("UpdatePageType", ExMessage(ex));
                }
            });
        }

        // ---------------- UploadPanels ----------------

        public void UploadPanels(string panelsJson)
        {
            Task.Run(async () =>
            {
                try
                {
                    // The host's JSON is parsed here first, so malformed input fails with a
                    // JsonException and raises OnError without sending anything. JSON text of
                    // "null" yields a null list, which is sent as is.
                    var panels = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PanelUploadDto>>(panelsJson);

                    // The parsed panels are wrapped with the stored event and group, then
                    // serialized again as the request body.
                    var request = new UploadPanelsRequestDto
                    {
                        EventId = _eventId,
                        GroupId = _groupId,
                        Panels = panels
                    };

                    var content = new StringContent(
                        Newtonsoft.Json.JsonConvert.SerializeObject(request),
                        Encoding.UTF8,
                        "application/json");

                    HttpResponseMessage response = await _http
                        .PostAsync(ApiUrl("panels/upload"), content)
                        .ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        FireError("UploadPanels", $"HTTP {(int)response.StatusCode}: {body}");
                        return;
                    }

                    // no payload to parse
                }
                catch (Exception ex)
                {
                    FireError("UploadPanels", ExMessage(ex));
                }
            });
        }

        // ---------------- GetPanels ----------------

        public void GetPanels()
        {
            Task.Run(async () =>
            {
                try
                {
                    // Same endpoint as FetchPanelsJson. This variant raises OnPanelsReceived
                    // instead of blocking and returning.
                    string url = ApiUrl($"events/{_eventId}/groups/{_groupId}/panels");

                    HttpResponseMessage response = await _http.GetAsync(url).ConfigureAwait(false);
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                    {
                        FireError("GetPanels", $"HTTP {(int)response.StatusCode}: {body}");
                        return;
                    }

                    var result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PanelInfoDto>>(body);

                    // The panels are re-serialized through PanelInfoDto, so the host receives only
                    // the fields that DTO declares.
                    Fire(() => OnPanelsReceived?.Invoke(Newtonsoft.Json.JsonConvert.SerializeObject(result)));
                }
                catch (Exception ex)
                {
                    FireError("GetPanels", ExMessage(ex));
                }
            });
        }

        // ---------------- Native dialogs ----------------

        private static bool _visualStylesEnabled = false;

        /// <summary>
        /// Enables visual styles once per process so native dialogs render
        /// with modern theming. Idempotent via _visualStylesEnabled.
        /// </summary>
        private static void EnsureVisualStylesEnabled()
        {
            // The static flag is shared by all instances in the process, so visual styles are set
            // up at most once however many objects the host creates.
            if (_visualStylesEnabled) return;

            try
            {
                // SetCompatibleTextRenderingDefault throws InvalidOperationException once any
                // window exists in the process. That is the case the catch below absorbs.
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            }
            catch (InvalidOperationException)
            {
                // Already initialized elsewhere; nothing to do.
            }

            // Set even after the exception, so a failed setup is not retried on later dialog
            // calls.
            _visualStylesEnabled = true;
        }

        /// <summary>
        /// Each of these fields holds at most one open dialog of its kind. A non-null value means
        /// the dialog is showing, and each form's FormClosed handler clears it.
        /// </summary>
        private EventConfigForm _configureForm;
        private EventControlForm _eventControlForm;
        private PanelListForm _panelsForm;

        /// <summary>
        /// Opens the native Event Configuration form, owned by the supplied
        /// window handle. Calling this while the form is already open brings
        /// the existing dialog to the front instead of opening a second one.
        /// </summary>
        public void ShowConfigureDialog(
            string eventId,
            string groupId,
            string eventPin,
            int expectedJudgeCount,
            string eventName,
            bool autoSubmit,
            int autoSubmitDelay,
            bool showSliderValue,
            bool showSubmittedAward,
            string pageType,
            bool keepTokens,
            string meetGuid,
            string meetName,
            string meetStartDate,
            string meetEndDate,
            string facilityName,
            string facilityCity,
            string facilityState,
            string govBody,
            string licenseKey,
            int headRefJudgeNo,
            bool headRefIsScoring,
            bool hasBalkJudge,
            bool isTowerEvent,
            bool isAlreadyConfigured,
            int vb6Hwnd)
        {
            // Visual styles are enabled before any form is constructed, so the first form already
            // picks them up.
            EnsureVisualStylesEnabled();

            // When the dialog is already open, it is only brought forward. The arguments of this
            // call are ignored, and no closed event is raised for the skipped open.
            if (_configureForm != null)
            {
                _configureForm.Activate();
                return;
            }

            // The form receives this instance, which gives it the internal state properties and
            // lets it call ConfigureCoreAsync directly.
            var editWin = new EventConfigForm();
            editWin.Initialize(
                this, eventId, groupId, eventPin, expectedJudgeCount, eventName,
                autoSubmit, autoSubmitDelay, showSliderValue, showSubmittedAward,
                pageType, keepTokens, meetGuid, meetName, meetStartDate, meetEndDate,
                facilityName, facilityCity, facilityState, govBody, licenseKey,
                headRefJudgeNo, headRefIsScoring, hasBalkJudge,
                isTowerEvent, isAlreadyConfigured);

            // Clearing the field before raising the event lets a host handler reopen the dialog
            // immediately. Saved is read inside Fire before Dispose runs, while the form is still
            // usable.
            editWin.FormClosed += (s, e) =>
            {
                _configureForm = null;
                Fire(() => OnConfigureDialogClosed?.Invoke(editWin.Saved));
                editWin.Dispose();
            };
            _configureForm = editWin;
            // The int handle is widened to IntPtr and wrapped so that the host window owns this
            // modeless form. Show returns at once, and the result arrives later through
            // OnConfigureDialogClosed.
            editWin.Show(new Win32WindowWrapper(new IntPtr(vb6Hwnd)));
        }

        /// <summary>
        /// Fetches the current event/group's panel list from the server and
        /// returns it as a serialized JSON string, blocking on the HTTP request.
        /// Returns empty string on failure and fires OnError.
        /// </summary>
        public string FetchPanelsJson()
        {
            // Uses the event and group from the last Configure.
            return FetchPanelsJsonCore(_eventId, _groupId);
        }

        /// <summary>
        /// Variant of FetchPanelsJson for an explicitly given event and group.
        /// </summary>
        public string FetchPanelsJsonForEvent(string eventId, string groupId)
        {
            return FetchPanelsJsonCore(eventId, groupId);
        }

        /// <summary>
        /// Shared by both public fetchers. It blocks the caller and returns the re-serialized panel
        /// list, or an empty string after raising OnError with source "FetchPanelsJson".
        /// </summary>
        private string FetchPanelsJsonCore(string eventId, string groupId)
        {
            try
            {
                string url = ApiUrl($"events/{eventId}/groups/{groupId}/panels");

                // Uses the same pool-thread-then-block pattern as FetchEventConfigJson, so it can
                // run on the host's UI thread without deadlocking.
                HttpResponseMessage response = Task.Run(() => _http.GetAsync(url)).GetAwaiter().GetResult();
                string body = Task.Run(() => response.Content.ReadAsStringAsync()).GetAwaiter().GetResult();

                if (!response.IsSuccessStatusCode)
                {
                    FireError("FetchPanelsJson", $"HTTP {(int)response.StatusCode}: {body}");
                    return string.Empty;
                }

                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<PanelInfoDto>>(body);
                return Newtonsoft.Json.JsonConvert.SerializeObject(result);
            }
            catch (Exception ex)
            {
                FireError("FetchPanelsJson", ExMessage(ex));
                return string.Empty;
            }
        }

        /// <summary>
        /// Counts the connected scoring judges for this event/group,
        /// not including Head Ref or the Balk Judge. Returns 0 on failure.
        /// </summary>
        public int GetConnectedScoringJudgeCount()
        {
            // Raises no OnError, so a return of 0 can mean either a failure or that no scoring
            // judge is connected.
            try
            {
                string url = ApiUrl($"events/{_eventId}/groups/{_groupId}/slots");
                var response = Task.Run(() => _http.GetAsync(url)).GetAwaiter().GetResult();
                string body = Task.Run(() => response.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode) return 0;
                // A body of "null" deserializes to null, which is handled as zero judges just
                // below.
                var slots = Newtonsoft.Json.JsonConvert.DeserializeObject<List<JudgeSlotInfoDto>>(body);
                if (slots == null) return 0;
                int count = 0;
                // For example, slots for a connected Head Ref, a connected judge 1, a disconnected
                // judge 2 and a connected Balk Judge count as 1.
                foreach (var s in slots)
                    if (!s.IsHeadRef && !s.IsBalkJudge && s.IsConnected) count++;
                return count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void ShowEventControlDialog(int currentRound, string panelsJson, int vb6Hwnd)
        {
            EnsureVisualStylesEnabled();

            // As with the configure dialog, a second call only brings the open form forward and
            // ignores its arguments.
            if (_eventControlForm != null)
            {
                _eventControlForm.Activate();
                return;
            }

            var win = new EventControlForm();
            // The form receives this instance along with the round and panels JSON, so it can
            // reach the stored event state.
            win.Initialize(this, currentRound, panelsJson);
            // Same order as the configure dialog: the field is cleared, the host is told, then the
            // form is disposed. Only this closed event carries no saved flag.
            win.FormClosed += (s, e) =>
            {
                _eventControlForm = null;
                Fire(() => OnEventControlClosed?.Invoke());
                win.Dispose();
            };
            _eventControlForm = win;
            win.Show(new Win32WindowWrapper(new IntPtr(vb6Hwnd)));
        }

        public void OpenQRSheet()
        {
            // The event and group ids are escaped as query values, so characters such as '&' or
            // spaces cannot break the query string.
            string url = $"{_serverBaseUrl.TrimEnd('/')}/ejudge/JudgeQRSheet.ashx?eventId={Uri.EscapeDataString(_eventId)}&groupId={Uri.EscapeDataString(_groupId)}";
            // On .NET Framework, Process.Start with a URL goes through the shell, which opens the
            // default browser. Any failure is discarded without raising OnError.
            try { Process.Start(url); } catch { /* no default browser; non-fatal */ }
        }

        /// <summary>
        /// Standalone preview of EventControlForm, shown modally without a
        /// live Configure round trip. Bypasses the _eventControlForm guard.
        /// </summary>
        public void ShowEventControlPreview()
        {
            // ShowDialog blocks until the preview closes, and the using block disposes the form
            // afterwards. No host event is raised.
            EnsureVisualStylesEnabled();
            using (var win = new EventControlForm())
            {
                win.InitializePreview();
                win.ShowDialog();
            }
        }

        // ---------------- Panel List dialog helpers ----------------

        /// <summary>
        /// Returns the list of valid group IDs as a comma-separated string.
        /// Falls back to a hardcoded list if the server can't be reached.
        /// </summary>
        public string FetchGroupIdsCsv()
        {
            // A new client is built on each call from the stored server URL, so a later
            // SetServerUrl takes effect on the next call.
            var api = new PanelsApiClient(_serverBaseUrl);
            var result = Task.Run(() => api.FetchGroupIdsAsync()).GetAwaiter().GetResult();
            // On failure the host still gets a usable list, the short fallback, but OnError is
            // raised as well, so the host can tell the list did not come from the server.
            if (result.Success) return string.Join(",", result.Value);
            FireError("FetchGroupIdsCsv", result.ErrorMessage);
            return PanelsApiClient.ShortFallbackGroupsCsv;
        }

        /// <summary>
        /// Returns the event's saved panel definitions as a JSON array.
        /// Empty string on failure (and fires OnError).
        /// </summary>
        public string FetchEventPanelsJson(string eventId)
        {
            // Blocks the caller. Unlike FetchPanelsJson, this returns the event's saved panel
            // definitions as the client's DTOs, not the live panels of the stored group.
            var api = new PanelsApiClient(_serverBaseUrl);
            var result = Task.Run(() => api.FetchEventPanelsAsync(eventId)).GetAwaiter().GetResult();
            if (result.Success) return Newtonsoft.Json.JsonConvert.SerializeObject(result.Value);
            FireError("FetchEventPanelsJson", result.ErrorMessage);
            return string.Empty;
        }

        /// <summary>
        /// Returns the event's saved panel definitions formatted as plain text,
        /// one line per panel, ordered by group and first round.
        /// </summary>
        public string GetEventPanelsDescription(string serverUrl, string eventId)
        {
            // Uses the server URL passed in, not the stored one, so it works without SetServerUrl
            // or Configure.
            var api = new PanelsApiClient(serverUrl);
            var result = Task.Run(() => api.FetchEventPanelsAsync(eventId)).GetAwaiter().GetResult();
            // Both non-panel outcomes return readable sentences instead of empty strings, so the
            // host can display the result as is.
            if (!result.Success)
            {
                FireError("GetEventPanelsDescription", result.ErrorMessage);
                return "Could not get the eJudge panels from the server.";
            }
            if (result.Value.Count == 0)
                return "No panels are set up for this event.";

            var allLines = result.Value
                .Select(p =>
                {
                    // Group ids are trimmed and upper-cased, and the no-group marker becomes an
                    // empty string. The empty string then sorts ahead of every real group under
                    // the ordinal order below.
                    var group = (p.GroupId ?? "").Trim().ToUpperInvariant();
                    if (group == PanelsApiClient.NoGroupId) group = "";
                    // A null Rounds list becomes an empty one, so the Min call and the "none" text
                    // below need no null checks.
                    return new { PanelName = p.PanelName, Group = group, Rounds = p.Rounds ?? new List<int>() };
                })
                .OrderBy(x => x.Group, StringComparer.Ordinal)
                .ThenBy(x => x.Rounds.Count > 0 ? x.Rounds.Min() : int.MaxValue)
                .Select(x => $"{x.PanelName} ({(x.Group.Length == 0 ? PanelsApiClient.NoGroupDisplay : x.Group)}) Rounds: {(x.Rounds.Count > 0 ? JudgePanelBuilder.CollapseRounds(x.Rounds) : "none")}");

            // The result uses Windows CRLF line breaks. For example, panels in groups "b", no
            // group and "A" come out as no group, then A, then B. Within a group, panels sort by
            // lowest round, and panels with no rounds sort last because they are given
            // int.MaxValue.
            return string.Join("\r\n", allLines);
        }

        /// <summary>
        /// Returns the configured group IDs for the event, comma-separated.
        /// Returns an empty string on a fetch error (and fires OnError).
        /// </summary>
        public string FetchConfiguredGroupIdsCsv(string serverUrl, string eventId)
        {
            // Uses the given server URL, like GetEventPanelsDescription.
            var api = new PanelsApiClient(serverUrl);
            var result = Task.Run(() => api.FetchConfiguredGroupIdsAsync(eventId)).GetAwaiter().GetResult();
            // There is no fallback here, unlike FetchGroupIdsCsv. An empty string can mean either
            // a failed fetch, which also raises OnError, or a successful fetch of no groups.
            if (result.Success) return string.Join(",", result.Value);
            FireError("FetchConfiguredGroupIdsCsv", result.ErrorMessage);
            return string.Empty;
        }

        /// <summary>
        /// Opens the Panel List dialog pre-filled with event context.
        /// Returns false (form not opened) if any required value is missing or
        /// invalid, or if the data the form needs could not be loaded.
        /// </summary>
        public bool ShowPanelsDialog(
            string serverUrl,
            string eventName,
            string eventId,
            string meetName,
            string meetGuid,
            int numRounds,
            int numJudges,
            int vb6Hwnd)
        {
            EnsureVisualStylesEnabled();

            // Returns true for an already open dialog, because the dialog is showing even though
            // nothing new was opened.
            if (_panelsForm != null)
            {
                _panelsForm.Activate();
                return true;
            }

            // This context string appears only in log entries, so failures here go to
            // PanelsApiClient.LogError, not to OnError.
            string ctx = $"EventId={eventId}, EventName={eventName}, MeetGuid={meetGuid}, " +
                         $"NumRounds={numRounds}, NumJudges={numJudges}, ServerUrl={serverUrl}";

            // Allows 1 to 11 rounds and at least one judge. For example, numRounds 12 or numJudges
            // 0 returns false without any server call.
            if (string.IsNullOrWhiteSpace(serverUrl) || string.IsNullOrWhiteSpace(eventId) ||
                numRounds < 1 || numRounds > 11 || numJudges < 1)
            {
                PanelsApiClient.LogError("ShowPanelsDialog not opened -- missing or invalid parameters", ctx);
                return false;
            }

            // Built from the given serverUrl. The same client is handed to the form for its later
            // calls.
            var api = new PanelsApiClient(serverUrl);

            // Fetch existing panels, judging config and group list before opening
            // the form so the first render already has everything it needs.
            PanelEditorData data = Task.Run(() => LoadPanelEditorDataAsync(api, eventId)).GetAwaiter().GetResult();
            // A non-null ErrorMessage means the load stopped early. The other fields of data may
            // be incomplete then, so none of them are used.
            if (data.ErrorMessage != null)
            {
                PanelsApiClient.LogError("ShowPanelsDialog not opened -- " + data.ErrorMessage, ctx);
                return false;
            }

            var editWin = new PanelListForm();
            // Hands over the preloaded config, which is null when it could not be fetched,
            // together with the groups, panels and locked groups, so the form opens without a
            // server round trip of its own.
            editWin.Initialize(api, eventId, eventName, meetName, numRounds, numJudges, data.JudgingConfig, data.GroupIds, data.Panels, data.LockedGroups);

            editWin.FormClosed += (s, e) =>
            {
                _panelsForm = null;
                Fire(() => OnPanelsDialogClosed?.Invoke(editWin.Saved));
                editWin.Dispose();
            };
            _panelsForm = editWin;
            // Modeless like the other dialogs. The method returns true while the form is still
            // open, and the outcome arrives later through OnPanelsDialogClosed.
            editWin.Show(new Win32WindowWrapper(new IntPtr(vb6Hwnd)));
            return true;
        }

        /// <summary>
        /// Adapts a raw window handle to the IWin32Window owner parameter of Form.Show. Ownership
        /// keeps the form above the host window.
        /// </summary>
        private sealed class Win32WindowWrapper : IWin32Window
        {
            public IntPtr Handle { get; }

            public Win32WindowWrapper(IntPtr handle)
            {
                Handle = handle;
            }
        }

        /// <summary>Gathers everything the editor opens with in one async pass.</summary>
        private class PanelEditorData
        {
            /// <summary>
            /// Null on success. When set, it holds the reason the dialog must not open.
            /// </summary>
            public string ErrorMessage;
            public List<string> GroupIds;
            public List<EventPanelDto> Panels;
            /// <summary>
            /// Case-insensitive, so the form can look up a group in either case.
            /// </summary>
            public HashSet<string> LockedGroups;
            /// <summary>
            /// Null means the judging config could not be fetched, which the form treats as an
            /// event that is not configured.
            /// </summary>
            public JudgingConfigDto JudgingConfig;
        }

        /// <summary>
        /// The calls run one after another. A panel fetch failure or any group-check failure aborts
        /// the load, while config and group-list failures fall back and are only logged.
        /// </summary>
        private static async Task<PanelEditorData> LoadPanelEditorDataAsync(PanelsApiClient api, string eventId)
        {
            var data = new PanelEditorData();

            var panelsResult = await api.FetchEventPanelsAsync(eventId).ConfigureAwait(false);
            if (!panelsResult.Success)
            {
                data.ErrorMessage = "could not load existing panels: " + panelsResult.ErrorMessage;
                return data;
            }
            // Existing panels are required, because the lock checks below are derived from them.
            data.Panels = panelsResult.Value;

            // If the judging config can't be fetched, treat the event as not
            // configured rather than blocking the dialog.
            var cfgResult = await api.FetchJudgingConfigAsync(eventId).ConfigureAwait(false);
            if (cfgResult.Success)
            {
                data.JudgingConfig = cfgResult.Value;
            }
            else
            {
                PanelsApiClient.LogError("ShowPanelsDialog judging config unavailable -- treating as not configured", $"EventId={eventId}, Error: {cfgResult.ErrorMessage}");
                data.JudgingConfig = null;
            }

            var groupsResult = await api.FetchGroupIdsAsync().ConfigureAwait(false);
            if (groupsResult.Success)
            {
                data.GroupIds = groupsResult.Value;
            }
            else
            {
                PanelsApiClient.LogError("ShowPanelsDialog group list unavailable -- using built-in list", groupsResult.ErrorMessage);
                // Uses the full fallback list here, where FetchGroupIdsCsv uses the short one.
                data.GroupIds = PanelsApiClient.FullFallbackGroups.ToList();
            }

            data.LockedGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Panels can't be changed while judges are present -- check each
            // existing panel's group and lock it up front, one call per group.
            var distinctPanelGroups = data.Panels
                .Select(p => string.IsNullOrEmpty(p.GroupId) ? PanelsApiClient.NoGroupId : p.GroupId)
                .Distinct(StringComparer.OrdinalIgnoreCase);
            // One sequential server call per distinct group. For example, panels in groups "a",
            // "A" and one with no group produce two checks: "a" and the no-group marker.
            foreach (string groupId in distinctPanelGroups)
            {
                var semResult = await api.IsGroupBeingJudgedAsync(eventId, groupId).ConfigureAwait(false);
                // An unknown judging state is treated as a reason to stop, not as unlocked, so the
                // editor never opens with a group wrongly editable.
                if (!semResult.Success)
                {
                    data.ErrorMessage = $"could not check whether group {groupId} is being judged: {semResult.ErrorMessage}";
                    return data;
                }
                if (semResult.Value)
                    data.LockedGroups.Add(groupId);
            }

            return data;
        }

        /// <summary>
        /// Standalone preview of PanelListForm, shown modally. Bypasses the
        /// _panelsForm guard and ShowPanelsDialog's input validation.
        /// </summary>
        public void ShowPanelsPreview()
        {
            // Modal and disposed on close. No host event is raised and no server call is made.
            EnsureVisualStylesEnabled();
            using (var editWin = new PanelListForm())
            {
                editWin.InitializePreview();
                editWin.ShowDialog();
            }
        }

        // ---------------- Judging actions ----------------

        private void InvokeHub(string method, params object[] args)
        {
            // A null _hub, either before Connect or after Disconnect, is reported through OnError
            // using the hub method name as the source.
            if (_hub == null)
            {
                FireError(method, "Not connected.");
                return;
            }

            // Fire-and-forget: the method returns before the hub call completes. Only faults are
            // reported, and a successful call raises nothing.
            _hub.Invoke(method, args).ContinueWith(t =>
            {
                if (t.IsFaulted)
                    FireError(method, t.Exception?.GetBaseException().Message);
            }, TaskScheduler.Default);
        }

        public void SendAthleteChanged(string athleteJson)
        {
            // Each judging action below prepends the stored event and group ids to its arguments
            // and sends them through InvokeHub.
            InvokeHub("SendAthleteChanged", _eventId, _groupId, athleteJson);
        }

        public void SendAllAwards(string awardsJson)
        {
            InvokeHub("SendAllAwards", _eventId, _groupId, awardsJson);
        }

        public void RequestReEnterAward(int judgeNo)
        {
            InvokeHub("RequestReEnterAward", _eventId, _groupId, judgeNo);
        }

        public void SendNotification(int judgeNo, string message, string notificationType, int autoDismissSeconds, bool allowManualDismiss)
        {
            // The arguments are passed to the hub in exactly this order.
            InvokeHub("SendNotification", _eventId, _groupId, judgeNo, message, notificationType, autoDismissSeconds, allowManualDismiss);
        }

        public void SendJudgeReplacement(int panelId, int judgeNo)
        {
            InvokeHub("SendJudgeReplacement", _eventId, _groupId, panelId, judgeNo);
        }

        public void ForceDisconnectJudge(int judgeNo)
        {
            InvokeHub("ForceDisconnectJudge", _eventId, _groupId, judgeNo);
        }

        public void EndJudging(string eventName)
        {
            // The flags are cleared locally before the hub call and whatever its result. The
            // SignalR connection itself stays open.
            _isStarted = false;
            _isPaused = false;
            InvokeHub("EndJudging", _eventId, _groupId, eventName);
        }

        public void CompleteEvent(string eventName)
        {
            // Same local state change as EndJudging. Only the hub method differs.
            _isStarted = false;
            _isPaused = false;
            InvokeHub("CompleteEvent", _eventId, _groupId, eventName);
        }

        public void PauseJudging()
        {
            // Set before the call is sent. If the hub is missing or the call fails, IsPaused still
            // reads true, and the failure is reported only through OnError.
            _isPaused = true;
            InvokeHub("PauseJudging", _eventId, _groupId);
        }

        public void ResumeJudging()
        {
            // Mirrors PauseJudging: the flag is cleared whether or not the resume reaches the
            // server.
            _isPaused = false;
            InvokeHub("ResumeJudging", _eventId, _groupId);
        }

        public void SendNotificationToHeadRef(string message, string notificationType, int autoDismissSeconds, bool allowManualDismiss)
        {
            // Unlike SendNotification, this one takes no judge number.
            InvokeHub("SendNotificationToHeadRef", _eventId, _groupId, message, notificationType, autoDismissSeconds, allowManualDismiss);
        }

        public void SendNotificationToBalkJudge(string message, string notificationType, int autoDismissSeconds, bool allowManualDismiss)
        {
            InvokeHub("SendNotificationToBalkJudge", _eventId, _groupId, message, notificationType, autoDismissSeconds, allowManualDismiss);
        }

        public void SendBalkJudgeHandstandAlert(
            string r1DiveNum, string r1TowerLevel, int r1Rounds,
            string r2DiveNum, string r2TowerLevel, int r2Rounds,
            string r3DiveNum, string r3TowerLevel, int r3Rounds)
        {
            // Sends eleven positional arguments: event, group, then dive number, tower level and
            // rounds for r1, r2 and r3 in that order.
            InvokeHub("SendBalkJudgeHandstandAlert", _eventId, _groupId,
                r1DiveNum, r1TowerLevel, r1Rounds, r2DiveNum, r2TowerLevel, r2Rounds,
                r3DiveNum, r3TowerLevel, r3Rounds);
        }
    }
}
