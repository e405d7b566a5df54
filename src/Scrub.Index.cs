/*
 * Turns the text of an index page into show data: it reads channel items, the date and logo, and
 * per-show fields into Scrub's members through GetElements and GetMultiElement under the SiteIni
 * rules, then runs the matching configured operations on them. Before each read it points Page and
 * IndexPage at the text and sets ElementName, so those members are shared state for the helper
 * calls. MergeIndex brings the shows of several index page sections into one time-ordered list,
 * using GetTime for each show's start and IndexTimeSpan for per-section spans. SortIndex reorders
 * a single list by start time, and SelectBlocks keeps or drops blocks by number or text. The merge
 * and the sort change the arrays passed to them, marking each show they take.
 */
using System;

namespace LorveTro
{
    internal partial class Scrub
    {
        // Routines
        private DateTime GetTime(string IndexShow, DateTime previous, SiteIni ScrubStrings)
        {
            // Falls back to the previous show's time, so an entry whose start can't be read
            // inherits the time before it; MergeIndex chains this through each section.
            DateTime result = previous;
            string rs_s = GetElements(IndexShow, ScrubStrings.IndexStart, true);

            // Standard style because of culture setting to be used within all regions
            rs_s = rs_s.Replace(".", ":").Replace(",", ":").Replace("'", ":");

            // Dots, commas and apostrophes were turned into colons above, so '20.15' becomes
            // '20:15'. Only a value that splits into exactly two parts, both numeric once AM/PM is
            // removed, is taken as a time. '20:15:30' (three parts) or an empty string keeps the
            // previous value.
            bool no_datetime = true;
            double dummyvalue;
            char[] delimiters = { ':' };
            var contents = rs_s.Split(delimiters);
            if (contents.Length == 2)
            {
                no_datetime = (!double.TryParse(contents[0].Trim(), out dummyvalue) ||
                             !double.TryParse(contents[1].Replace("AM", "").Replace("PM", "").Trim(), out dummyvalue));
            }

            if (!no_datetime)
            {
                // Parsed with the program's inside culture; the text carries no date, so DateTime
                // parsing supplies the current date and only the time of day comes from the page.
                result = Convert.ToDateTime(rs_s, Program.CultureInside);
            }

            return result;
        }

