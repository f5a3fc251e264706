/*
 * Reads a tab-indented briefing text file, groups its lines into sections keyed by each unindented
 * header line, and prints an HTML page built from those sections to standard output. Main first
 * normalizes tab separators so columns line up, then fills the sections dictionary in one pass.
 * Every later block looks a section up by its exact header text and drops the section's first row
 * as its column header. The package table joins the pilot roster to the package element rows by
 * position, and the steerpoint table derives a value for each steerpoint from leg distances,
 * working backward from the last one. An optional second argument names a file whose target_ lines
 * feed a target steerpoint table.
 */
using System;
using System.IO;
using System.Globalization;

using System.Linq;
using System.Collections.Generic;
 
namespace xbrief
{
    class Program
    {
        /// <summary>
        /// Holds one pilot name taken from a roster row; the package table shows it in the roster
        /// line of its flight.
        /// </summary>
        public class Element
        {
            public string Pilot;
        }
        
        /// <summary>
        /// Groups the pilots of one roster row in column order; Main fills only Elements, and the
        /// flight's position in Package.Flights is what links it to a package element pair.
        /// </summary>
        public class Flight
        {
            public string Id;
            public string Callsign;
            public List<Element> Elements;

            public Flight()
            {
                Elements = new List<Element>();
            }
        }
        
        /// <summary>
        /// Collects one Flight per pilot roster row, in roster order, plus the package number read
        /// from the mission overview.
        /// </summary>
        public class Package
        {
            public string Id;
            public List<Flight> Flights;

            public Package()
            {
                Flights = new List<Flight>();
            }
        }

