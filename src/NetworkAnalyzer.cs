/*
 * Reports whether this machine can reach the internet, either as a quick yes/no answer or as a
 * timestamped text diagnostic, and exposes itself to COM under a fixed GUID and ProgId.
 * HasInternetConnection first requires an Up interface that is neither loopback nor tunnel, then
 * sends HEAD probes to general sites in parallel, with a generate_204 fallback.
 * RunNetworkDiagnostic writes interface, proxy, DNS, TCP, HTTP, NetworkListManager and curl.exe
 * results into one buffer through a log delegate passed to each helper. Its boolean signals feed
 * Classify, and BuildDeveloperSummary turns the chosen issue into advice.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace eJudgeController
{
    /// <summary>
    /// ClassInterfaceType.None means COM clients reach this class only through the
    /// iNetworkAnalyzerMethods interface it implements. The ProgId lets late-bound clients create
    /// it by name.
    /// </summary>
    [Guid("08624E35-DCBA-4C55-9E80-A04C3B9DA5D9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("eJudgeController.NetworkAnalyzer")]
    public class NetworkAnalyzer : iNetworkAnalyzerMethods
    {
        /// <summary>
        /// This is the per-request timeout for the quick probes. The fallback probe runs only after
        /// the parallel round ends, so a failing quick check can take roughly two of these periods.
        /// </summary>
        private const int FastTimeoutMs = 2000;
        /// <summary>
        /// This timeout applies to each diagnostic HTTP request and TCP connect. The diagnostic
        /// runs its steps one after another, so these waits add up across its many probes.
        /// </summary>
        private const int DiagTimeoutMs = 2500;
        // General sites used by the fast connectivity check.
        private static readonly string[] GeneralUrls = new[]
        {
            "http://www.microsoft.com",
            "http://www.google.com",
            "http://www.cloudflare.com",
            "http://www.github.com",
        };

        /// <summary>
        /// The contest portal is checked separately from the general sites, and Classify treats its
        /// reachability as a signal of its own.
        /// </summary>
        private const string NorneViaHost = "contest-portal.example";
        private const string NorneViaUrl = "https://contest-portal.example/";

        /// <summary>
        /// This is a quick yes/no check. Any exception from interface enumeration or probing is
        /// swallowed and reported as no connection.
        /// </summary>
        public bool HasInternetConnection()
        {
            try
            {
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                // The network probes are skipped entirely when no usable interface is Up, so a
                // disconnected machine answers at once without waiting on timeouts.
                if (!HasOperationalInterface(interfaces))
                    return false;
                return FastCheckGeneral();
            }
            catch
            {
                return false;
            }
        }

        // Loopback and Tunnel-type interfaces are excluded, so an Up tunnel interface
        // does not mask a disconnected physical network.
        private bool HasOperationalInterface(NetworkInterface[] interfaces) =>
            interfaces.Any(ni =>
                ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                ni.OperationalStatus == OperationalStatus.Up);

        /// <summary>
        /// Returns true as soon as any general site answers. The ok flag is shared across the
        /// parallel iterations and only ever changes from false to true.
        /// </summary>
        private bool FastCheckGeneral()
        {
            bool ok = false;
            object lockObj = new object();
            // Probe the general sites in parallel; only if none of them answers, fall back to
            // a single generate_204 endpoint.
            Parallel.For(0, GeneralUrls.Length,
                new ParallelOptions { MaxDegreeOfParallelism = 4 },
                i =>
                {
                    // Once another iteration has succeeded, later iterations return without
                    // sending a request. Iterations already in flight still finish.
                    if (ok) return;
                    if (QuickProbe(GeneralUrls[i], expect204: false))
                    {
                        lock (lockObj) { ok = true; }
                    }
                });
            // The fallback runs only after all parallel probes have finished with none succeeding,
            // for example when all four sites are filtered but the 204 endpoint is allowed.
            if (!ok)
                ok = QuickProbe("http://connectivitycheck.gstatic.com/generate_204", expect204: true);
            return ok;
        }

        /// <summary>
        /// Sends one HEAD request and treats any received response as reachable, unless expect204
        /// demands a 204. Redirects are followed, so a 301 to a page that answers 200 counts as
        /// reachable.
        /// </summary>
        private bool QuickProbe(string url, bool expect204)
        {
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "HEAD";
                req.Timeout = FastTimeoutMs;
                req.KeepAlive = false;
                req.AllowAutoRedirect = true;

                using (var resp = (HttpWebResponse)req.GetResponse())
                {
                    // Example: a general site answering 200 gives true, while the 204 endpoint
                    // answering 200 gives false.
                    return !expect204 || resp.StatusCode == HttpStatusCode.NoContent;
                }
            }
            catch (WebException ex)
            {
                // An error status from the 204 endpoint never counts as reachable.
                if (expect204)
                    return false;
                // For non-204 probes, getting any HTTP response at all (even an error status) proves
                // the host is reachable, except a proxy-authentication failure.
                var resp = ex.Response as HttpWebResponse;
                if (resp != null && resp.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    return false;
                return resp != null;
            }
            catch
            {
                // Any other exception counts as unreachable.
                return false;
            }
        }

        /// <summary>
        /// Runs every check in a fixed order and returns the full log followed by a summary.
        /// Failures are logged instead of thrown, and the summary is still built from whatever
        /// signals were gathered before a failure.
        /// </summary>
        public string RunNetworkDiagnostic()
        {
            var sb = new StringBuilder();
            // Each helper receives this delegate, so all lines share one buffer and carry a local
            // time-of-day stamp with milliseconds.
            Action<string> log = msg => sb.AppendLine($"[{DateTime.Now:HH:mm:ss.fff}] {msg}");

            // Only the no-hardware branch sets issue directly. Otherwise it stays None until
            // Classify runs after the checks.
            ConnectivityIssue issue = ConnectivityIssue.None;
            // These flags start false, so a check that never runs, for example after an unexpected
            // exception, counts as failed in Classify.
            bool generalHttpOk = false;
            bool norneViaHttpOk = false;
            bool authProxySuspected = false;
            bool ncsiQueryOk = false;
            bool ncsiConnectedToInternet = false;
            bool curlAvailable = false;
            bool curlGeneralOk = false;
            bool curlNorneViaOk = false;

            try
            {
                log("=== NetworkAnalyzer DIAGNOSTIC ===");
                log($"OS: {Environment.OSVersion} | CLR: {Environment.Version}");

                var interfaces = NetworkInterface.GetAllNetworkInterfaces();
                log($"Network interfaces: {interfaces.Length}");
                foreach (var ni in interfaces)
                    log($"  {ni.Name} | Type={ni.NetworkInterfaceType} | Status={ni.OperationalStatus} | Speed={ni.Speed}");
                // This is only logged, because HasOperationalInterface already ignores tunnel
                // interfaces.
                if (interfaces.Any(ni => ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel && ni.OperationalStatus == OperationalStatus.Up))
                    log("NOTE: a Tunnel-type interface is Up (VPN/SDN/content-filter client?) — excluded from operational check.");

                // Uses the same interface rule as the quick check, so both paths agree on whether
                // any hardware is usable.
                bool hasHardware = HasOperationalInterface(interfaces);
                if (!hasHardware)
                {
                    log("RESULT: No non-loopback/tunnel interface is Up.");
                    issue = ConnectivityIssue.NoNetworkHardware;
                }
                else
                {
                    // Proxy detection first — tells us immediately why HTTP might fail even if raw connectivity works.
                    try
                    {
                        // Proxy details are logged for the reader only and do not feed any signal.
                        var testUri = new Uri(NorneViaUrl);
                        var proxy = WebRequest.GetSystemWebProxy();
                        var chosenProxyUri = proxy?.GetProxy(testUri);
                        // A null proxy is reported as bypassed, since requests would then go
                        // direct.
                        var isBypassed = proxy == null || proxy.IsBypassed(testUri);
                        log($"System proxy for {testUri}: ProxyUri={chosenProxyUri} Bypassed={isBypassed}");
                    }
                    catch (Exception ex)
                    {
                        log("ERROR reading system proxy: " + ex);
                    }

                    // Each lookup is timed and logged on its own, and a failure does not stop
                    // later hosts or later steps.
                    foreach (var host in new[] { "www.google.com", "www.microsoft.com", NorneViaHost })
                    {
                        var sw = Stopwatch.StartNew();
                        try
                        {
                            var entries = Dns.GetHostAddresses(host);
                            sw.Stop();
                            log($"DNS OK: {host} -> {string.Join(", ", entries.Select(a => a.ToString()))} ({sw.ElapsedMilliseconds}ms)");
                        }
                        catch (Exception ex)
                        {
                            sw.Stop();
                            log($"DNS FAIL: {host} -> {ex.GetType().Name}: {ex.Message} ({sw.ElapsedMilliseconds}ms)");
                        }
                    }

                    // TCP results are only logged and none of them feeds Classify, but they show
                    // which layer fails.
                    TryTcpConnect(log, "www.google.com", 80);
                    TryTcpConnect(log, "www.google.com", 443);
                    // This uses a literal IP address, so the TCP test does not depend on DNS
                    // working; the DnsProbeAddress setting can point it at another server.
                    TryTcpConnect(log, ConfigurationManager.AppSettings["DnsProbeAddress"] ?? "8.8.8.8", 53);
                    TryTcpConnect(log, NorneViaHost, 443);

                    // ncsiQueryOk is true only when the COM query itself worked.
                    // ncsiConnectedToInternet stays false if the query failed.
                    ncsiQueryOk = TryCheckNetworkListManager(log, out ncsiConnectedToInternet);

                    // Log the TLS certificates seen during the HTTP tests; the original callback is
                    // restored afterwards.
                    {
                        // The callback is process-wide, so any HTTPS request made elsewhere in the
                        // process during this window also passes through the logging callback.
                        var origCallback = ServicePointManager.ServerCertificateValidationCallback;
                        ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) =>
                        {
                            if (cert != null)
                                log($"TLS cert seen: Subject=[{cert.Subject}] Issuer=[{cert.Issuer}] Errors={errors}");
                            // Returns the same verdict as default validation would, so logging
                            // does not accept certificates that would otherwise fail.
                            return errors == SslPolicyErrors.None;
                        };

                        try
                        {
                            var httpUrls = new[] { "http://www.google.com", "https://www.google.com", "http://www.microsoft.com", "https://www.microsoft.com" };
                            // Anonymous first.
                            foreach (var url in httpUrls)
                                generalHttpOk |= TryHttpRequest(log, url, useDefaultCredentials: false);
                            // The general check needs only one of four URLs to succeed, but the
                            // portal is judged on its single URL.
                            norneViaHttpOk |= TryHttpRequest(log, NorneViaUrl, useDefaultCredentials: false);

                            // If anonymous failed, retrying with the Windows user's default credentials
                            // tests for an authenticating proxy.
                            if (!generalHttpOk || !norneViaHttpOk)
                            {
                                log("Anonymous attempt(s) failed — retrying with default credentials (tests authenticating proxy).");
                                bool generalWithCreds = false;
                                bool norneViaWithCreds = false;
                                if (!generalHttpOk)
                                    foreach (var url in httpUrls)
                                        generalWithCreds |= TryHttpRequest(log, url, useDefaultCredentials: true);
                                if (!norneViaHttpOk)
                                    norneViaWithCreds = TryHttpRequest(log, NorneViaUrl, useDefaultCredentials: true);
                                // Example: all four anonymous general requests fail and one with
                                // credentials succeeds. authProxySuspected then becomes true, and
                                // Classify reports AuthenticatingProxy whatever else happened.
                                if ((generalWithCreds && !generalHttpOk) || (norneViaWithCreds && !norneViaHttpOk))
                                    authProxySuspected = true;
                                generalHttpOk |= generalWithCreds;
                                // After merging, a still-false generalHttpOk triggers one
                                // anonymous generate_204 request. That request can make
                                // generalHttpOk true without suggesting a proxy.
                                norneViaHttpOk |= norneViaWithCreds;
                            }

                            // Fallback endpoint for the general check.
                            if (!generalHttpOk)
                                generalHttpOk |= TryHttpRequest(log, "http://connectivitycheck.gstatic.com/generate_204",
                                    useDefaultCredentials: false, expect204: true);
                        }
                        finally
                        {
                            // The callback is restored even if a request throws, and before
                            // curl.exe runs.
                            ServicePointManager.ServerCertificateValidationCallback = origCallback;
                        }

                        // curl.exe runs as a separate OS process, independent of this process's HTTP stack.
                        curlAvailable = TryCurlCrossProcessCheck(log, "http://www.google.com", out curlGeneralOk);
                        // The portal curl check runs only when curl.exe exists. Its return value
                        // is not needed, since availability is already known.
                        if (curlAvailable)
                            TryCurlCrossProcessCheck(log, NorneViaUrl, out curlNorneViaOk);
                    }
                }

                log("=== END DIAGNOSTIC ===");
            }
            catch (Exception ex)
            {
                log("UNEXPECTED diagnostic failure: " + ex);
            }

            // Example: with no Up interface, issue is already NoNetworkHardware and Classify is
            // skipped. All flags are still false and appear that way in the summary.
            issue = issue != ConnectivityIssue.None ? issue : Classify(generalHttpOk, norneViaHttpOk, authProxySuspected,
                ncsiQueryOk, ncsiConnectedToInternet, curlAvailable, curlGeneralOk, curlNorneViaOk);

            string summary = BuildDeveloperSummary(issue, generalHttpOk, norneViaHttpOk,
                authProxySuspected, ncsiQueryOk, ncsiConnectedToInternet, curlAvailable, curlGeneralOk, curlNorneViaOk);
            log("");
            log("=== SUMMARY ===");
            log("Likely cause: " + issue);
            log(summary);
            return sb.ToString();
        }

        /// <summary>
        /// Checks the signals in priority order, and the first matching rule wins.
        /// </summary>
        private ConnectivityIssue Classify(
            bool generalHttpOk,
            bool norneViaHttpOk,
            bool authProxySuspected,
            bool ncsiQueryOk,
            bool ncsiConnectedToInternet,
            bool curlAvailable,
            bool curlGeneralOk,
            bool curlNorneViaOk)
        {
            // A suspected authenticating proxy outranks every other signal, even when both targets
            // were eventually reached with credentials.
            if (authProxySuspected)
                return ConnectivityIssue.AuthenticatingProxy;

            if (generalHttpOk && norneViaHttpOk)
                return ConnectivityIssue.None;

            // Example: general sites reachable and the portal not gives
            // NorneViaSpecificallyBlocked. If the general sites fail while the portal succeeds,
            // neither rule matches, and the independent paths below decide.
            if (generalHttpOk && !norneViaHttpOk)
                return ConnectivityIssue.NorneViaSpecificallyBlocked;

            // General HTTP failed for this process. If Windows' own Internet test (NCSI) or an
            // independent curl.exe process reached the internet, the block is application-specific.
            bool independentPathsWork = (ncsiQueryOk && ncsiConnectedToInternet) ||
                                        (curlAvailable && curlGeneralOk);
            if (independentPathsWork)
                return ConnectivityIssue.AppSpecificallyBlocked;

            // Reached when this process failed on the general sites and neither NetworkListManager
            // nor curl.exe reported success. This includes the case where neither of them could be
            // queried.
            return ConnectivityIssue.NoInternetAtAll;
        }

        /// <summary>
        /// Produces one line listing every signal, followed by one advice paragraph chosen by
        /// issue, so the reader can check the classification against the raw flags.
        /// </summary>
        private string BuildDeveloperSummary(
            ConnectivityIssue issue,
            bool generalHttpOk,
            bool norneViaHttpOk,
            bool authProxySuspected,
            bool ncsiQueryOk,
            bool ncsiConnectedToInternet,
            bool curlAvailable,
            bool curlGeneralOk,
            bool curlNorneViaOk)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"Signals: generalHttpOk={generalHttpOk} norneViaHttpOk={norneViaHttpOk} authProxySuspected={authProxySuspected} " +
                          $"ncsiQueryOk={ncsiQueryOk} ncsiConnectedToInternet={ncsiConnectedToInternet} curlAvailable={curlAvailable} curlGeneralOk={curlGeneralOk} curlNorneViaOk={curlNorneViaOk}");
            switch (issue)
            {
                case ConnectivityIssue.None:
                    sb.Append("No problem found — general internet sites and contest-portal.example were both reachable during this diagnostic pass. " +
                              "If the customer is still reporting a connection problem, it may be transient/intermittent; consider asking " +
                              "them to run this diagnostic again while the problem is actively happening.");
                    break;
                case ConnectivityIssue.NoNetworkHardware:
                    sb.Append("No action needed from you — the customer has no active network connection at all. Have them connect to WiFi/ethernet before retrying.");
                    break;
                case ConnectivityIssue.AuthenticatingProxy:
                    sb.Append("This network requires proxy authentication and the anonymous request failed while a request with the current Windows user's " +
                              "default credentials succeeded (or also failed — check the HTTP lines above for which). Ask the venue whether devices " +
                              "need to sign in to a proxy on this network, and whether this application can run under a user account already " +
                              "authenticated to it.");
                    break;
                case ConnectivityIssue.AppSpecificallyBlocked:
                    sb.Append("Windows itself (NetworkListManager) and/or curl.exe running as a separate process could reach the internet while this " +
                              "application's own HTTP/TCP attempts failed — this points at an application-level allow-list (only recognized browsers " +
                              "permitted outbound) rather than a network-wide outage. Recommend requesting a network exception from the venue's IT " +
                              "department — see the school-network IT exception email template, ideally requesting a destination-based exception for " +
                              "contest-portal.example:443 rather than one tied to this exe.");
                    break;
                case ConnectivityIssue.NorneViaSpecificallyBlocked:
                    sb.Append("General internet sites were reachable but contest-portal.example specifically was not (see the DNS/TCP/HTTP lines above for " +
                              "exactly where it failed) — suggests this domain is being filtered/blocked specifically, or SSL inspection is breaking " +
                              "the connection (check the TLS cert lines above for an unexpected issuer). Recommend requesting a domain-based " +
                              "exception for contest-portal.example from the venue's IT — see the school-network IT exception email template.");
                    break;
                case ConnectivityIssue.NoInternetAtAll:
                // Any unlisted enum value gets the same advice as NoInternetAtAll.
                default:
                    sb.Append("Nothing (this process, curl.exe, or Windows itself) could reach the internet, which is consistent with a genuine network " +
                              "outage rather than an application-specific block. Confirm with the customer that they are actually connected to a " +
                              "working network before investigating further.");
                    break;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Logs one HEAD request with its status, timing and socket error, and returns whether it
        /// counts as reachable. It uses the same 407 and 204 rules as QuickProbe but does not
        /// follow redirects, so a 3xx is logged and counts as success unless expect204 is set.
        /// </summary>
        private bool TryHttpRequest(Action<string> log, string url, bool useDefaultCredentials, bool expect204 = false)
        {
            var sw = Stopwatch.StartNew();
            string credsLabel = useDefaultCredentials ? "[with-creds]" : "[anon]";
            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "HEAD";
                req.Timeout = DiagTimeoutMs;
                req.KeepAlive = false;
                req.AllowAutoRedirect = false;
                // Credentials are set on both the request and the proxy, since a proxy challenge
                // is answered with the proxy's credentials.
                if (useDefaultCredentials)
                {
                    req.UseDefaultCredentials = true;
                    if (req.Proxy != null)
                        req.Proxy.Credentials = CredentialCache.DefaultCredentials;
                }

                using (var resp = (HttpWebResponse)req.GetResponse())
                {
                    sw.Stop();
                    log($"HTTP {credsLabel} {url} -> {(int)resp.StatusCode} {resp.StatusCode} ({sw.ElapsedMilliseconds}ms)");
                    // The generate_204 endpoint must return exactly 204, as in QuickProbe; a portal
                    // or proxy answering it with 200 or a redirect did not reach the real endpoint.
                    return !expect204 || resp.StatusCode == HttpStatusCode.NoContent;
                }
            }
            catch (WebException ex)
            {
                sw.Stop();
                string extra = "n/a";
                var respEx = ex.Response as HttpWebResponse;
                if (respEx != null)
                    extra = $"{(int)respEx.StatusCode} {respEx.StatusCode}";
                string socketInfo = "";
                // When present, the socket error code tells refused, reset and timed-out
                // connections apart in the log.
                if (ex.InnerException is SocketException se)
                    socketInfo = $", SocketError={se.SocketErrorCode}";
                log($"HTTP {credsLabel} {url} -> WebExceptionStatus={ex.Status}, HttpStatus={extra}{socketInfo}, Msg={ex.Message} ({sw.ElapsedMilliseconds}ms)");
                // Any HTTP response other than 407 proves the request got through, so a 404 or 500
                // still counts as reachable. A 407 means a proxy refused the request pending
                // authentication, so it counts as a failure, as does any error status from the
                // generate_204 endpoint.
                return respEx != null && respEx.StatusCode != HttpStatusCode.ProxyAuthenticationRequired && !expect204;
            }
            catch (Exception ex)
            {
                sw.Stop();
                log($"HTTP {credsLabel} {url} -> {ex.GetType().Name}: {ex.Message} ({sw.ElapsedMilliseconds}ms)");
                return false;
            }
        }

        /// <summary>
        /// Logs OK, TIMEOUT or FAIL for one TCP connect. It returns nothing because TCP results are
        /// informational only.
        /// </summary>
        private void TryTcpConnect(Action<string> log, string host, int port)
        {
            var sw = Stopwatch.StartNew();
            try
            {
                using (var client = new TcpClient())
                {
                    var iar = client.BeginConnect(host, port, null, null);
                    // WaitOne returns false after DiagTimeoutMs with no answer. A connection
                    // refused within the timeout signals the handle, and EndConnect then throws,
                    // so it is reported as a failure below rather than as a timeout.
                    bool success = iar.AsyncWaitHandle.WaitOne(DiagTimeoutMs);
                    sw.Stop();
                    if (success)
                    {
                        // EndConnect rethrows any connect error, which sends it to the catch
                        // below.
                        client.EndConnect(iar);
                        log($"TCP OK: {host}:{port} ({sw.ElapsedMilliseconds}ms)");
                    }
                    else
                    {
                        // On timeout, the client is disposed at the end of the using block while
                        // the connect is still pending.
                        log($"TCP TIMEOUT: {host}:{port} (no response within {DiagTimeoutMs}ms — typical of a silent firewall drop)");
                    }
                }
            }
            catch (Exception ex)
            {
                sw.Stop();
                // The error may arrive directly or wrapped, so both places are checked for a
                // socket error code.
                var se = (ex as SocketException) ?? (ex.InnerException as SocketException);
                string extra = se != null ? " SocketError=" + se.SocketErrorCode : "";
                log($"TCP FAIL: {host}:{port} -> {ex.GetType().Name}: {ex.Message}{extra} ({sw.ElapsedMilliseconds}ms)");
            }
        }

        /// <summary>
        /// Queries Windows' own network-connectivity service (NetworkListManager), which performs
        /// its own Internet test independently of any app's HTTP behavior, via late-bound
        /// COM (no compile-time reference to the netprofm assembly required).
        /// </summary>
        private bool TryCheckNetworkListManager(Action<string> log, out bool isConnectedToInternet)
        {
            // This is set before the try so the out value is false on every failure path.
            isConnectedToInternet = false;
            try
            {
                var clsid = new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B"); // NetworkListManager
                // If the class cannot be created, the exception lands in the catch and the method
                // returns false.
                var type = Type.GetTypeFromCLSID(clsid);
                object nlm = Activator.CreateInstance(type);
                // Properties are read by name through late binding. A missing property or a
                // non-bool result also throws into the catch.
                bool isConnected = (bool)type.InvokeMember("IsConnected",
                    System.Reflection.BindingFlags.GetProperty, null, nlm, null);
                isConnectedToInternet = (bool)type.InvokeMember("IsConnectedToInternet",
                    System.Reflection.BindingFlags.GetProperty, null, nlm, null);
                log($"Windows NetworkListManager (separate OS service, not this process): IsConnected={isConnected} " +
                    $"IsConnectedToInternet={isConnectedToInternet}");
                return true;
            }
            catch (Exception ex)
            {
                log("ERROR querying NetworkListManager: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Runs curl.exe as a separate OS process against url. Reports both whether curl.exe
        /// itself was available and whether it succeeded, so the two can be distinguished in
        /// the summary.
        /// </summary>
        private bool TryCurlCrossProcessCheck(Action<string> log, string url, out bool succeeded)
        {
            // succeeded stays false on every path except a completed run whose status code starts
            // with 2.
            succeeded = false;
            string curlPath = Environment.ExpandEnvironmentVariables("%WINDIR%\\System32\\curl.exe");
            // Returning false here marks curl.exe as unavailable. Classify then ignores
            // curlGeneralOk, and RunNetworkDiagnostic skips the portal curl check.
            if (!File.Exists(curlPath))
            {
                log("curl.exe not found — skipping cross-process check for " + url);
                return false;
            }

            var sw = Stopwatch.StartNew();
            try
            {
                // The arguments tell curl to discard the body and print only the status code. The
                // doubled braces produce a literal %{http_code} in the interpolated string, and
                // --max-time 5 caps curl at five seconds.
                var psi = new ProcessStartInfo
                {
                    FileName = curlPath,
                    Arguments = $"-s -o NUL -w \"%{{http_code}}\" --max-time 5 \"{url}\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                };
                using (var p = Process.Start(psi))
                {
                    string stdout = p.StandardOutput.ReadToEnd();
                    string stderr = p.StandardError.ReadToEnd();
                    // The 7000 ms wait leaves room beyond curl's own five-second limit.
                    bool exited = p.WaitForExit(7000);
                    sw.Stop();
                    if (!exited)
                    {
                        try { p.Kill(); } catch { }
                        log($"curl.exe check {url} -> TIMED OUT ({sw.ElapsedMilliseconds}ms)");
                        // A hung curl still means curl was available, so true is returned with
                        // succeeded left false.
                        return true;
                    }
                    string code = stdout.Trim();
                    // Example: output of 200 or 204 succeeds, while 301, 407 or 000 does not; curl
                    // prints 000 when no response arrived.
                    succeeded = code.Length > 0 && code[0] == '2'; // any 2xx counts as reachable
                    log($"curl.exe check {url} -> HTTP {code} (exit={p.ExitCode}) ({sw.ElapsedMilliseconds}ms)" +
                        (string.IsNullOrEmpty(stderr) ? "" : $" stderr={stderr.Trim()}"));
                    return true;
                }
            }
            catch (Exception ex)
            {
                sw.Stop();
                log($"curl.exe check {url} -> {ex.GetType().Name}: {ex.Message} ({sw.ElapsedMilliseconds}ms)");
                // A failure to start or read curl counts as curl being unavailable.
                return false;
            }
        }
    }
}
