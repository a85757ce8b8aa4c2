/*
 * Starts the API executable once per test process on the fixed loopback Url and keeps every
 * console line it prints in one shared list. Tests then read e-mail links and counts from those
 * lines. EnsureStarted must run before output is read, and CreateVerifiedUserAsync calls it
 * itself. Each read or write of the list happens under a lock on that list, because the output
 * handler appends from another thread.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace ValtaVan.Tests;

// The API stand-in on its loopback address (the app's ApiUrl), started once for the test run; the
// e-mail it would send is read from its console.
public static class TestApi
{
    public const string Url = "http://127.0.0.1:5080/";
    /// <summary>
    /// Besides collecting lines, this list is the lock object that guards the one-time start.
    /// </summary>
    private static readonly List<string> Output = new();
    /// <summary>
    /// Stays null until the first start; once it is set, later EnsureStarted calls return at once.
    /// </summary>
    private static Process _process;

    public static void EnsureStarted()
    {
        lock (Output)
        {
            if (_process != null)
            {
                return;
            }

            // Test binaries sit in bin/<configuration>/<target framework>, so the parent folder's
            // name gives the configuration and this folder's name the framework. Both are reused
            // to find the API's build output.
            var binFolder = new DirectoryInfo(AppContext.BaseDirectory);
            var configuration = binFolder.Parent!.Name;
            var root = binFolder;
            while (!File.Exists(Path.Combine(root.FullName, "ValtaVan.sln")))
            {
                root = root.Parent!;
            }

            var api = Path.Combine(root.FullName, "stubs", "ValtaVanApi", "bin", configuration, binFolder.Name, "ValtaVanApi.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{api}\" --urls {Url}")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(api)!
            })!;
            _process.OutputDataReceived += (_, e) => { lock (Output) { if (e.Data != null) Output.Add(e.Data); } };
            _process.BeginOutputReadLine();
            // Kills the API's process tree when the test process exits, so the port is not left
            // held.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => _process.Kill(true);

            // Polls up to 100 times at 100 ms, about 10 seconds, and returns as soon as a TCP
            // connection to the port succeeds.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", 5080);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new InvalidOperationException("The API stand-in did not start.");
        }
    }

    // The newest link of a kind ("Verification", "Password reset") printed for an e-mail address.
    public static async Task<string> WaitForLinkAsync(string kind, string email)
    {
        // The whole line must match. The email is escaped, but kind is not, so kind is read as
        // regex text.
        var pattern = new Regex($"^{kind} link for {Regex.Escape(email)}: (\\S+)$");
        // Retries 50 times at 100 ms, about 5 seconds, before throwing.
        for (var i = 0; i < 50; i++)
        {
            lock (Output)
            {
                // LastOrDefault keeps the newest matching line, so a later e-mail to the same
                // address wins.
                var match = Output.Select(l => pattern.Match(l)).LastOrDefault(m => m.Success);
                if (match != null)
                {
                    return match.Groups[1].Value;
                }
            }

            // The wait happens outside the lock so the output handler can add lines meanwhile.
            await Task.Delay(100);
        }

        throw new InvalidOperationException($"No {kind} link for {email}.");
    }

    // How many lines of the API stand-in's console hold the text.
    public static int Printed(string text)
    {
        lock (Output)
        {
            return Output.Count(l => l.Contains(text));
        }
    }

    // A new, verified account, as a person signs up and opens the link in the e-mail.
    public static async Task<(string Username, string Email, string Password)> CreateVerifiedUserAsync(string name = "tester")
    {
        EnsureStarted();
        // A Guid in N format is 32 hex characters. With the default name "tester", cutting to 20
        // characters keeps 14 of them.
        var username = $"{name}{Guid.NewGuid():N}"[..20];
        var email = $"{username}@mail.example";
        using var client = new HttpClient { BaseAddress = new Uri(Url) };
        // Both the sign-up post and the GET of the printed verification link must return success.
        var created = await client.PostAsJsonAsync("api/user/create", new { fullName = $"{name} tester", username, email, password = "secret123" });
        created.EnsureSuccessStatusCode();
        (await client.GetAsync(await WaitForLinkAsync("Verification", email))).EnsureSuccessStatusCode();
        return (username, email, "secret123");
    }
}
