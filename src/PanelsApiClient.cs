/*
 * Wraps the server's api/ejudge endpoints for groups, panels, judging configuration and live
 * judging state, and returns each endpoint's outcome as an ApiResult instead of throwing. Each
 * endpoint method builds its URL with ApiUrl and Esc and sends through the static
 * eJudgeCommAPI._http client. A non-success status becomes a Fail carrying the status number and
 * the response body, and any exception becomes a Fail built by ExMessage. Bodies are read with
 * Newtonsoft.Json, and a null result is replaced by an empty list wherever a list is expected.
 * Built-in fallback group names and a file logger are also available to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using eJudgeController.Models;

namespace eJudgeController
{
    class PanelsApiClient
    {
        // API CONSTANTS
        public const string NoGroupId = "NONE";
        /// <summary>
        /// Display text paired with NoGroupId; FetchGroupIdsAsync filters NoGroupId out of the
        /// server's list, so this entry never arrives from that endpoint.
        /// </summary>
        public const string NoGroupDisplay = "All divers";

        // Shorter fallback groups which are used when cannot reach the server or connect to it.
        public const string ShortFallbackGroupsCsv = "RED,GREEN,BLUE,BLACK";

        // Full fallback list.
        public static readonly string[] FullFallbackGroups = BuildFullFallbackGroups();

        /// <summary>
        /// Runs once, when the static field is initialised, and yields 38 names in a fixed order:
        /// ten colours, eight directions, BRD_1 to BRD_10, then the ten lettered boards added by
        /// the loop.
        /// </summary>
        private static string[] BuildFullFallbackGroups()
        {
            var list = new List<string>
            {
                // Colours.
                "RED", "GREEN", "BLUE", "NAVY", "GREY", "BLACK",
                "ORANGE", "PURPLE", "YELLOW", "PINK",

                // Named directions.
                "NORTH", "SOUTH", "EAST", "WEST",
                "NW", "NE", "SE", "SW",

                // Generic board identifiers.
                "BRD_1", "BRD_2", "BRD_3", "BRD_4", "BRD_5",
                "BRD_6", "BRD_7", "BRD_8", "BRD_9", "BRD_10"
            };

            // BRD_A through BRD_J.
            for (char letter = 'A'; letter <= 'J'; letter++)
            {
                // Concatenating a char appends the letter itself, so 'C' gives BRD_C; the
                // inclusive bound makes A to J ten entries.
                list.Add("BRD_" + letter);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Base address passed to the constructor; ApiUrl trims its trailing slashes on every call,
        /// so a base with or without a final slash gives the same URLs.
        /// </summary>
        private readonly string _serverBaseUrl;

        public PanelsApiClient(string serverBaseUrl)
        {
            _serverBaseUrl = serverBaseUrl;
        }

        /// <summary>
        /// Joins the base, the fixed api/ejudge segment and the relative path with one slash at
        /// each seam: base "srv//" and path "/groups" give "srv/api/ejudge/groups".
        /// </summary>
        private string ApiUrl(string relativePath)
            => _serverBaseUrl.TrimEnd('/') + "/api/ejudge/" + relativePath.TrimStart('/');

        /// <summary>
        /// Percent-encodes a value as one path segment, so an id containing '/', '?' or spaces
        /// cannot change the route; null becomes an empty segment, giving for example
        /// "events//panels".
        /// </summary>
        private static string Esc(string value) => Uri.EscapeDataString(value ?? "");

        /// <summary>
        /// Adds only the immediate inner exception's message, in parentheses; any deeper inner
        /// exceptions are left out of the text.
        /// </summary>
        private static string ExMessage(Exception ex)
            => ex.InnerException == null
                ? ex.Message
                : ex.Message + " (" + ex.InnerException.Message + ")";


        //////////////////////////////////////////////////////
        // HTTP endpoints
        //////////////////////////////////////////////////////

        public async Task<ApiResult<List<string>>> FetchGroupIdsAsync()
        {
            // Asks for every group the server knows; the body is read before the status check so
            // that a failing response's text can go into the error message.
            try
            {
                var response = await eJudgeCommAPI._http.GetAsync(ApiUrl("groups")).ConfigureAwait(false);
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    return ApiResult<List<string>>.Fail($"HTTP {(int)response.StatusCode}: {body}");

                // A JSON null body becomes an empty list, while malformed JSON throws and is
                // reported through the catch.
                var groups = JsonConvert.DeserializeObject<List<string>>(body) ?? new List<string>();
                // Drops blank entries, trims the rest and removes NoGroupId in any letter case,
                // keeping duplicates: [" red ", "", "none"] becomes ["red"].
                groups = groups
                    .Where(g => !string.IsNullOrWhiteSpace(g))
                    .Select(g => g.Trim())
                    .Where(g => !string.Equals(g, NoGroupId, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // An empty result counts as failure here, so Success means at least one real group
                // exists; a list holding only "NONE" also fails.
                if (groups.Count == 0)
                    return ApiResult<List<string>>.Fail("The server returned an empty group list.");

                return ApiResult<List<string>>.Ok(groups);
            }
            catch (Exception ex)
            {
                return ApiResult<List<string>>.Fail(ExMessage(ex));
            }
        }

        /// <summary>
        /// Returns the groups configured for one event; unlike FetchGroupIdsAsync it keeps
        /// NoGroupId entries and treats an empty list as success.
        /// </summary>
        public async Task<ApiResult<List<string>>> FetchConfiguredGroupIdsAsync(string eventId)
        {
            try
            {
                var response = await eJudgeCommAPI._http.GetAsync(ApiUrl("events/" + Esc(eventId) + "/groups")).ConfigureAwait(false);
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    return ApiResult<List<string>>.Fail($"HTTP {(int)response.StatusCode}: {body}");

                var groups = JsonConvert.DeserializeObject<List<string>>(body) ?? new List<string>();
                groups = groups
                    .Where(g => !string.IsNullOrWhiteSpace(g))
                    .Select(g => g.Trim())
                    .ToList();

                return ApiResult<List<string>>.Ok(groups);
            }
            catch (Exception ex)
            {
                return ApiResult<List<string>>.Fail(ExMessage(ex));
            }
        }

        /// <summary>
        /// Returns the event's panel rows just as deserialized, with no filtering; a row whose JSON
        /// lacks Rounds or Judges has null there.
        /// </summary>
        public async Task<ApiResult<List<EventPanelDto>>> FetchEventPanelsAsync(string eventId)
        {
            try
            {
                var response = await eJudgeCommAPI._http.GetAsync(ApiUrl("events/" + Esc(eventId) + "/panels")).ConfigureAwait(false);
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    return ApiResult<List<EventPanelDto>>.Fail($"HTTP {(int)response.StatusCode}: {body}");

                var rows = JsonConvert.DeserializeObject<List<EventPanelDto>>(body) ?? new List<EventPanelDto>();
                return ApiResult<List<EventPanelDto>>.Ok(rows);
            }
            catch (Exception ex)
            {
                return ApiResult<List<EventPanelDto>>.Fail(ExMessage(ex));
            }
        }

        /// <summary>
        /// A 404 is treated as success with a null Value rather than as an error, so callers must
        /// check Value for null even when Success is true.
        /// </summary>
        public async Task<ApiResult<JudgingConfigDto>> FetchJudgingConfigAsync(string eventId)
        {
            try
            {
                var response = await eJudgeCommAPI._http.GetAsync(ApiUrl("events/" + Esc(eventId) + "/judgingconfig")).ConfigureAwait(false);
                // Checked before the body is read, so a 404 response's body is never read.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    return ApiResult<JudgingConfigDto>.Ok(null);
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    return ApiResult<JudgingConfigDto>.Fail($"HTTP {(int)response.StatusCode}: {body}");
                // A JSON null body also gives Ok(null); fields missing from the JSON keep their
                // defaults, so HeadRefIsScoring stays false and HeadRefJudgeNo stays 0.
                var dto = JsonConvert.DeserializeObject<JudgingConfigDto>(body);
                return ApiResult<JudgingConfigDto>.Ok(dto);
            }
            catch (Exception ex)
            {
                return ApiResult<JudgingConfigDto>.Fail(ExMessage(ex));
            }
        }

        /// <summary>
        /// Answers with up to two requests: true as soon as currentstate reports a current diver,
        /// otherwise true only if some judge slot is connected. For example, no current diver with
        /// slots [disconnected, connected] gives true. A 404 on currentstate is a failure, while a
        /// 404 on slots means false.
        /// </summary>
        public async Task<ApiResult<bool>> IsGroupBeingJudgedAsync(string eventId, string groupId)
        {
            try
            {
                // Check whether the group already has a current diver.
                string currentStateUrl = ApiUrl("events/" + Esc(eventId) + "/groups/" + Esc(groupId) + "/currentstate");
                var stateResponse = await eJudgeCommAPI._http.GetAsync(currentStateUrl).ConfigureAwait(false);
                string stateBody = await stateResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                // The "currentstate" and "slots" prefixes in the error text tell which of the two
                // requests failed.
                if (!stateResponse.IsSuccessStatusCode)
                    return ApiResult<bool>.Fail($"currentstate HTTP {(int)stateResponse.StatusCode}: {stateBody}");

                // A null body, or one without HasCurrentDiver, counts as no current diver and
                // falls through to the slot check.
                var currentState = JsonConvert.DeserializeObject<CurrentStateResponseDto>(stateBody);
                if (currentState != null && currentState.HasCurrentDiver)
                    return ApiResult<bool>.Ok(true);

                // Otherwise, look for a connected slot.
                string slotsUrl = ApiUrl("events/" + Esc(eventId) + "/groups/" + Esc(groupId) + "/slots");
                var slotsResponse = await eJudgeCommAPI._http.GetAsync(slotsUrl).ConfigureAwait(false);
                // Here a 404 means the group has no slots, so it counts as not being judged rather
                // than as an error.
                if (slotsResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                    return ApiResult<bool>.Ok(false);

                string slotsBody = await slotsResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!slotsResponse.IsSuccessStatusCode)
                    return ApiResult<bool>.Fail($"slots HTTP {(int)slotsResponse.StatusCode}: {slotsBody}");

                var slots = JsonConvert.DeserializeObject<List<JudgeSlotInfoDto>>(slotsBody) ?? new List<JudgeSlotInfoDto>();
                // An empty or null slot list gives false.
                bool connected = slots.Any(s => s.IsConnected);
                return ApiResult<bool>.Ok(connected);
            }
            catch (Exception ex)
            {
                return ApiResult<bool>.Fail(ExMessage(ex));
            }
        }

        /// <summary>
        /// Sends a group's whole panel list in one POST; a null list is sent as an empty one
        /// instead of being left out of the request.
        /// </summary>
        public async Task<ApiResult<bool>> UploadGroupPanelsAsync(
            string eventId,
            string groupId,
            List<PanelUploadDto> panels)
        {
            try
            {
                var request = new UploadPanelsRequestDto
                {
                    EventId = eventId,
                    GroupId = groupId,
                    Panels = panels ?? new List<PanelUploadDto>()
                };

                var content = new StringContent(
                    JsonConvert.SerializeObject(request),
                    Encoding.UTF8,
                    "application/json");

                var response = await eJudgeCommAPI._http.PostAsync(ApiUrl("panels/upload"), content).ConfigureAwait(false);
                // The body is read only on failure, to build the error text; on success it is
                // ignored and the result is simply true.
                if (!response.IsSuccessStatusCode)
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return ApiResult<bool>.Fail($"HTTP {(int)response.StatusCode}: {body}");
                }

                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                return ApiResult<bool>.Fail(ExMessage(ex));
            }
        }

        /// <summary>
        /// Asks the server to build a default panel from a judge count and a round count, passed
        /// through without checks.
        /// </summary>
        public async Task<ApiResult<bool>> CreateDefaultPanelAsync(
            string eventId,
            string groupId,
            int numJudges,
            int numRounds)
        {
            try
            {
                // Rounds are numbered from 1: numRounds 3 gives [1, 2, 3] and 0 gives an empty
                // list, while a negative count makes Enumerable.Range throw, which comes back as a
                // Fail.
                var request = new CreateDefaultPanelRequestDto
                {
                    EventId = eventId,
                    GroupId = groupId,
                    ExpectedJudgeCount = numJudges,
                    Rounds = Enumerable.Range(1, numRounds).ToList()
                };

                var content = new StringContent(
                    JsonConvert.SerializeObject(request),
                    Encoding.UTF8,
                    "application/json");

                var response = await eJudgeCommAPI._http.PostAsync(ApiUrl("panels/default"), content).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    return ApiResult<bool>.Fail($"HTTP {(int)response.StatusCode}: {body}");
                }

                return ApiResult<bool>.Ok(true);
            }
            catch (Exception ex)
            {
                return ApiResult<bool>.Fail(ExMessage(ex));
            }
        }

        //////////////////////////////////////////////////////
        // Error logging
        //////////////////////////////////////////////////////

        public static void LogError(string title, string details)
        {
            // Any failure while logging is caught and dropped, so reporting an error never throws
            // into the caller.
            try
            {
                // The log file sits in the folder of the executing assembly, so it moves with the
                // program; if that folder cannot be written, the entry is lost silently.
                string path = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "ejudgerrors.txt");
                // Each entry is a local-time stamped title line, then the details indented by two
                // spaces, then a blank line that separates it from the next entry.
                string entry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {title}{Environment.NewLine}"
                             + $"  {details}{Environment.NewLine}{Environment.NewLine}";
                // AppendAllText creates the file on first use and opens and closes it again for
                // every entry.
                File.AppendAllText(path, entry);
            }
            catch { }
        }
    }
}