        /// <summary>
        /// Interleaves the shows of several index page sections (key = section number, expected to
        /// run 0, 1, 2 and so on) into one list ordered by start time. Shows are taken in runs from
        /// each section in turn. A run ends where a separator string or a jump in time shows that
        /// the next show belongs to a later block. Taken entries are set to null in the caller's
        /// arrays. Returns null when there are no shows or no usable time structure.
        /// </summary>
        private string[] MergeIndex(System.Collections.Generic.Dictionary<int, string[]> ShowsPerIndexpage, SiteIni ScrubStrings)
        {
            // Merge showdetail pages belonging to one day

            Utils u = new Utils(config, false); // informal logging of listing

            // Stays null when every section is empty.
            string[] result = null;

            // The count sizes the result and sorted-time arrays and sets how many shows the merge
            // loop must place.
            int totalshows = 0;
            foreach (int i in ShowsPerIndexpage.Keys)
            {
                totalshows = totalshows + ShowsPerIndexpage[i].Length;
            }

            if (totalshows != 0)
            {
                // Building table of the start times corresponding with the shows
                System.Collections.Generic.Dictionary<int, System.DateTime[]> BigTime =
                    new System.Collections.Generic.Dictionary<int, System.DateTime[]>();

                System.DateTime[] BigTimesSortedTable = new System.DateTime[totalshows];

                foreach (int i in ShowsPerIndexpage.Keys)
                {
                    // Each section starts its chain from default(DateTime), so shows before the
                    // first readable time in a section get that value.
                    DateTime previous = default(DateTime);
                    System.DateTime[] table = new System.DateTime[ShowsPerIndexpage[i].Length];
                    int j = 0;
                    foreach (string IndexShow in ShowsPerIndexpage[i])
                    {
                        table[j] = GetTime(IndexShow, previous, ScrubStrings);
                        previous = table[j];
                        j++;
                    }
                    BigTime[i] = table;
                }

                bool IsTimetable = false;
                bool validtimesplit = true;
                // A split entry whose first line lacks 'timespan=' turns off fixed timespans; with
                // no split entries at all this stays true.
                foreach (int i in ScrubStrings.IndexShowSplit.Keys)
                {
                    if (!ScrubStrings.IndexShowSplit[i][0].Contains("timespan="))
                    {
                        validtimesplit = false;
                    }
                }

                bool debug = false;
                TimeSpan totaltimespan = TimeSpan.FromHours(0);
                // IndexTimeSpan derives one span per section from the parsed times; a nonzero
                // total is taken as proof that the pages carry real start times.
                System.Collections.Generic.Dictionary<int, TimeSpan> timespans = IndexTimeSpan(BigTime);
                foreach (int i in timespans.Keys)
                {
                    totaltimespan = totaltimespan.Add(timespans[i]);
                }
                IsTimetable = (totaltimespan != TimeSpan.FromHours(0));

                // Merging needs either readable times or a timespan on every split entry;
                // otherwise the else branch logs the failure.
                if (IsTimetable || validtimesplit)
                {
                    result = new string[totalshows];

                    // Both arrays are indexed by the split entry's key, and that key is then used
                    // as the section number c in the loop below, so split keys are expected to be
                    // 0..n-1 and to line up with the sections.
                    string[] separator = new string[ScrubStrings.IndexShowSplit.Keys.Count];
                    TimeSpan[] ts = new TimeSpan[ScrubStrings.IndexShowSplit.Keys.Count];
                    TimeSpan maxhourspan = TimeSpan.FromHours(0);

                    TimeSpan maxtimespan = TimeSpan.FromHours(0);
                    // A 'debug' word on any split entry turns on the time-table logging further
                    // down.
                    foreach (int i in ScrubStrings.IndexShowSplit.Keys)
                    {
                        string[] strsplit = { "debug", "separator=", "timespan=", " ", ")" };
                        if (ScrubStrings.IndexShowSplit[i][0].Contains("debug"))
                        {
                            debug = true;
                        }
                        if (ScrubStrings.IndexShowSplit[i][0].Contains("separator="))
                        {
                            // The option text is split on the keywords, spaces and ')' and the
                            // second piece taken; '(separator="<hr>")' yields <hr> once the quotes
                            // are removed.
                            separator[i] = ScrubStrings.IndexShowSplit[i][0].Split(strsplit, StringSplitOptions.None)[1].Replace("\"", "");
                        }
                        if (validtimesplit)
                        {
                            // Same split, second piece read as hours: '(timespan=3)' gives '3', so
                            // ts[i] is three hours.
                            ts[i] = TimeSpan.FromHours(ConvertToDouble(ScrubStrings.IndexShowSplit[i][0].Split(strsplit, StringSplitOptions.None)[1].Replace("\"", "")));
                            if (ts[i] > maxhourspan)
                            {
                                maxhourspan = ts[i];
                            }
                        }
                        else
                        {
                            // Without configured timespans the section's own derived span is used.
                            ts[i] = timespans[i];
                        }
                    }
                    // The largest configured timespan becomes the limit for a backward jump; if
                    // none was configured, or all were zero, the span stored under the highest key
                    // is used instead.
                    if (maxhourspan != maxtimespan)
                    {
                        maxtimespan = maxhourspan;
                    }
                    else
                    {
                        maxtimespan = timespans[timespans.Keys.Count - 1];
                    }

                    // c is the section, k the position inside it, herhaling the next free slot in
                    // result; deltatimespan collects the whole days added when times roll past
                    // midnight.
                    int c = 0;
                    int k = 1;
                    int herhaling = 1;

                    TimeSpan onedaytimespan = TimeSpan.FromDays(1);
                    TimeSpan deltatimespan = TimeSpan.FromDays(0);

                    DateTime storedDateTime = DateTime.Now;
                    storedDateTime = BigTime[0][0];

                    try
                    {
                        // A first section whose second show lies far before its first starts with
                        // one day already added: with ts[0] of 3h, 23:30 then 00:15 gives minus
                        // 23h15m, below 3h minus 24h = minus 21h. The empty catch covers a first
                        // section with a single show or no split entries.
                        if ((BigTime[0][1] - storedDateTime) < ts[0].Add(-onedaytimespan))
                        {
                            deltatimespan = deltatimespan.Add(onedaytimespan);
                        }
                    }
                    catch { }

                    DateTime lasttime = storedDateTime;
                    bool skipped_by_separator = false;

                    // The first show of section 0 seeds the output and is marked taken with null.
                    result[0] = ShowsPerIndexpage[0][0];
                    ShowsPerIndexpage[0][0] = null;

                    // Each round visits every section once, taking at most one run from each;
                    // rounds repeat until all totalshows slots are filled.
                    while (herhaling < totalshows)
                    {
                        while (c < ShowsPerIndexpage.Keys.Count)
                        {
                            // Skips entries already taken in earlier rounds; the inner check stops
                            // k at the array length. Sections with one show are not scanned here.
                            if (ShowsPerIndexpage[c].Length > 1)
                            {
                                while (ShowsPerIndexpage[c][k] == null)
                                {
                                    k++;
                                    if (k >= ShowsPerIndexpage[c].Length)
                                    {
                                        break;
                                    }
                                }

                            }

                            // Copies shows in page order, shifting each by the day offset,
                            // recording its time in BigTimesSortedTable and nulling the source,
                            // until the section ends or a break point is seen.
                            while (!skipped_by_separator && k < ShowsPerIndexpage[c].Length)
                            {
                                storedDateTime = BigTime[c][k].Add(deltatimespan);
                                result[herhaling] = ShowsPerIndexpage[c][k];
                                BigTimesSortedTable[herhaling] = storedDateTime;
                                ShowsPerIndexpage[c][k] = null;
                                k++;
                                herhaling++;

                                if (k < ShowsPerIndexpage[c].Length)
                                {
                                    // Without a separator for this section, the time of the next
                                    // show decides whether the run goes on.
                                    if (separator[c] == null)
                                    {
                                        lasttime = BigTime[c][k].Add(deltatimespan);
                                        // A next show earlier than the current one by more than
                                        // maxtimespan is taken as the next day: both it and every
                                        // later show get one more day.
                                        if ((storedDateTime - lasttime) > maxtimespan)
                                        {
                                            lasttime = lasttime.Add(onedaytimespan);
                                            deltatimespan = deltatimespan.Add(onedaytimespan);
                                        }
                                        // check on switch to new day
                                        if ((lasttime - storedDateTime) < TimeSpan.FromHours(0))
                                        {
                                            // A smaller backward step only moves this comparison
                                            // value to the next day, without changing the offset.
                                            lasttime = lasttime.Add(onedaytimespan);
                                        }
                                        // A forward gap longer than one day minus ts[c] ends the
                                        // run. Example with ts[c] 3h and maxtimespan 6h: current
                                        // 08:00, next 06:00; 2h is not over 6h, so the next
                                        // becomes 06:00 tomorrow, the gap is 22h, more than 21h,
                                        // and the other sections get their turn before 06:00 is
                                        // taken.
                                        if ((lasttime - storedDateTime) > (onedaytimespan.Add(-ts[c])))
                                        {
                                            skipped_by_separator = true;
                                        }
                                    }
                                    else
                                    {
                                        // With a separator, the run ends just before the next show
                                        // whose text contains it.
                                        skipped_by_separator = ShowsPerIndexpage[c][k].Contains(separator[c]);
                                    }
                                }
                            }

                            // Resets for the next section; k restarts at 0 and the null-skipping
                            // above finds where that section left off.
                            skipped_by_separator = false;
                            c++;
                            k = 0;
                        }
                        // start new round for next indexpage
                        c = 0;
                        storedDateTime = DateTime.Now;
                    }
                }
                else
                {
                    // No readable times and not every split entry has a timespan: the channel
                    // can't be merged, so null is returned and the failure goes to the console and
                    // the log.
                    result = null;
                    Console.WriteLine("\nNo suitable time structure found to merge the indexpage pages!!");
                    Console.WriteLine("Unable to update Channel, try again later");

                    u.Log("\nNo suitable time structure found to merge the indexpage pages!!");
                    u.Log("Unable to update Channel\n");
                }
                // The time tables are logged when debug is set on a split entry and the run isn't
                // silent, and also whenever no timetable was found, to show the unreadable times.
                if ((debug && !Silent)
                    || (!IsTimetable))
                {
                    if (IsTimetable)
                    {
                        u.Log("\nMerging of the shows of indexpages fractions");
                    }

                    // Harvest list of site indexes entries
                    u.Log("Unsorted startimes in index page sections:");
                    string toWrite = "";
                    foreach (int i in BigTime.Keys)
                    {
                        toWrite = "";
                        u.Log("\nIndexpage section " + i.ToString());
                        for (int j = 0; j < BigTime[i].Length; j++)
                        {
                            toWrite = toWrite + BigTime[i][j].ToShortTimeString() + " ";
                            // When j is a multiple of 20, j/20 written with two decimals ends in
                            // '00', so a line is written after index 20, 40 and so on; the first
                            // line thus holds 21 times and later ones 20.
                            double tri = ConvertToDouble(j.ToString()) / 20;
                            var trif = tri.ToString("F2").Split('.')[1];
                            if (j != 0)
                            {
                                if (trif == "00")
                                {
                                    u.Log(toWrite);
                                    toWrite = "";
                                }
                            }
                        }
                    }
                    // The merged table is logged only when real times were found.
                    if (IsTimetable)
                    {
                        u.Log("\nSorted and merged startimes:");
                        toWrite = "";
                        for (int j = 0; j < BigTimesSortedTable.Length; j++)
                        {
                            toWrite = toWrite + BigTimesSortedTable[j].ToShortTimeString() + " ";
                            double tri = ConvertToDouble(j.ToString()) / 20;
                            var trif = tri.ToString("F2").Split('.')[1];
                            if (j != 0)
                            {
                                if (trif == "00")
                                {
                                    u.Log(toWrite);
                                    toWrite = "";
                                }
                            }
                        }
                    }
                    u.Log("\n");
                }
            }

            return result;
        }

