using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ScratchMap.Tests
{
    /// <summary>
    /// The phone stand-in as a program of its own, started as README's start does, with the input
    /// lines of one session; gives the screen after each of them.
    /// </summary>
    public static class PhoneSession
    {
        public static List<string> Run(string apiUrl, string dataFolder, string gps, params string[] input)
        {
            var start = new ProcessStartInfo("dotnet", Path.Combine(System.AppContext.BaseDirectory, "Phone.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["SCRATCHMAP_API_URL"] = apiUrl;
            start.Environment["XDG_DATA_HOME"] = dataFolder;
            start.Environment["SCRATCHMAP_GPS"] = gps;
            using var phone = Process.Start(start);
            var screens = new List<string> { ReadScreen(phone.StandardOutput) };
            foreach (var line in input)
            {
                // A tap names what it taps ("tap Pluse"): its number comes from the last screen.
                var tap = Regex.Match(line, @"^tap (.+)$");
                phone.StandardInput.WriteLine(tap.Success ? "tap " + Number(screens.Last(), tap.Groups[1].Value) : line);
                var screen = ReadScreen(phone.StandardOutput);
                Assert.DoesNotContain("crash:", screen);
                screens.Add(screen);
            }
            phone.StandardInput.WriteLine("quit");
            phone.WaitForExit(20000);
            return screens;
        }

        static string ReadScreen(StreamReader output)
        {
            var lines = new List<string>();
            string line;
            while ((line = output.ReadLine()) != null && line.Length > 0)
            {
                lines.Add(line);
            }
            return string.Join("\n", lines);
        }

        /// <summary>
        /// The number of the view that shows this image name or text.
        /// </summary>
        public static int Number(string screen, string what)
        {
            var match = Regex.Match(screen, @"\[(\d+)\] [(""]" + Regex.Escape(what) + @"[)""]");
            Assert.True(match.Success, $"no '{what}' to tap on:\n{screen}");
            return int.Parse(match.Groups[1].Value);
        }

        public static int Count(string screen, string what) => Regex.Matches(screen, Regex.Escape(what)).Count;
    }
}
