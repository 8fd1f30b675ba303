/*
 * Runs the built program as a child process against a temporary subscriptions file, then checks
 * its exit code and which lines remain; RunProgram passes the path through QB_SUBSCRIPTIONS, which
 * the request processor's OpenConnection reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace EvenUnsubscriber.Tests
{
    // Each test starts the built program as its own process, with QB_SUBSCRIPTIONS naming the
    // host's subscription file, and reads the exit code and what is left in the file.
    public class UnsubscribeTests
    {
        const string Subscriber = "{00000000-0000-0000-0000-000000000000}";

        private static int RunProgram(string subscriptionsPath)
        {
            // The program is started from the test output directory, so EvenUnsubscriber.dll must
            // be built there.
            var start = new ProcessStartInfo("dotnet", "EvenUnsubscriber.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                UseShellExecute = false
            };
            start.Environment["QB_SUBSCRIPTIONS"] = subscriptionsPath;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void DeletesTheDataAndUISubscriptionsOfTheProgram()
        {
            string path = Path.GetTempFileName();
            string other = "{11111111-1111-1111-1111-111111111111} Data";
            // The versions line and the other subscriber's line must both survive deletion.
            File.WriteAllLines(path, new[] { "12.0 13.0", Subscriber + " Data", other, Subscriber + " UI" });

            Assert.Equal(0, RunProgram(path));
            Assert.Equal(new[] { "12.0 13.0", other }, File.ReadAllLines(path));
            File.Delete(path);
        }

        [Fact]
        public void AnAlreadyDeletedSubscriptionExitsWith3120()
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "13.0", Subscriber + " UI" });

            // Only the low byte is compared, since some platforms keep just eight bits of an exit
            // code: 3120 & 0xFF is 48.
            Assert.Equal(3120 & 0xFF, RunProgram(path) & 0xFF);
            Assert.Equal(new[] { "13.0" }, File.ReadAllLines(path));
            File.Delete(path);
        }

        [Fact]
        public void AMissingHostExitsWith2()
        {
            // A fresh name in the temp directory points at no file, so OpenConnection throws.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

            Assert.Equal(2, RunProgram(path));
        }
    }
}