        /// <summary>
        /// Reorders one section's shows by start time in passes. Start texts go through
        /// ConvertToDouble and are compared as numbers, with 24 added across midnight. A pass takes
        /// each show that starts no more than gap before the last one taken; when a show goes back
        /// further, the pass jumps forward to a step value and goes on. Taken entries are blanked
        /// in indexshows, which the method changes in place, and output slots not filled stay empty
        /// strings.
        /// </summary>
        private string[] SortIndex(string[] indexshows, string sortcommand, string[] scrubstringsstart, bool debug)
        {
            string[] result = new string[indexshows.Length];

            string[] sorteddatetime = new string[indexshows.Length];
            string[] unsorteddatetime = new string[indexshows.Length];

            // Every slot starts as an empty string, so positions never filled are empty rather
            // than null.
            for (int i = 0; i<result.Length; i++)
            {
                result[i] = "";
            }

            if ((debug)&&(!Silent))
            {
                for (int i = 0; i < sorteddatetime.Length; i++)
                {
                    sorteddatetime[i] = "";
                    unsorteddatetime[i] = "";
                }
            }

            // gap: a show may start up to this much before the previous one and still be taken.
            // Day_Start: a drop larger than this is read as passing midnight.
            double gap = 1;
            double Day_Start = 20; // number

            bool Day_Switch = true;

            string[] steps = null;

            // '@' in the sort command gives the step list, the text after '@' up to a space or
            // ')', split on commas: '@3,6,9)' gives 3, 6 and 9. 'fullhour' and 'halfhour' instead
            // select automatic steps to the next whole or half hour; without '@' the fullhour
            // behaviour applies.
            if (sortcommand.Contains("@"))
            {
                steps = sortcommand.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries)[1].Split(new string[] { " ", ")" }, StringSplitOptions.RemoveEmptyEntries)[0].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                switch (steps[0])
                {
                    case "fullhour":
                        steps = null;
                        Day_Switch = true;
                        break;
                    case "halfhour":
                        steps = null;
                        Day_Switch = false;
                        break;
                    default:
                        break;
                }
            }

