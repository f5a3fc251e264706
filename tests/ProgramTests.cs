/*
 * Tests that run the program's entry point in-process with command-line style arguments and treat
 * everything it writes to standard output as the generated HTML page. Run loads the program
 * assembly by name, swaps Console.Out for a string writer while Main runs, then puts the previous
 * writer back. Inputs come from the sample folder beside the test binaries, or from edited copies
 * of the sample briefing written to temporary files. Each test checks the exit code and looks for
 * exact markup fragments in the page.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace xbrief.Tests
{
    // Runs the program's entry point as a command line does, with standard output captured.
    public class ProgramTests
    {
        /// <summary>
        /// Resolves a file under the "sample" folder of the test output directory, so the samples
        /// must be copied there at build time.
        /// </summary>
        static String Sample(String name)
        {
            return Path.Combine(AppContext.BaseDirectory, "sample", name);
        }

        static String Temp(String text)
        {
            // GetTempFileName creates a new empty file with a unique name; nothing here deletes
            // these files afterwards.
            String path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        static int Run(out String output, params String[] args)
        {
            TextWriter saved = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                // The assembly is loaded by its simple name, so it must be resolvable from the
                // test's load context; EntryPoint is the program's Main method.
                MethodInfo main = Assembly.Load("ezboards").EntryPoint;
                // The string array is wrapped as the single element of the parameter array because
                // Main takes one string[] parameter; the cast assumes Main returns int.
                int code = (int)main.Invoke(null, new object[] { args });
                output = writer.ToString();
                return code;
            }
            finally
            {
                // Runs even if Main throws, so later tests still write to the real console.
                Console.SetOut(saved);
            }
        }

        [Fact]
        public void NoArgumentPrintsUsageAndExitsOne()
        {
            String output;
            Assert.Equal(1, Run(out output));
            Assert.StartsWith("Usage: ezboards path_to_briefing_txt [path_to_callsign_ini]", output);
        }

        [Fact]
        public void BriefingBecomesPage()
        {
            String page;
            Assert.Equal(0, Run(out page, Sample("briefing.txt")));

            Assert.Contains("<th class=\"title\" colspan=\"5\">Package #5432</th>", page);
            Assert.Contains("<tr class=\"odd\"><td>Eagle2</td><td>4023</td><td>Escort</td><td>3 F-15C</td><td>VHF #15 </td></tr>", page);
            Assert.Contains("<tr class=\"odd\"><td>Support</td><td>Push 08:05</td><td>AIM-120</td><td>TOT 08:25</td><td></td></tr>", page);
            Assert.Contains("<tr class=\"odd\"><td></td><td>#1 Iceman</td><td>#2 Slider</td><td>#3 Hollywood</td><td> </td></tr>", page);
            Assert.Contains("<tr class=\"odd\"><td></td><td>11    (12Y)</td><td>12    (22Y)</td><td>13    (75Y)</td><td> </td></tr>", page);
            Assert.Contains("<tr class=\"ownflight\"><td>Viper1</td><td>x 4022</td><td>Strike</td><td>2 F-16C</td><td>VHF #16 </td></tr>", page);
            Assert.Contains("<tr class=\"ownflight\"><td>Primary</td><td>Push 08:10</td><td>Mk-84</td><td>TOT 08:30</td><td></td></tr>", page);
            Assert.Contains("<tr class=\"ownroster\"><td></td><td>#1 Maverick</td><td>#2 Goose</td><td></td><td> </td></tr>", page);
            Assert.Contains("<tr class=\"ownroster\"><td></td><td>21    (13Y)</td><td>22    (23Y)</td><td></td><td> </td></tr>", page);

            Assert.Contains("<tr class=\"even\"><td>AWACS</td><td>Magic</td><td>251.00 [5]</td><td>138.05 [5]</td></tr>", page);
            Assert.Contains("<td>Takeoff imdt.</td>", page);
            Assert.Contains("<td>Strike del.</td>", page);
            Assert.Contains("<tr class=\"even\"><td>Wind</td><td>270/10</td><td>280/25</td><td>270/10</td></tr>", page);
            Assert.Contains("<th class=\"stamp\">BRIEFING RECORD 2026-12-14 06:00</th>", page);
            Assert.DoesNotContain("Target Steerpoints", page);

            // Flights past the fifth have no VHF preset or slot channel to show.
            String text = File.ReadAllText(Sample("briefing.txt"));
            // Each pass inserts its flight directly after Viper1, so counting down leaves the
            // order Viper1, Flight3, Flight4, Flight5, Flight6. The search strings end in "\n", so
            // they only match when the sample uses LF line endings.
            for (int k = 6; k >= 3; k--)
                text = text.Replace("\tViper1\tMaverick\tGoose\n", "\tViper1\tMaverick\tGoose\n\tFlight" + k + "\tPilot" + k + "\n")
                    .Replace("\tMk-84\tTOT 08:30\n", "\tMk-84\tTOT 08:30\n\tFlight" + k + "\t40" + k + "\tCAP\t2 F-16C\n\tSupport\tPush\tAIM-9\tTOT\n");
            Assert.Equal(0, Run(out page, Temp(text)));
            // The VHF presets run on from Eagle2 #15 and Viper1 #16 through Flight3 #17 and
            // Flight4 #18, so Flight5 gets #19.
            Assert.Contains("<td>Flight5</td><td>405</td><td>CAP</td><td>2 F-16C</td><td>VHF #19 </td>", page);
            Assert.Contains("<td>Flight6</td><td>406</td><td>CAP</td><td>2 F-16C</td><td> </td>", page);
            // The sixth flight's roster row shows only the slot number, with nothing in
            // parentheses.
            Assert.Contains("<td></td><td>61</td><td></td>", page);
        }

        [Fact]
        public void PageLinksStyleAndIconThatShipBesideIt()
        {
            String page;
            Run(out page, Sample("briefing.txt"));
            // Climbs four levels from the bin/configuration/framework output folder to the
            // repository root, which only works with that build layout.
            String src = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src");
            // Every href in the page must name a file that exists under src.
            foreach (Match link in Regex.Matches(page, "href=\"([^\"]*)\""))
                Assert.True(File.Exists(Path.Combine(src, link.Groups[1].Value)), link.Groups[1].Value);
            String css = File.ReadAllText(Path.Combine(src, "style.css"));
            Assert.Contains(".ownflight", css);
            Assert.Contains(".ownroster", css);
        }

        [Fact]
        public void TargetSteerpointsFromCallsignIni()
        {
            String page;
            Assert.Equal(0, Run(out page, Sample("briefing.txt"), Sample("callsign.ini")));
            // Only targets 1 and 3 appear, as consecutive rows, and they close the table.
            Assert.Contains("<tr class=\"odd\"><td>1</td><td>Bridge</td></tr>\n<tr class=\"even\"><td>3</td><td>Depot</td></tr>\n</table>", page);
            Assert.DoesNotContain("Not set", page);

            // Neither of these entries produces a target row, so the whole Target Steerpoints
            // section must be left out.
            String ini = Temp(String.Join(Environment.NewLine, "target_0=0, 0, 0, 0, Not set", "target_1=1200.0, 3400.0", ""));
            Run(out page, Sample("briefing.txt"), ini);
            Assert.DoesNotContain("Target Steerpoints", page);
        }

        [Fact]
        public void AltitudeMarksCountBackFromLastSteerpoint()
        {
            String page;
            Run(out page, Sample("briefing.txt"));
            // The altitude marks are the only cells whose style ends in "text-align:center"; they
            // are compared in page order.
            var marks = Regex.Matches(page, "text-align:center\">([^<]*)<").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "2100", "1900", "--", "1600", "1500" }, marks);
        }

        [Fact]
        public void SectionsMissingFromBriefingAreLeftOut()
        {
            String text = File.ReadAllText(Sample("briefing.txt"));
            // Takes everything from the record stamp to the end of the text.
            String stamp = text.Substring(text.IndexOf("BRIEFING RECORD"));
            String page;
            // Cuts from the comm ladder up to the stamp, so the steerpoint and weather sections
            // disappear as well.
            Assert.Equal(0, Run(out page, Temp(text.Substring(0, text.IndexOf("Comm Ladder:")) + stamp)));
            Assert.Contains("Package #5432", page);
            Assert.DoesNotContain("Comm Ladder", page);
            Assert.DoesNotContain("Steerpoints", page);
            Assert.DoesNotContain("Weather", page);
        }

        [Fact]
        public void LastSectionOfBriefingIsKept()
        {
            String text = File.ReadAllText(Sample("briefing.txt"));
            int at = text.IndexOf("BRIEFING RECORD");
            String page;
            // Moves the stamp section to the front, which makes the weather section the last one
            // in the file.
            Run(out page, Temp(text.Substring(at) + text.Substring(0, at)));
            Assert.Contains("<td>Wind</td><td>270/10</td>", page);
            Assert.Contains("<th class=\"stamp\">BRIEFING RECORD 2026-12-14 06:00", page);
        }
    }
}
