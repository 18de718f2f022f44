/*
 * Checks YTConsole's command-line behaviour end to end by starting the built program in its own
 * dotnet process and comparing what it prints. The facts cover the help list, the version lines,
 * the messages for too few arguments and for an unknown command, and the JSON error for a
 * malformed video id.
 */
using System.Diagnostics;
using System.Text.Json;
using Xunit;

namespace YTConsole.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Runs the built YTConsole as its own process, the way a user runs it.
        /// </summary>
        public static (string Out, string Err) Run(params string[] args) => RunIn(AppContext.BaseDirectory, args);

        public static (string Out, string Err) RunIn(string workingDirectory, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = workingDirectory };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "YTConsole.dll"));
            foreach (var arg in args)
                psi.ArgumentList.Add(arg);
            using var process = Process.Start(psi);
            // Standard error is drained in the background while standard output is read to the
            // end. Reading one after the other could block: the child could fill the unread pipe's
            // buffer and then wait on it.
            var err = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (output, err.Result);
        }

        [Fact]
        public void HelpListsTheCommands()
        {
            // The second argument is only a placeholder, because a single argument makes the
            // program print Invalid args, as a later fact checks.
            var lines = Run("help", "x").Out.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            Assert.Equal(new[] { "channelpl", "channelv", "download", "playlist", "search", "searchv", "srt", "streams", "ver", "video", "video+streams" }, lines);
        }

        [Fact]
        public void VerPrintsTheTwoVersionLines()
        {
            Assert.Equal("Complied: 24 Feb 2026\nYTExplode version: 6.5.7\n", Run("ver", "x").Out);
        }

        [Fact]
        public void ASingleArgumentIsInvalid()
        {
            Assert.Equal("Invalid args\n", Run("help").Out);
        }

        [Fact]
        public void AnUnknownCommandIsInvalid()
        {
            Assert.Equal("Invalid command\n", Run("videos", "x").Out);
        }

        [Fact]
        public void ABadVideoIdPrintsTheJsonError()
        {
            var json = JsonDocument.Parse(Run("video", "bad!!").Out).RootElement;
            Assert.Contains("bad!!", json.GetProperty("Error").GetString());
            Assert.Equal("video", json.GetProperty("Id").GetString());
            Assert.Equal("bad!!", json.GetProperty("text").GetString());
        }
    }
}