            // contents holds the value of the last show taken; the first show is taken as it
            // stands.
            double contents = ConvertToDouble(GetElements(indexshows[0], scrubstringsstart, true).Replace(".", ":"));

            double storedContents = 0;

            result[0] = indexshows[0];
            if ((debug)&&(!Silent))
            {
                unsorteddatetime[0] = GetElements(indexshows[0], scrubstringsstart, true).Replace(".", ":");
                sorteddatetime[0] = unsorteddatetime[0];
            }
            // A blank marks an entry as taken; blank entries are passed over when a new pass
            // starts.
            indexshows[0] = "";

            int z = 1;
            bool day_switched = false;
            int sp = 0;
            for (int i = 1; i < indexshows.Length; i++)
            {
                string dt = GetElements(indexshows[i], scrubstringsstart, true).Replace(".", ":");
                // An entry without a start time is blanked and never appears in the output.
                if (dt != "")
                {
                    storedContents = ConvertToDouble(dt);

                    // Day switch
                    if ((contents - storedContents) > Day_Start)
                    {
                        // A drop of more than 20, e.g. from 23.5 to 0.5, is treated as the next
                        // day: 24 is added so 0.5 compares as 24.5, and the pass restarts at its
                        // next jump.
                        storedContents = storedContents + 24;
                        day_switched = true;
                    }

                    // Fill output table
                    if (storedContents > (contents - gap))
                    {
                        // Taken when it starts no more than gap before the previous one.
                        result[z] = indexshows[i];
                        if ((debug)&&(!Silent))
                        {
                            sorteddatetime[z] = dt;
                            unsorteddatetime[i] = dt;
                        }
                        contents = storedContents;
                        indexshows[i] = "";
                        z = z + 1;
                    }
                    else
                    {
                        // Insert_Step values to other order for day switch of entries
                        double stepValue = 0;
                        int steplength = 100;
                        if (steps == null)
                        {
                            // Automatic step: the previous value rounded to a whole number plus
                            // one, so 14.25 gives 15 and 14.75 gives 16. With halfhour a step more
                            // than half ahead is pulled back by 0.5, so 14.25 gives 14.5.
                            stepValue = double.Parse(contents.ToString("F0")) + 1;
                            if (!Day_Switch)
                            {
                                if ((stepValue - contents) > 0.5)
                                {
                                    stepValue = stepValue - 0.5;
                                }
                            }
                        }
                        else
                        {
                            // Configured steps are used in order; past the end stepValue stays 0,
                            // so nothing is jumped over.
                            if (sp < steps.Length)
                            {
                                stepValue = ConvertToDouble(steps[sp]);
                            }
                            steplength = steps.Length;
                        }
                        // Jumps over later entries that start before the step value, leaving them
                        // for a later pass.
                        while ((stepValue > storedContents) && (i < (indexshows.Length-1)))
                        {
                            i = i + 1;
                            storedContents = ConvertToDouble(GetElements(indexshows[i], scrubstringsstart, true).Replace(".", ":"));
                        }
                        sp = sp + 1;
                        // A new pass starts from the first entry not yet taken after steps+1 jumps
                        // (101 for automatic steps), after a day switch, or on reaching the last
                        // entry; contents 0 lets that entry be taken.
                        if ((sp == (steplength+1))||(day_switched)||(i== (indexshows.Length-1)))
                        {
                            i = 0;
                            while (indexshows[i] == "") { i = i + 1; }
                            contents = 0;
                            day_switched = false;
                            sp = 0;
                        }
                        // Steps back one so the for loop's increment lands on the entry that
                        // stopped the jump, or on the new pass's first open entry, and tests it
                        // again.
                        i = i - 1;
                    }
                }
                else
                {
                    indexshows[i] = "";
                }
            }

            if ((debug)&&(!Silent))
            {
                Utils u = new Utils(config, debug);
                // Logs the command's text after '(' without ')' and 'debug ', then both time lists
                // in lines of twenty.
                u.Log("\nindex_showsplit sorting command: " + sortcommand.Split('(')[1].Replace(")","").Replace("debug ",""));
                u.Log("unsorted startimes:");
                string toWrite = "";
                for (int j = 0; j < unsorteddatetime.Length; j++)
                {
                    toWrite = toWrite + unsorteddatetime[j] + " ";
                    double tri = ConvertToDouble(j.ToString()) / 20;
                    var trif = tri.ToString("F2").Split('.')[1];
                    if (j != 0)
                    {
                        if (trif == "00")
                        {
                            u.Log(toWrite);
                            toWrite = "";
                        }
                    }
                }

                u.Log("\nsorted startimes:");
                toWrite = "";
                for (int j = 0; j < sorteddatetime.Length; j++)
                {
                    toWrite = toWrite + sorteddatetime[j] + " ";
                    double tri = ConvertToDouble(j.ToString()) / 20;
                    var trif = tri.ToString("F2").Split('.')[1];
                    if (j != 0)
                    {
                        if (trif == "00")
                        {
                            u.Log(toWrite);
                            toWrite = "";
                        }
                    }
                }
                u.Log("\n");
            }