        /// <summary>
        /// Reads an altitude cell as a number: text starting with '-' counts as 0, otherwise
        /// trailing 'M' and 'A' characters are trimmed and the rest is parsed with the invariant
        /// culture, so "12A" gives 12 and any other suffix makes Double.Parse throw.
        /// </summary>
        static double ParseAlt(String input)
        {
            if (input.StartsWith("-"))
                return 0.0;
            else
                return Double.Parse(input.TrimEnd(new Char[] { 'M', 'A' }), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a distance cell the same way but with no suffix trimming; a cell starting with '-'
        /// counts as 0, which the steerpoint loop treats as a zero-length leg.
        /// </summary>
        static double ParseDist(String input)
        {
            if (input.StartsWith("-"))
                return 0.0;
            else
                return Double.Parse(input, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns 1 with a usage line when no path is given; otherwise it builds the whole page as
        /// one string, prints it and returns 0.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: ezboards path_to_briefing_txt [path_to_callsign_ini]\n");
                return 1;
            }

            // Collapses doubled tab separators, then adds back an empty column before the T/O and
            // Rot/day cells and an Aircraft: heading after Callsign:, so the columns of each row
            // line up with the fixed indexes read below. The collapsing replacements must run
            // first, or they would merge the inserted double tabs again.
            String bms_briefing_out = File.ReadAllText(args[0])
                .Replace("\t\t", "\t")
                .Replace("\t \t", "\t")
                .Replace("\tT/O", "\t\tT/O")
                .Replace("\tRot/day", "\t\tRot/day")
                .Replace("Callsign:\tStation Area:", "Callsign:\tAircraft:\tStation Area:");

            // Maps the full text of each header line to the rows under it; a repeated header
            // replaces the rows of the earlier section.
            Dictionary<string, List<string[]>> sections = new Dictionary<string, List<string[]>>();

            string stamp = "";
            string key = "";
            // Rows of the section currently being read; each header line replaces it with a fresh
            // list.
            List<string[]> rows = null;

            // Splits on the platform newline sequence, so header keys match the lookups below only
            // when the file uses the same line endings.
            foreach (String line in bms_briefing_out.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
            {
                // Skips blank and one-character lines without ending the current section.
                if (line.Length < 2)
                    continue;

                // An indented line is a data row of the current section; the leading tab is
                // dropped so column 0 is the first real cell.
                if (line.StartsWith("\t"))
                {
                    String[] columns = line.Substring(1).Split("\t");
                    if (columns.Length == 0)
                        continue;
                    rows.Add(columns);
                }
                else
                {
                    // The BRIEFING RECORD line is kept for the footer and also starts a section
                    // like any other header.
                    if (line.StartsWith("BRIEFING RECORD"))
                        stamp = line;

                    // A section is stored when the next header line arrives, the last one after the
                    // loop. The first store puts the empty key with null rows.
                    sections[key] = rows;

                    key = line;
                    rows = new List<string[]>();
                }
            }
            sections[key] = rows;

            String html = "<html><head><title>Falcon BMS Mission Briefing</title>\n";
            html += " <link rel=\"stylesheet\" href=\"style.css\" type=\"text/css\" media=\"screen\" />\n";
            html += " <link rel=\"icon\" type=\"image/png\" href=\"favicon.png\" />\n";
            html += "</head><body>\n";
            
            Package package = new Package();

            // The own flight id is the text before the first space of the first overview cell, so
            // that cell must contain a space; it is compared with package element callsigns to
            // pick the highlighted flight.
            String own_flight_id = sections["Mission Overview:"][0][0].Substring(0, sections["Mission Overview:"][0][0].IndexOf(" "));
            package.Id = sections["Mission Overview:"][1][1];

            // The first roster row is its column header and is removed; each remaining row becomes
            // one Flight.
            var roster = sections["Pilot Roster:"];
            roster.RemoveAt(0);

            for (int i = 0; i < roster.Count; i++)
            {
                Flight flight = new Flight();

                var r = roster[i];
                // Cells after column 0 become one Element each, in column order; column 0 is not
                // stored.
                for (int j = 1; j < r.Length; j++)
                {
                    Element pilot = new Element();

                    pilot.Pilot = r[j];
                    flight.Elements.Add(pilot);
                }

                package.Flights.Add(flight);
            }

            html += "<div class=\"page\">\n";
            html += "<div class=\"section\">\n";
            html += "<table>\n";
            html += "<tr><th class=\"title\" colspan=\"5\">Package #" + package.Id + "</th></tr>\n";
            html += "<tr class=\"header\" ><th width=\"12%\">Callsign:</th><th width=\"22%\">Flt #:</th><th width=\"22%\">Role:</th><th width=\"22%\">Aircraft:</th><th width=\"22%\">VHF:</th></tr>\n";

            // flight_vhf and flight_tacan have five rows each. Flights past the fifth get no VHF
            // preset and no slot channel.
            String[] flight_vhf = { "VHF #15", "VHF #16", "VHF #17", "VHF #18", "VHF #19" };

            // Row i holds the channels of flight i, indexed by element number minus one.
            String[][] flight_tacan = {
                new String[] { "12Y", "22Y", "75Y", "85Y" },
                new String[] { "13Y", "23Y", "76Y", "86Y" },
                new String[] { "14Y", "24Y", "77Y", "87Y" },
                new String[] { "15Y", "25Y", "78Y", "88Y" },
                new String[] { "16Y", "26Y", "79Y", "89Y" }
            };

            // The key is the whole header line, so it includes the tab and the legend text
            // exactly.
            var package_elements = sections["Package Elements: \tx  = Primary Flight"];
            package_elements.RemoveAt(0);

            // Package element rows come in pairs, a callsign row then a label row, so an odd
            // trailing row is ignored. Pair i is matched to roster flight i by position, so both
            // sections must list flights in the same order.
            for (int i = 0; i < package_elements.Count / 2; i++)
            {
                var p_callsign = package_elements[i * 2];
                var p_label = package_elements[i * 2 + 1];
                var p_slots = new String[4];
                var p_roster = new String[4];

                for (int j = 0; j < 4; j++) { 
                    String label = "";
                    String slot = "";

                    // At most four elements per flight are shown; unused slots stay empty strings
                    // so the table keeps five cells per row.
                    if (j < package.Flights[i].Elements.Count)
                    {
                        label = "#" + (j + 1) + " " + package.Flights[i].Elements[j].Pilot;
                        // Builds the slot number from the flight and element index. For example,
                        // flight 2, element 3 gives "23" and is followed by flight_tacan[1][2],
                        // "76Y".
                        slot = (i + 1) + "" + (j + 1) + (i < flight_tacan.Length ? "    (" + flight_tacan[i][j] + ")" : "");
                    }

                    p_roster[j] = label;
                    p_slots[j] = slot;
                }

                // Flights alternate between the odd and even styles, starting with odd, and all
                // four rows of a flight share the style.
                String style_flight = "";
                if (i % 2 == 0)
                    style_flight = " class=\"odd\"";
                else
                    style_flight = " class=\"even\"";

                // The own flight replaces the stripe with ownflight for its callsign and label
                // rows.
                if (string.Equals(p_callsign[0], own_flight_id))
                    style_flight = " class=\"ownflight\"";

                html += "<tr" + style_flight + ">";
                html += "<td>" + p_callsign[0] + "</td>";
                html += "<td>" + p_callsign[1] + "</td>";
                html += "<td>" + p_callsign[2] + "</td>";
                html += "<td>" + p_callsign[3] + "</td>";
                html += "<td>" + (i < flight_vhf.Length ? flight_vhf[i] : "") + " </td>";
                html += "</tr>\n";

                html += "<tr" + style_flight + ">";
                html += "<td>" + p_label[0] + "</td>";
                html += "<td>" + p_label[1] + "</td>";
                html += "<td>" + p_label[2] + "</td>";
                html += "<td>" + p_label[3] + "</td>";
                html += "<td></td>";
                html += "</tr>\n";

                // The own flight's roster and slot rows switch to ownroster; other flights keep
                // their stripe.
                if (string.Equals(p_callsign[0], own_flight_id))
                    style_flight = " class=\"ownroster\"";

                html += "<tr" + style_flight + ">";
                html += "<td></td>";
                html += "<td>" + p_roster[0] + "</td>";
                html += "<td>" + p_roster[1] + "</td>";
                html += "<td>" + p_roster[2] + "</td>";
                html += "<td>" + p_roster[3] + " </td>";
                html += "</tr>\n";

                html += "<tr" + style_flight + ">";
                html += "<td></td>";
                html += "<td>" + p_slots[0] + "</td>";
                html += "<td>" + p_slots[1] + "</td>";
                html += "<td>" + p_slots[2] + "</td>";
                html += "<td>" + p_slots[3] + " </td>";
                html += "</tr>\n";
            }

            html += "</table>\n";
            html += "</div>\n";

            // Comm Ladder, Steerpoints and Weather are optional and skipped when their header is
            // absent, while a missing package section above makes the dictionary lookup throw.
            if (sections.ContainsKey("Comm Ladder:")) {
                html += "<div class=\"section\">\n";
                html += "<table>\n";
                html += "<tr><th class=\"title\" colspan=\"4\">Comm Ladder</th></tr>\n";
                html += "<tr class=\"header\" ><th>Agency:</th><th>Callsign:</th><th>UHF [Ch]:</th><th>VHF [Ch]:</th></tr>\n";
                
                var comms = sections["Comm Ladder:"];
                // Drops the column header row; each remaining row needs at least four cells.
                comms.RemoveAt(0);

                int count = 0;
                foreach (String[] row in comms)
                {
                    String style;
                    if (count % 2 == 0)
                        style = " class=\"odd\"";
                    else
                        style = " class=\"even\"";

                    html += "<tr" + style + ">";
                    html += "<td>" + row[0] + "</td>";
                    html += "<td>" + row[1] + "</td>";
                    html += "<td>" + row[2] + "</td>";
                    html += "<td>" + row[3] + "</td>";
                    html += "</tr>\n";

                    count++;
                }

                html += "</table>\n";
                html += "</div>\n";
            }

            // Closes the first page and opens the second, which holds steerpoints, targets,
            // weather and the footer stamp.
            html += "</div>\n";
            html += "<div class=\"page\">\n";

            if (sections.ContainsKey("Steerpoints:"))
            {
                var waypoints = sections["Steerpoints:"];
                waypoints.RemoveAt(0);

                // With a single steerpoint the loop never runs, so marks[0] stays null and the cell
                // is empty. With no steerpoints the index -1 throws.
                double[] alt = new double[waypoints.Count];
                String[] marks = new string[waypoints.Count];

                // The last steerpoint is fixed at 1500, and each earlier one is derived from the
                // one after it.
                alt[waypoints.Count - 1] = 1500.0;

                for (int i = waypoints.Count - 2; i >= 0; i--)
                {
                    // wd is the distance of the leg that ends at steerpoint i+1 (column 3 of that
                    // row), and ra is 20 when the altitude cell of steerpoint i parses below 5.0,
                    // else 15.
                    double wd = ParseDist(waypoints[i + 1][3]);
                    double ra = ParseAlt(waypoints[i][6]) < 5.0 ? 20.0 : 15.0;

                    // For example, alt[i+1] = 1500, wd = 40 and ra = 20 give alt[i] = 2300, shown
                    // as "2300". The display divides by 100, rounds to a whole number and appends
                    // "00", so 2340 also shows as "2300".
                    alt[i] = alt[i + 1] + (wd * ra);
                    marks[i] = wd > 0 ? (alt[i] / 100.0).ToString("F0") + "00" : "--";
                    // Both marks are rewritten at each step, so marks[k] for k ≥ 1 ends with the
                    // leg that ends at k, and marks[0] uses the same leg as marks[1]; a leg of
                    // zero or '-' shows "--".
                    marks[i + 1] = wd > 0 ? (alt[i + 1] / 100.0).ToString("F0") + "00" : "--";
                }

                html += "<div class=\"section\">\n";
                html += "<table>\n";
                html += "<tr><th class=\"title\" colspan=\"10\">Steerpoints</th></tr>\n";
                html += "<tr class=\"header\" ><th>#:</th><th>Desc:</th><th>Time:</th><th>Dist:</th><th>Head:</th><th>Cas:</th><th>Alt:</th><th>Action:</th><th>Form:</th><th>Min Fuel:</th></tr>\n";

                int count = 0;
                foreach (String[] row in waypoints)
                {
                    String style;
                    if (count % 2 == 0)
                        style = " class=\"odd\"";
                    else
                        style = " class=\"even\"";

                    // Abbreviates the action cell in place, for example "immediate" to "imdt.";
                    // each row needs at least nine cells.
                    row[7] = row[7].Replace("immediate", "imdt.");
                    row[7] = row[7].Replace("delayed", "del.");

                    html += "<tr" + style + ">";
                    html += "<td>" + row[0] + "</td>";
                    html += "<td>" + row[1] + "</td>";
                    html += "<td>" + row[2] + "</td>";
                    html += "<td>" + row[3] + "</td>";
                    html += "<td>" + row[4] + "</td>";
                    html += "<td>" + row[5] + "</td>";
                    html += "<td>" + row[6] + "</td>";
                    html += "<td>" + row[7] + "</td>";
                    html += "<td>" + row[8] + "</td>";
                    // This column shows the value computed above rather than a cell of the row,
                    // matched to the row by its position.
                    html += "<td style=\"text-align:center\">" + marks[count] + "</td>";
                    html += "</tr>\n";

                    count++;
                }

                html += "</table>\n";
                html += "</div>\n";
            }

            // The target table is built only when a second path is given.
            if (args.Length == 2)
            {
                String data = File.ReadAllText(args[1]);

                String c_data = "";
                c_data += "<div class=\"section\">\n";
                c_data += "<table>\n";
                c_data += "<tr><th class=\"title\" colspan=\"4\">Target Steerpoints</th></tr>\n";
                c_data += "<tr class=\"header\" ><th>#:</th><th>Target:</th></tr>\n";

                int count = 0;
                foreach (String line in data.Split(new[] { Environment.NewLine }, StringSplitOptions.None))
                {
                    if (!line.StartsWith("target_"))
                        continue;

                    // The 7-character target_ prefix is dropped and the rest is split on "=" and
                    // ", ", so "target_0=a, b, c, d, Bridge" gives cols[0] "0" and cols[5]
                    // "Bridge".
                    String[] cols = line.Substring(7).Split(new string[] { "=", ", " }, StringSplitOptions.None);
                    // cols[0] must be an integer or Int32.Parse throws; the table shows it plus
                    // one, so target_0 is listed as 1.
                    int id = Int32.Parse(cols[0]);

                    // Lines with fewer than six parts or a "Not set" name are skipped and do not
                    // advance the stripe count.
                    if (cols.Length >= 6 && !cols[5].Equals("Not set"))
                    {
                        String style;
                        if (count % 2 == 0)
                            style = " class=\"odd\"";
                        else
                            style = " class=\"even\"";

                        c_data += "<tr" + style + ">";
                        c_data += "<td>" + (id + 1).ToString() + "</td>";
                        c_data += "<td>" + cols[5].Trim() + "</td>";
                        c_data += "</tr>\n";

                        count++;
                    }
                }

                c_data += "</table>\n";
                c_data += "</div>\n";

                // The table is built in its own string and appended only if at least one target
                // row was written.
                if (count > 0)
                    html += c_data;
            }

            if (sections.ContainsKey("Weather:"))
            {
                html += "<div class=\"section\">\n";
                html += "<table>\n";
                html += "<tr><th class=\"title\" colspan=\"4\">Weather</th></tr>\n";
                html += "<tr class=\"header\" ><th>Conditions @</th><th>Take Off:</th><th>Target Area:</th><th>Landing:</th></tr>\n";

                var weather = sections["Weather:"];
                // Drops the column header row; each weather row needs four cells.
                weather.RemoveAt(0);

                int count = 0;
                foreach (String[] row in weather)
                {
                    String style;
                    if (count % 2 == 0)
                        style = " class=\"odd\"";
                    else
                        style = " class=\"even\"";

                    html += "<tr" + style + ">";
                    html += "<td>" + row[0] + "</td>";
                    html += "<td>" + row[1] + "</td>";
                    html += "<td>" + row[2] + "</td>";
                    html += "<td>" + row[3] + "</td>";
                    html += "</tr>\n";

                    count++;
                }

                html += "</table>\n";
                html += "</div>\n";
            }

            // The footer shows the BRIEFING RECORD line, or stays empty when the file has none.
            html += "<div class=\"section\"><table><tr><th class=\"stamp\">" + stamp + "</th></tr></table>";
            html += "</div>\n";
            html += "</div>\n";
            html += "</body></html>\n";
 
            // The page goes to standard output rather than to a file, so the caller redirects it
            // to save it.
            Console.WriteLine(html);
            return 0;
        }
    }
}
