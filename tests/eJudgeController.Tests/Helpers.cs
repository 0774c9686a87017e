using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The dialogs share one X display and the server tests one stand-in server.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eJudgeController.Tests
{
    internal static class Ui
    {
        // Pumps this thread's window messages until done() holds or the time runs out.
        public static void PumpUntil(Func<bool> done, int seconds = 15)
        {
            Stopwatch clock = Stopwatch.StartNew();
            bool finished;
            while (!(finished = done()) && clock.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(finished, "timed out waiting");
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static void Click(object form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }

        // Runs show(), which opens a modal dialog of type T, hands the dialog to inspect once it
        // is up, and closes it if inspect left it open.
        public static void WithModal<T>(Action show, Action<T> inspect) where T : Form
        {
            Exception failure = null;
            var before = Application.OpenForms.OfType<T>().ToList();
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && !before.Contains(f));
                    if (form == null)
                    {
                        return;
                    }
                    timer.Stop();
                    try
                    {
                        inspect(form);
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    if (!form.IsDisposed && form.Visible)
                    {
                        form.Dispose();
                    }
                };
                timer.Start();
                show();
            }
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        // The host program's own window, which owns the modeless dialogs.
        public static Form HostWindow()
        {
            var host = new Form { Text = "Host" };
            host.Show();
            return host;
        }

        // Closes whatever a failed test left open, so the next test starts with no windows.
        public static void CloseAll()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
        }
    }

    // Records eJudgeCommAPI's events as the host receives them, one line each.
    internal sealed class Recorder
    {
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

        public Recorder(eJudgeCommAPI api)
        {
            api.OnConnected += () => Add("OnConnected");
            api.OnDisconnected += reason => Add("OnDisconnected", reason);
            api.OnError += (source, message) => Add("OnError", source, message);
            api.OnConfigured += count => Add("OnConfigured", count);
            api.OnPanelCreated += id => Add("OnPanelCreated", id);
            api.OnTokenGenerated += (judgeNo, url) => Add("OnTokenGenerated", judgeNo, url);
            api.OnAwardReceived += (e, g, judgeNo, diverOrder, round, value, id) => Add("OnAwardReceived", e, g, judgeNo, diverOrder, round, value);
            api.OnJudgeLost += (e, g, judgeNo) => Add("OnJudgeLost", e, g, judgeNo);
            api.OnJudgeReturned += (e, g, judgeNo) => Add("OnJudgeReturned", e, g, judgeNo);
            api.OnJudgeNameUpdated += (e, g, judgeNo, first, last) => Add("OnJudgeNameUpdated", e, g, judgeNo, first, last);
            api.OnPanelTransition += (e, g, panelId, round, judges, diver) => Add("OnPanelTransition", e, g, panelId, round, judges, diver);
            api.OnHeadRefCall += (e, g, code) => Add("OnHeadRefCall", e, g, code);
            api.OnEventConfigReceived += (e, g, count, auto, delay, slider, submitted, page, meet, name, ready, paused, completed, headRefNo, headRefScoring, balk) =>
                Add("OnEventConfigReceived", e, g, count, auto, delay, slider, submitted, page, meet, name, ready, paused, completed, headRefNo, headRefScoring, balk);
            api.OnPanelsReceived += json => Add("OnPanelsReceived", json);
            api.OnEventControlClosed += () => Add("OnEventControlClosed");
            api.OnConfigureDialogClosed += saved => Add("OnConfigureDialogClosed", saved);
            api.OnPanelsDialogClosed += saved => Add("OnPanelsDialogClosed", saved);
        }

        private void Add(string name, params object[] args)
        {
            _lines.Add(name + "(" + string.Join(", ", args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))) + ")");
        }

        // Waits, pumping window messages, for the next event line that starts with prefix;
        // earlier lines are passed over.
        public string WaitFor(string prefix, int seconds = 15)
        {
            string found = null;
            Ui.PumpUntil(() =>
            {
                while (found == null && _lines.TryTake(out string line))
                {
                    found = line.StartsWith(prefix, StringComparison.Ordinal) ? line : null;
                }
                return found != null;
            }, seconds);
            return found;
        }
    }

    // The stand-in scoring server that test.sh starts, and the judges' devices under it.
    internal static class Server
    {
        public static readonly string Url = Environment.GetEnvironmentVariable("SCORING_SERVER_URL") ?? "http://127.0.0.1:5080";
        private static readonly HttpClient Http = new HttpClient();

        public static string NewEventId()
        {
            return "E" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        public static string Send(HttpMethod method, string url)
        {
            HttpResponseMessage response = Http.SendAsync(new HttpRequestMessage(method, url.StartsWith("http") ? url : Url + url)).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, url + " -> " + (int)response.StatusCode + " " + body);
            return body;
        }

        // An eJudgeCommAPI configured, as the host does, for five judges and a non-scoring Head
        // Ref (judge 6) on group RED of the event, and connected to the hub when asked.
        public static eJudgeCommAPI Configured(string eventId, out Recorder events, bool connect = true, bool hasBalkJudge = false)
        {
            var api = new eJudgeCommAPI();
            events = new Recorder(api);
            api.SetServerUrl(Url);
            api.Configure(eventId, "RED", "1234", 5, "Girls 1m", false, 0, true, true, "standard", false,
                "MG1", "Summer Classic", "2026-07-01", "2026-07-02", "Pool", "Town", "ST", "USA", "KEY",
                6, false, hasBalkJudge);
            events.WaitFor("OnConfigured(");
            if (connect)
            {
                api.Connect();
                events.WaitFor("OnConnected(");
            }
            return api;
        }

        // The judge's link, as OnTokenGenerated hands it to the host.
        public static string JudgeLink(eJudgeCommAPI api, Recorder events, int judgeNo)
        {
            api.GetTokenUrl(judgeNo);
            string line = events.WaitFor($"OnTokenGenerated({judgeNo}, ");
            return line.Substring(line.IndexOf(", ") + 2).TrimEnd(')');
        }
    }
}