            return result;
        }

        /// <summary>
        /// Reads the channel-list items of an index page into member fields, updating ElementName
        /// before each read to name the element in progress, then runs the channellist operations.
        /// </summary>
        public void ScrubSiteIdAndSiteChannel(string index, SiteIni scrubstrings)
        {
            // Page and IndexPage both point at the page being scrubbed for the helper calls below.
            IndexPage = index;
            Page = IndexPage;

            // Scrub the site_id items from the site for the settings
            ElementName = "index_site_channel";
            m_indexsitechannel = GetMultiElement(index, scrubstrings.IndexSiteChannel);

            ElementName = "index_site_id";
            m_indexsiteid = GetMultiElement(index, scrubstrings.IndexSiteId);

            //  Scrub temp items
            ElementName = "index_temp_1";
            m_indextemp_1 = GetMultiElement(index, scrubstrings.IndexTemp_1);

            ElementName = "index_temp_2";
            m_indextemp_2 = GetMultiElement(index, scrubstrings.IndexTemp_2);

            ElementName = "index_temp_3";
            m_indextemp_3 = GetMultiElement(index, scrubstrings.IndexTemp_3);

            ElementName = "index_temp_4";
            m_indextemp_4 = GetMultiElement(index, scrubstrings.IndexTemp_4);

            ElementName = "index_temp_5";
            m_indextemp_5 = GetMultiElement(index, scrubstrings.IndexTemp_5);

            ElementName = "index_temp_6";
            m_indextemp_6 = GetMultiElement(index, scrubstrings.IndexTemp_6);

            // now do the scrubbing for bit and pieces
            if (scrubstrings.Operations.Count > 0)
            {
                System.Collections.Generic.Dictionary<int, string> SelectedOps = new System.Collections.Generic.Dictionary<int, string>();
                // Only the operations SelectedOperations picks for 'channellist' are run, on the
                // index target.
                SelectedOps = SelectedOperations("channellist", scrubstrings.Operations);
                ScrubOperations(SelectedOps, "index", true, false);
            }
        }

        /// <summary>
        /// Runs url-index operations only if at least one operation starts with 'url_index' or
        /// names scope=urlindex, then returns UrlIndex, which this method leaves unchanged when
        /// none does.
        /// </summary>
        public string ScrubUrlIndexModified(SiteIni scrubstrings)
        {
            bool urlindexmodification = false;

            foreach (System.Collections.Generic.KeyValuePair<int, string> operation in scrubstrings.Operations)
            {
                if (operation.Value.StartsWith("url_index") || operation.Value.Contains("scope=urlindex"))
                {
                    urlindexmodification = true;
                    break;
                }
            }

            if (urlindexmodification)
            {
                System.Collections.Generic.Dictionary<int, string> SelectedOps = new System.Collections.Generic.Dictionary<int, string>();
                SelectedOps = SelectedOperations("urlindex", scrubstrings.Operations);
                ScrubOperations(SelectedOps, "urlindex", false, false);
            }
            return UrlIndex;
        }

        /// <summary>
        /// Runs the url-index operation set on the subpage target, but only when some operation is
        /// an index_variable_element with scope=urlindex.
        /// </summary>
        public void UrlVariable(SiteIni scrubstrings)
        {
            bool indexmodification = false;

            foreach (System.Collections.Generic.KeyValuePair<int, string> operation in scrubstrings.Operations)
            {
                if (operation.Value.StartsWith("index_variable_element") && operation.Value.Contains("scope=urlindex"))
                {
                    indexmodification = true;
                    break;
                }
            }
            if (indexmodification)
            {
                System.Collections.Generic.Dictionary<int, string> SelectedOps = new System.Collections.Generic.Dictionary<int, string>();
                SelectedOps = SelectedOperations("urlindex", scrubstrings.Operations);
                ScrubOperations(SelectedOps, "subpage", false, false);
            }
        }
        /// <summary>
        /// Reads the date, channel logo URL and variable element of an index page into member
        /// fields, then runs the 'datelogo' operations.
        /// </summary>
        public void ScrubDateAndLogo(string index, SiteIni scrubstrings)
        {
            IndexPage = index;
            Page = IndexPage;

            ElementName = "index_date";
            m_date = GetElements(index, scrubstrings.IndexDate, true);

            ElementName = "index_urlchannellogo";
            m_urlchannellogo = GetElements(index, scrubstrings.UrlChannelLogo, true);

            ElementName = "index_variable_element";
            m_indexvariableelement = GetElements(index, scrubstrings.IndexVariableElement, true);

            // now do the scrubbing for bit and pieces
            if (scrubstrings.Operations.Count > 0)
            {
                System.Collections.Generic.Dictionary<int, string> SelectedOps = new System.Collections.Generic.Dictionary<int, string>();
                SelectedOps = SelectedOperations("datelogo", scrubstrings.Operations);
                ScrubOperations(SelectedOps, "index", false, true);
            }
        }
        /// <summary>
        /// Fills the per-show member fields from one show's text on the index page, then runs the
        /// 'indexshowdetails' operations.
        /// </summary>
        public void ScrubIndexShowDetails(string indexshow, SiteIni scrubstrings)
        {
            IndexPage = indexshow;
            Page = IndexPage;

            ElementName = "index_urlshow";
            m_urlshow = GetElements(indexshow, scrubstrings.ShowUrl, true);

            ElementName = "index_urlsubdetail";
            m_indexurlsubdetail = GetElements(indexshow, scrubstrings.IndexSubdetailUrl, true);

            // All lines starting with m_index contain the xmltv_elements

            ElementName = "index_start";
            m_start = GetElements(indexshow, scrubstrings.IndexStart, true);

            if (m_start != null)
            {
                // Keeps only the part before the first '|', trimmed: '20:15 | 21:00' gives
                // '20:15'; stop and duration below get the same treatment.
                m_start = m_start.Split('|')[0].Trim();
            }

            ElementName = "index_stop";
            m_stop = GetElements(indexshow, scrubstrings.IndexStop, true);
            if (m_stop != null)
            {
                m_stop = m_stop.Split('|')[0].Trim();
            }

            ElementName = "index_duration";
            m_duration = GetElements(indexshow, scrubstrings.IndexDuration, true);
            if (m_duration != null)
            {
                m_duration = m_duration.Split('|')[0].Trim();
            }

            ElementName = "index_title";
            m_indextitle = GetElements(indexshow, scrubstrings.IndexTitle, true);

            ElementName = "index_titleoriginal";
            m_indextitleoriginal = GetElements(indexshow, scrubstrings.IndexTitleOriginal, true);
            // The language comes from 'lang=' in the first index_titleoriginal rule, the two
            // letters after it (lang=en gives en), else 'xx'; with no original title the language
            // field keeps its previous value.
            if (m_indextitleoriginal != "")
            {
                m_indextitlelanguage = "xx";
                string line = scrubstrings.IndexTitleOriginal[0];
                if (line.Contains("lang="))
                {
                    m_indextitlelanguage = line.Substring(line.IndexOf("lang=") + 5, 2);
                }
            }

            ElementName = "index_subtitle";
            m_indexsubtitle = GetMultiElement(indexshow, scrubstrings.IndexSubTitle);

            ElementName = "index_description";
            m_indexdescription = GetMultiElement(indexshow, scrubstrings.IndexDescription);

            ElementName = "index_director";
            m_indexdirector = GetMultiElement(indexshow, scrubstrings.IndexDirector);

            ElementName = "index_actor";
            m_indexactor = GetMultiElement(indexshow, scrubstrings.IndexActor);

            ElementName = "index_presenter";
            m_indexpresenter = GetMultiElement(indexshow, scrubstrings.IndexPresenter);

            ElementName = "index_producer";
            m_indexproducer = GetMultiElement(indexshow, scrubstrings.IndexProducer);

            ElementName = "index_writer";
            m_indexwriter = GetMultiElement(indexshow, scrubstrings.IndexWriter);

            ElementName = "index_composer";
            m_indexcomposer = GetMultiElement(indexshow, scrubstrings.IndexComposer);

            ElementName = "index_commentator";
            m_indexcommentator = GetMultiElement(indexshow, scrubstrings.IndexCommentator);

            ElementName = "index_category";
            m_indexcategory = GetMultiElement(indexshow, scrubstrings.IndexCategory);

            ElementName = "index_rating";
            m_indexrating = GetMultiElement(indexshow, scrubstrings.IndexRating);

            ElementName = "index_ratingicon";
            m_indexratingicon = GetMultiElement(indexshow, scrubstrings.IndexRatingIcon);

            ElementName = "index_productiondate";
            string tempproductiondate = GetMultiElement(indexshow, scrubstrings.IndexProductionDate);
            // An empty production date is stored as empty without going through
            // ExtractProductionDate.
            if (tempproductiondate != "")
            {
                m_indexproductiondate = ExtractProductionDate(tempproductiondate);
            }
            else
            {
                m_indexproductiondate = "";
            }

            ElementName = "index_starrating";
            m_indexstarrating = GetMultiElement(indexshow, scrubstrings.IndexStarRating);

            ElementName = "index_episodenum";
            m_indexepisodenum = GetMultiElement(indexshow, scrubstrings.IndexEpisodeNum);

            ElementName = "index_showicon";
            m_indexshowicon = GetMultiElement(indexshow, scrubstrings.IndexShowIcon);

            ElementName = "index_videoaspect";
            m_indexvideoaspect = GetMultiElement(indexshow, scrubstrings.IndexVideoAspect);

            ElementName = "index_videoquality";
            m_indexvideoquality = GetMultiElement(indexshow, scrubstrings.IndexVideoQuality);

            ElementName = "index_subtitles";
            m_indexsubtitles = GetMultiElement(indexshow, scrubstrings.IndexSubtitles);

            ElementName = "index_premiere";
            m_indexpremiere = GetMultiElement(indexshow, scrubstrings.IndexPremiere);

            ElementName = "index_previousshown";
            m_indexpreviousshown = GetMultiElement(indexshow, scrubstrings.IndexPreviousShown);

            // Scrub temp items
            ElementName = "index_temp_1";
            m_indextemp_1 = GetMultiElement(indexshow, scrubstrings.IndexTemp_1);

            ElementName = "index_temp_2";
            m_indextemp_2 = GetMultiElement(indexshow, scrubstrings.IndexTemp_2);

            ElementName = "index_temp_3";
            m_indextemp_3 = GetMultiElement(indexshow, scrubstrings.IndexTemp_3);

            ElementName = "index_temp_4";
            m_indextemp_4 = GetMultiElement(indexshow, scrubstrings.IndexTemp_4);

            ElementName = "index_temp_5";
            m_indextemp_5 = GetMultiElement(indexshow, scrubstrings.IndexTemp_5);

            ElementName = "index_temp_6";
            m_indextemp_6 = GetMultiElement(indexshow, scrubstrings.IndexTemp_6);

            // now do the scrubbing for bit and pieces
            if (scrubstrings.Operations.Count > 0)
            {
                System.Collections.Generic.Dictionary<int, string> SelectedOps = new System.Collections.Generic.Dictionary<int, string>();
                SelectedOps = SelectedOperations("indexshowdetails", scrubstrings.Operations);
                ScrubOperations(SelectedOps, "index", false, false);
            }
        }

        /// <summary>
        /// Picks which blocks to keep from an includeblock= or excludeblock= option in ta, by block
        /// numbers or by text filters. With firstblock 1 the entry at index 0 is carried through
        /// unchanged and numbering starts after it; with 0 every entry counts. Without either
        /// option the input array itself is returned.
        /// </summary>
        private string[] SelectBlocks(string[] blocks, string ta, int firstblock)
        {
            string[] result = null;
            string[] strtable = blocks; // used as intermediate table to filter
            Utils u = new Utils();

            if (ta.Contains("includeblock") ||
                ta.Contains("excludeblock"))
            {
                // Mask the following \) \| \{ \" \' pattern symbols
                ta = ta.Replace(@"\)", "!?curver!?");
                ta = ta.Replace(@"\|", "!??!"); // parameter delimiter must not be used
                ta = ta.Replace(@"\{", "!?curll!?");
                ta = ta.Replace("\\\"", "!?double!?");
                ta = ta.Replace(@"\'", "!?single!?");

                // Outer quotes are dropped after masking so escaped quotes survive; the masks are
                // turned back into characters only for the text filters.
                if (ta.StartsWith("\""))
                {
                    ta = ta.Substring(1);
                }
                if (ta.EndsWith("\""))
                {
                    ta = ta.Substring(0, ta.Length - 1);
                }

                bool include = (ta.Contains("includeblock"));
                bool exclude = (ta.Contains("excludeblock"));

                string[] strArr = { "includeblock=", "excludeblock=", ")" };

                // Splitting on the option names and ')' leaves the value as the second piece:
                // '(includeblock=2,4)' gives '2,4'. Any other count of pieces leaves nblocks
                // empty.
                string[] spl = ta.Split(strArr, StringSplitOptions.RemoveEmptyEntries);

                string nblocks = "";
                if (spl.Length == 2)
                {
                    nblocks = spl[1];
                }

                strArr = new string[] { "separator", "max", "include", "exclude", "debug", "lang", "force", "sort", "timespan" };
                if (nblocks != "")
                {
                    // Anything from a following option name on is cut off, e.g. '2,4 debug'
                    // becomes '2,4'.
                    nblocks = nblocks.Split(strArr, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                }

                bool notnumber = false;
                // Digits, commas and '/' only mean a number list; anything else is a text filter.
                string check = nblocks.Replace(",", "").Replace("/", "");
                foreach (char cc in check.ToCharArray())
                {
                    if (!Char.IsNumber(cc))
                    {
                        notnumber = true;
                        break;
                    }
                }
                if (!notnumber)
                {
                    int interval = 0;
                    // 'n,m/i' repeats the list every i blocks.
                    if (nblocks.Contains("/"))
                    {
                        strArr = new string[] { "/" };
                        interval = Int32.Parse(nblocks.Split(strArr, StringSplitOptions.RemoveEmptyEntries)[1]);
                        nblocks = nblocks.Substring(0, nblocks.IndexOf("/"));
                    }
                    strArr = new string[] { "," };
                    string[] numberentries = nblocks.Split(strArr, StringSplitOptions.RemoveEmptyEntries);

                    int[] dummynumberstable = new int[numberentries.Length];
                    if (interval != 0)
                    {
                        dummynumberstable = new int[strtable.Length];
                    }

                    int inte = 0;
                    int j = 0;
                    int i = 0;

                    int blocknumber = 0;
                    // Example with 12 blocks and '1,3/5': 1, 3, 6, 8 and 11 are collected, and 13
                    // stops the loop. Without an interval, j is pushed past the list end after its
                    // last number to end the loop; a number not below the block count also ends
                    // it.
                    do
                    {
                        blocknumber = Int32.Parse(numberentries[j]) + inte * interval;

                        if (blocknumber < strtable.Length)
                        {
                            j = j + 1;
                            if (j == numberentries.Length)
                            {
                                if (interval != 0)
                                {
                                    j = 0;
                                    inte = inte + 1;
                                }
                                else
                                {
                                    j = j + 1;
                                }

                            }
                            i = i + 1;
                            dummynumberstable[i - 1] = blocknumber;
                        }
                    } while ((blocknumber < strtable.Length) && ((j <= numberentries.Length)));

                    int[] blockstable = new int[i];
                    for (int k = 0; k < blockstable.Length; k++)
                    {
                        blockstable[k] = dummynumberstable[k];
                    }

                    // Exclusion builds the complement: counting up from 0 and stepping over each
                    // listed number in list order, it collects strtable.Length minus i numbers,
                    // then treats them as an include list.
                    if (exclude)
                    {
                        dummynumberstable = new int[strtable.Length - i];
                        blocknumber = 0;
                        for (int k = 0; k < dummynumberstable.Length; k++)
                        {
                            foreach (int nextblock in blockstable)
                            {
                                if (nextblock == (blocknumber))
                                {
                                    blocknumber = blocknumber + 1;
                                }
                            }
                            dummynumberstable[k] = blocknumber;
                            blocknumber = blocknumber + 1;

                        }
                        blockstable = dummynumberstable;
                        include = true;
                    }
                    if (include)
                    {
                        // Block n maps to strtable[n - 1 + firstblock], so with firstblock 1,
                        // block 1 is strtable[1] and index 0 holds the carried entry.
                        result = new string[blockstable.Length + firstblock];
                        for (int k = 0; k < blockstable.Length; k++)
                        {
                            result[k + firstblock] = strtable[blockstable[k] - 1 + firstblock];
                        }
                        if (firstblock == 1)
                        {
                            result[0] = strtable[0];
                        }
                    }
                }
                else
                {
                    // Text filter: quoted terms separated by "", " " or "?" are alternatives; a
                    // term holding & or ^ is an AND group, split on "&", " & " or "^".
                    if (nblocks.StartsWith("\""))
                    {
                        nblocks = nblocks.Substring(1);
                    }
                    if (nblocks.EndsWith("\""))
                    {
                        nblocks = nblocks.Substring(0, nblocks.Length - 1);
                    }
                    string[] contentsfilterdemo = null;
                    string[] contentsfilterdemo_and = null;
                    string[] contentsfilter = null;
                    string contents_or = null;
                    strArr = new string[] { "\"\"", "\" \"", "\"?\"" };
                    string[] stringfilter_and = new string[] { "\"&\"", "\" & \"", "\"^\"" };
                    contentsfilterdemo = nblocks.Split(strArr, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < contentsfilterdemo.Length; i++)
                    {
                        if ((contentsfilterdemo[i].Contains("&")) || (contentsfilterdemo[i].Contains("^")))
                        {
                            contentsfilterdemo_and = contentsfilterdemo[i].Split(stringfilter_and, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else
                        {
                            if (contents_or == null)
                            {
                                contents_or = contentsfilterdemo[i];
                            }
                            else
                            {
                                // Alternatives are joined with '|' and split again; an escaped '|'
                                // is still masked here, so it isn't split and comes back as '|'
                                // below.
                                contents_or = contents_or + "|" + contentsfilterdemo[i];
                            }
                        }
                    }
                    strArr = new string[] { "|" };
                    if (contents_or != null)
                    {
                        contentsfilter = contents_or.Split(strArr, StringSplitOptions.RemoveEmptyEntries);
                    }

                    if (contentsfilter != null)
                    {
                        for (int i = 0; i < contentsfilter.Length; i++)
                        {
                            contentsfilter[i] = contentsfilter[i].Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curver!?", ")").Replace("!?curll!?", "{").Replace("!??!", "|");
                        }
                    }

                    if (contentsfilterdemo_and != null)
                    {
                        for (int i = 0; i < contentsfilterdemo_and.Length; i++)
                        {
                            contentsfilterdemo_and[i] = contentsfilterdemo_and[i].Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curver!?", ")").Replace("!?curll!?", "{").Replace("!??!", "|");
                        }
                    }

                    string resultstring = "";
                    string resultstringex = "";

                    if (firstblock == 1)
                    {
                        resultstring = strtable[0];
                        resultstringex = strtable[0];
                    }

                    // A block matching any alternative, or failing that all AND terms, goes to the
                    // include string; every other block goes to the exclude string.
                    for (int j = firstblock; j < strtable.Length; j++)
                    {
                        bool valid = false;
                        bool filtered = false;
                        if ((contentsfilter != null))
                        {
                            foreach (string filter in contentsfilter)
                            {
                                if (u.Match(strtable[j], filter, "contains"))
                                {
                                    resultstring = resultstring + "|" + strtable[j];
                                    filtered = true;
                                    valid = true;
                                    if (filtered) break;
                                }
                            }
                        }
                        if (!filtered && (contentsfilterdemo_and != null))
                        {
                            bool valid_demo_and = true;
                            foreach (string filter in contentsfilterdemo_and)
                            {
                                if (!u.Match(strtable[j], filter, "contains"))
                                {
                                    valid_demo_and = false;
                                    break;
                                }
                            }
                            if (valid_demo_and)
                            {
                                valid = true;
                                resultstring = resultstring + "|" + strtable[j];
                            }
                        }

                        if (!valid)
                        {
                            resultstringex = resultstringex + "|" + strtable[j];
                        }
                    }

                    // When firstblock is 0 both strings start with '|', so the first element of
                    // the split result is empty; with 1 it is the carried first entry.
                    strArr = new string[] { "|" };

                    if (include)
                    {
                        result = resultstring.Split(strArr, StringSplitOptions.None);
                    }
                    // If both option names appear, the exclude list wins.
                    if (exclude)
                    {
                        result = resultstringex.Split(strArr, StringSplitOptions.None);
                    }
                }
            }
            else
            {
                // No block option: the original array is returned, not a copy.
                result = strtable;
            }
            return result;
        }
    }
}
