/*
 * Runs string and number operations on '|'-separated values: index selections on elements, words,
 * characters or sentences; arithmetic, counting and index-of lookups driven by condition strings;
 * conversion of numbers and dates to formatted text; and splitting an index page into show
 * entries. Calculate reads its inputs with ConvertToDouble and renders results through the two
 * Format overloads, which hand numeric date outputs to DateTimeNumber. SplitIndex gathers entries
 * per IndexShowSplit rule, then merges or sorts them. It then runs the operations that
 * SelectedOperations picks for the splitindex scope over the shared m_indexshowsplit string. The
 * IndexTimeSpan overloads search for the gap that marks a midnight rollover and share out the rest
 * of a 24-hour day among index pages in proportion to the time each covers. Several methods read
 * channel state (m_channeltoupdate, m_istime, timeoffset) and change Program.CultureInside's
 * decimal separator.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Globalization;

namespace LorveTro
{
    partial class Scrub
    {
        /// <summary>
        /// handles index operations on elements, words, chars or sentences
        /// </summary>
        /// <param name="element">element to handle</param>
        /// <param name="condition">condition how to handle element</param>
        /// <param name="newstring">result for replaces and inserts</param>
        /// <param name="type">selects type of handling, element, word, char or sentence</param>
        /// <returns>returns handled element</returns>
        private string IndicesOperation(string element, string condition, string newstring, string type, string mode){
            
            // Collects each processed element followed by "####"; the cleanup after the switch
            // turns that marker into '|', so elements for which Result returns nothing collapse
            // away.
            string elements = "";
            string[] elementsplit;

            // If the condition carries its own input before the last ">> ", that input replaces
            // the element argument and only the text after it goes to Result. Example: condition
            // "a|b|c>> 2" gives element "a|b|c" and indexofcondition "2". Without ">> " the whole
            // condition is the index condition.
            string indexofcondition = condition;
            if (condition.Contains(">> "))
            {
                element = condition.Substring(0, condition.LastIndexOf(">> "));
                indexofcondition = condition.Replace(element + ">> ", "");
            }
            // An empty element, including one taken from a condition with nothing before ">> ",
            // returns "". So does a type outside the four handled cases.
            if (element != "")
            {
                switch (type)
                {
                    case "element":
                        elementsplit = element.Split(new char[] { '|' });
                        elements = Result(elementsplit, mode, indexofcondition, newstring);
                        break;
                    case "word":
                        elementsplit = element.Split(new char[] { '|' });
                        for (int zz = 0; zz < elementsplit.Length; zz++)
                        {
                            char[] separator = {' '};
                            // Words are split on spaces with empty entries dropped, so runs of
                            // spaces create no empty words. The '|' in Result's output is turned
                            // back into single spaces to rebuild the element's text.
                            string[] words = elementsplit[zz].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                            elements = elements + Result(words, mode, indexofcondition, newstring).Replace("|"," ") + "####";
                        }
                        break;
                    case "char":
                        elementsplit = element.Split(new char[] { '|' });
                        for (int zz = 0; zz < elementsplit.Length; zz++)
                        {
                            // Each character becomes its own one-character string so Result can
                            // address it by position. The '|' in the output is removed so the kept
                            // characters join back into one string.
                            string[] chars = new string[elementsplit[zz].Length];
                            int j = 0;
                            foreach (char inp in elementsplit[zz])
                            {
                                chars[j++] = inp.ToString();
                            }
                            elements = elements + Result(chars, mode, indexofcondition, newstring).Replace("|", "") + "####";
                        }
                        break;
                    case "sentence":
                        elementsplit = element.Split(new char[] { '|' });
                        for (int zz = 0; zz < elementsplit.Length; zz++)
                        {
                            char[] separator = {'.','?','!'};
                            // Each terminator gets a marker placed before it. After Split removes
                            // the terminators, the marker stays at the end of its sentence and is
                            // turned back into the punctuation afterwards. Example: "Hi. Go!"
                            // becomes "Hi##period##. Go##exclamation##!", splits into
                            // "Hi##period##", " Go##exclamation##" and "", and is rebuilt as "Hi."
                            // and " Go!".
                            elementsplit[zz] = elementsplit[zz].Replace(".", "##period##.").Replace("?","##question##?").Replace("!","##exclamation##!");
                            // StringSplitOptions.None keeps the empty piece after a final
                            // terminator, so Result counts it as a sentence too.
                            string[] sentences = elementsplit[zz].Split(separator, StringSplitOptions.None);
                            // Removing '|' glues the chosen sentences back together with no
                            // separator; the leading spaces kept by the split preserve the
                            // original spacing.
                            elements = elements + Result(sentences, mode, indexofcondition, newstring).Replace("##period##", ".").Replace("##question##", "?").Replace("##exclamation##", "!").Replace("|","") + "####";
                        }
                        break;
                }
                // Turns the markers into '|', collapses the repeated separators left by empty
                // results, and drops one trailing separator. Example: "a########b####" becomes
                // "a||b|", then "a|b|", then "a|b". A leading separator from an empty first
                // element stays.
                elements = elements.Replace("####", "|");
                while (elements.Contains("||")) elements = elements.Replace("||", "|");
                if (elements.EndsWith("|")) elements = elements.Substring(0, elements.LastIndexOf("|"));
            }
            return elements;
        }


        /// <summary>
        /// calculates a number/date or converts a number/date
        /// </summary>
        private string Calculate(string element,string condition, string format,string type, bool debug, Utils u)
        {
            // result carries numeric work and time carries date or time work; istime decides which
            // of the two is formatted at the end.
            string calcresult = "";
            double result = 0.0;
            double value = 0.0;
            bool istime = false;
            // Starts one day above DateTime.MinValue, leaving room to subtract an offset of less
            // than a day without going below the minimum.
            DateTime time = DateTime.MinValue.AddDays(1);
            TimeSpan offset = TimeSpan.FromHours(0);

            // The channel's LocalDate is the default date for bare clock times; it moves forward
            // by Day days further down when m_istime is set.
            string selectedDate = m_channeltoupdate.LocalDate.ToString("yyyy/MM/dd");

            // Derives the output pattern from format. A plain time gives "HH:mm" and a plain date
            // other than productiondate gives "yyyy/MM/dd". "time,", "utctime,", "date," or
            // "utcdate," followed by a pattern uses that pattern and cuts format to the bare
            // keyword. Example: "utctime,HH:mm:ss" gives dateformat "HH:mm:ss" and format
            // "utctime"; the utc checks keep it from also matching "time,".
            string dateformat = "";
            if (format.Contains("time")) dateformat = "HH:mm";
            if (format.Contains("date") && format != "productiondate") dateformat = "yyyy/MM/dd";
            if (format.Contains("time,") && !format.Contains("utctime")) { dateformat = format.Replace("time,", "").Trim(); format = "time"; }
            if (format.Contains("utctime,")){dateformat = format.Replace("utctime,", "").Trim();format = "utctime";}
            if (format.Contains("date,") && !format.Contains("utcdate")) { dateformat = format.Replace("date,", "").Trim(); format = "date"; }
            if (format.Contains("utcdate,")) { dateformat = format.Replace("utcdate,", "").Trim(); format = "utcdate"; }

            string selectElementOrCondition = "";
            string[] val = new string[] { };
            // An empty condition skips all parsing: the element is read as a number and formatted.
            if (condition != "")
            {
                if (format.Contains("time") || format.Contains("date"))
                {
                    if (m_istime)
                    {
                        DateTime res = m_channeltoupdate.LocalDate.Add(TimeSpan.FromDays(m_channeltoupdate.Day));
                        selectedDate = res.ToString("yyyy/MM/dd");
                    }
                }

                // Conditions whose trimmed text ends in neither '#' nor '@' are arithmetic. A
                // trailing '#' asks for a count and a trailing '@' for a position; both are
                // handled in the else branch.
                if (condition.Trim().LastIndexOf('#') != condition.Trim().Length - 1 && condition.Trim().LastIndexOf('@') != condition.Trim().Length - 1)
                {
                    // With ">> ", the text before it is the start value and the element argument
                    // is not used. The text after it, the operation list, is what remains in
                    // condition.
                    if (condition.Contains(">> "))
                    {
                        string[] indivcond = new string[] { ">> " };
                        if (format.Contains("time") && condition.Contains(":"))
                        {
                            // The clock time is prefixed with the selected date so
                            // DateTime.TryParse yields a full timestamp. If that fails, the text
                            // is read as hours through ConvertToDouble and formatted back to
                            // "HH:mm" before parsing.
                            condition = selectedDate + " " + condition;
                            if (!DateTime.TryParse(condition.Split(indivcond, StringSplitOptions.None)[0], out time))
                            {
                                time = DateTime.Parse(Format(ConvertToDouble(condition.Split(indivcond, StringSplitOptions.None)[0]), format, "HH:mm"));
                            }
                            istime = true;
                        }
                        else if (format.Contains("date") && format != "productiondate" && condition.Contains(":"))
                        {
                            string newdate = condition.Split(indivcond, StringSplitOptions.None)[0];
                            if (!DateTime.TryParse(newdate, out time))
                            {
                                time = DateTime.Parse(Format(ConvertToDouble(condition.Split(indivcond, StringSplitOptions.None)[0]), format, "yyyy/MM/dd HH:mm"));
                            }
                            istime = true; ;
                        }
                        else if (format.Contains("date") && format != "productiondate" && condition.Contains("/"))
                        {
                            // Empty pieces are dropped here, so a condition with nothing after ">>
                            // " yields one piece. "00:00:00 +" is then appended; it becomes a
                            // single zero-length addition, so the date is only reformatted.
                            string[] newdate = condition.Split(indivcond, StringSplitOptions.RemoveEmptyEntries);
                            if (!DateTime.TryParse(newdate[0], out time))
                            {
                                time = DateTime.Parse(Format(ConvertToDouble(condition.Split(indivcond, StringSplitOptions.None)[0]), format, "yyyy/MM/dd HH:mm"));
                            }
                            istime = true;
                            if (newdate.Length == 1) condition = condition + "00:00:00 +";
                        }
                        else if (format == "productiondate")
                        {
                            // The extracted production date is returned as it is. The final
                            // formatting is skipped for this format, so the operation loop below
                            // does not change the result.
                            calcresult = ExtractProductionDate(condition);
                        }
                        else
                        {
                            result = ConvertToDouble(condition.Split(indivcond, StringSplitOptions.None)[0]);
                        }
                        // From here on, condition holds only the operation list after ">> ".
                        condition = condition.Split(indivcond, StringSplitOptions.None)[1];
                    }
                    else if (format.Contains("time") && condition.Contains(":") && element != "")
                    {
                        element = selectedDate + " " + element;
                        if (!DateTime.TryParse(element, out time))
                        {
                            time = DateTime.Parse(Format(ConvertToDouble(element), format, "HH:mm"));
                        }
                        istime = true;
                    }
                    else if (format.Contains("date") && condition.Contains(":") && element != "")
                    {
                        if (!DateTime.TryParse(element, out time))
                        {
                            time = DateTime.Parse(Format(ConvertToDouble(element), format, "yyyy/MM/dd HH:mm"));
                        }
                        istime = true;
                    }
                    else
                    {
                        result = ConvertToDouble(element);
                    }
                    // Puts a '@' after every operator so the condition splits into tokens that
                    // each end with their operator, which follows its operand. Matches are handled
                    // from last to first and `all` is cut before each one, so an insert never
                    // shifts a position still to be used. Example: "5+ 2*" becomes "5+@ 2*@" and
                    // splits into "5+" and " 2*".
                    string[] operators = new string[] { "+", "-", "*", "/" };
                    foreach (string operato in operators)
                    {
                        if (condition.Contains(operato))
                        {
                            int pos = 0;
                            string all = condition;
                            while (all.Contains(operato))
                            {
                                pos = all.LastIndexOf(operato);
                                condition = condition.Insert(pos + operato.Length, "@");
                                all = all.Substring(0, pos);
                            }
                        }
                    }
                    char[] splitat = { '@' };
                    string[] split = condition.Split(splitat, StringSplitOptions.RemoveEmptyEntries);
                    // Each token applies its trailing operator to the running value. Numeric
                    // example: element "10" with condition "5+ 2*" gives 10 + 5 = 15, then 15 * 2
                    // = 30.
                    foreach (string s in split)
                    {
                        // For times, a token without ':' is read as hours and turned into "HH:mm"
                        // through Format, so "1.5+" becomes "01:30". A token with ':' just loses
                        // its operator. The hour and minute fields become the offset.
                        if (format.Contains("time") && istime)
                        {
                            int hour = 00; int min = 00;
                            string change;
                            if (!s.Contains(":"))
                            {
                                change = Format(ConvertToDouble(s), format, "HH:mm");
                            }
                            else
                            {
                                change = s.Substring(0, s.Length - 1);
                            }
                            hour = int.Parse(change.Split(new char[] { ':' })[0]);
                            min = int.Parse(change.Split(new char[] { ':' })[1]);
                            offset = new TimeSpan(hour, min, 0);
                        }
                        // For dates, the fields go to the four-argument TimeSpan constructor, so
                        // the first is days, the second hours and the third minutes. Example:
                        // "1:06:30+" adds one day, six hours and thirty minutes; a two-field token
                        // gives days and hours only.
                        if (format.Contains("date") && istime != false)
                        {
                            int hour = 00; int min = 00; int sec = 00;
                            string change;
                            if (!s.Contains(":"))
                            {
                                change = Format(ConvertToDouble(s), format, "dd:HH:mm");
                            }
                            else
                            {
                                change = s.Substring(0, s.Length - 1);
                            }
                            hour = int.Parse(change.Split(new char[] { ':' })[0]);
                            min = int.Parse(change.Split(new char[] { ':' })[1]);
                            if (change.Split(new char[] { ':' }).Length == 3) sec = int.Parse(change.Split(new char[] { ':' })[2]);
                            offset = new TimeSpan(hour, min, sec, 0);
                        }
                        else
                        {
                            // In this branch the token without its final character is read as a
                            // number; when istime is set the value is computed but only the time
                            // is changed.
                            value = ConvertToDouble(s.Substring(0, s.Length - 1));
                        }
                        // Tokens containing ">>" are ignored. Only '+' and '-' move a time; '*'
                        // and '/' change only the numeric result, and a zero divisor leaves it
                        // unchanged.
                        if (s.Contains("-") && !s.Contains(">>"))
                        {
                            if (istime) { time -= offset; } else { result -= value; }
                        }
                        if (s.Contains("+") && !s.Contains(">>"))
                        {
                            if (istime) { time += offset; } else { result += value; }
                        }
                        if (s.Contains("*") && !s.Contains(">>")) result *= value;
                        if (s.Contains("/") && !s.Contains(">>") && value != 0) result /= value;

                        if (debug && !Silent) { u.Log("     Calculate " + s); if (istime) { u.Log("     Result = " + Format(time, format, dateformat)); } else { u.Log("     Result = " + Format(result, format, dateformat)); } }

                    }
                }
                else
                {
                    // For count and position requests, the text before ">> ", when present,
                    // replaces the element, and the text after it holds the search value.
                    string[] indivcond = new string[] { ">> " };
                    string[] splitresult = condition.Split(indivcond,StringSplitOptions.RemoveEmptyEntries);
                    val = new string[1];
                    // For strings, the value loses its first and last characters, and the count is
                    // the number of pieces a split on it yields, minus one. Example: "\"a\" #" on
                    // element "banana" extracts "a", splits into four pieces and yields 3.
                    if (type == "string")
                    {
                        if (condition.Trim().LastIndexOf('#') == condition.Trim().Length - 1)
                        {
                            val[0] = splitresult[0].Replace("#", "").Trim();
                            if (splitresult.Length > 1)
                            {
                                val[0] = splitresult[1].Replace("#", "").Trim();
                                element = splitresult[0].Substring(0, splitresult[0].Length);
                            }
                            val[0] = val[0].Substring(1, val[0].Length - 2);
                            string[] ress = element.Split(val, StringSplitOptions.None);
                            result = ress.Length - 1;
                            // The "!?double!?" and "!?single!?" markers are turned back into quote
                            // characters only for the log line.
                            if (debug && !Silent) { u.Log("     Calculate \"" + val[0].Replace("!?double!?", "\"").Replace("!?single!?", "'") + "\" # (count)"); u.Log("     Result = " + Format(result, format, dateformat)); }
                        }
                    }
                    else if(condition.Trim().LastIndexOf('#') == condition.Trim().Length - 1)
                    {
                        if (splitresult.Length > 1)
                        {
                                element = splitresult[0].Substring(0, splitresult[0].Length);
                        }
                        // Counts per type. Characters count the whole text. Words are split on
                        // single spaces, so a double space counts an empty word. Sentences are
                        // split on terminators and '|' with empties dropped. Elements are split on
                        // '|' with empties kept, so "a|b||c" counts 4.
                        switch (type)
                        {
                            case "char":
                                result = element.Length;
                                break;
                            case "word":
                                element = element.Replace("|", " ");
                                string[] words = element.Split(new char[] { ' ' });
                                result = words.Length;
                                break;
                            case "sentence":
                                char[] sentenseseparator = { '.', '?', '!', '|' };
                                string[] sentences = element.Split(sentenseseparator, StringSplitOptions.RemoveEmptyEntries);
                                result = sentences.Length;
                                break;
                            case "element":
                                char[] separator = { '|' };
                                string[] elements = element.Split(separator, StringSplitOptions.None);
                                result = elements.Length;
                                break;
                        }
                        if (debug && !Silent) { u.Log("     Calculate  # , type=" + type + " ; length"); u.Log("     Result = " + Format(result, format, dateformat)); }
                    }
                    // This check is separate from the '#' branch, so string types reach it too and
                    // use the default case. A trailing "-@" asks for the last match and a plain
                    // '@' for the first.
                    if (condition.Trim().LastIndexOf('@') == condition.Trim().Length - 1)
                    {
                        val[0] = splitresult[0].Replace("-@", "").Replace("@", "").Trim();
                        if (splitresult.Length > 1)
                        {
                            val[0] = splitresult[1].Replace("-@", "").Replace("@", "").Trim();
                            element = splitresult[0].Substring(0, splitresult[0].Length);
                        }
                        // Only a non-empty value loses its outer characters; an empty value is
                        // searched for as it is.
                        if (val[0] != "") val[0] = val[0].Substring(1, val[0].Length - 2);
                        selectElementOrCondition = "@ (index-of)";
                        if (condition.Trim().EndsWith("-@"))
                            selectElementOrCondition = "-@ (last-index-of)";
                        switch (type)
                        {
                            case "char":
                                result = element.IndexOf(val[0]);
                                if (selectElementOrCondition == "-@ (last-index-of)")
                                    result = element.LastIndexOf(val[0]);

                                break;
                            // For words, sentences and elements, the result is the index of the
                            // first (or last) piece that contains the value. The forward loop ends
                            // at the array length when nothing matches, which becomes -1; the
                            // backward loop already ends at -1. Example: "one two three" with
                            // "\"tw\"@" gives 1.
                            case "word":
                                element = element.Replace("|", " ");
                                string[] words = element.Split(new char[] { ' ' });
                                // Switch sections share one scope, so the sentence and element
                                // cases reuse this x.
                                int x;
                                if (selectElementOrCondition == "@ (index-of)")
                                {
                                    for (x = 0; x < words.Length; x++)
                                        if (words[x].Contains(val[0])) break;
                                }
                                else
                                    for (x = words.Length - 1; x > -1; x--)
                                        if (words[x].Contains(val[0])) break;

                                if (x == words.Length) x = -1;
                                result = x;
                                break;
                            case "sentence":
                                char[] sentenseseparator = { '.', '?', '!', '|' };
                                string[] sentences = element.Split(sentenseseparator, StringSplitOptions.RemoveEmptyEntries);
                                if (selectElementOrCondition == "@ (index-of)")
                                {
                                    for (x = 0; x < sentences.Length; x++)
                                        if (sentences[x].Contains(val[0])) break;
                                }
                                else
                                    for (x = sentences.Length - 1; x > -1; x--)
                                        if (sentences[x].Contains(val[0])) break;

                                if (x == sentences.Length) x = -1;
                                result = x;
                                break;
                            case "element":
                                sentenseseparator = new char[] { '|' };
                                string[] elements = element.Split(sentenseseparator, StringSplitOptions.RemoveEmptyEntries);
                                if (selectElementOrCondition == "@ (index-of)")
                                {
                                    for (x = 0; x < elements.Length; x++)
                                        if (elements[x].Contains(val[0])) break;
                                }
                                else
                                    for (x = elements.Length - 1; x > -1; x--)
                                        if (elements[x].Contains(val[0])) break;

                                if (x == elements.Length) x = -1;
                                result = x;
                                break;
                            // Types without their own case, string among them, get the character
                            // offset in the whole text, or -1 when it is absent.
                            default:
                                result = element.IndexOf(val[0]);
                                if (selectElementOrCondition == "-@ (last-index-of)")
                                    result = element.LastIndexOf(val[0]);
                                break;
                        }
                        if (debug && !Silent) { u.Log("     Calculate \"" + val[0].Replace("!?double!?", "\"").Replace("!?single!?", "'") +"\" " + selectElementOrCondition); u.Log("     Result = " + Format(result, format, dateformat)); }
                    }
                }
            }
            else
            {
                result = ConvertToDouble(element);
            }
            // productiondate keeps the extracted text. Otherwise the time or the number is
            // formatted, depending on whether a time start value was parsed.
            if (format != "productiondate")
            {
                if (!istime)
                {
                    calcresult = Format(result, format, dateformat);
                }
                else
                {
                    calcresult = Format(time, format, dateformat);
                }
            }
            return calcresult;
        }



        /// <summary>
        /// Renders a DateTime as a number string: raw ticks, a day count from 1900/01/01 plus two
        /// ("vba"), seconds since 1970 ("unix") or milliseconds since 1970 ("java"). Any other
        /// format gives "". The ticks are used as they are, whatever the Kind.
        /// </summary>
        private string DateTimeNumber(DateTime time, string format)
        {
            string datetimenumber = "";
            long timeticks = time.Ticks;
            // Tick count of 1970-01-01 00:00, the Unix epoch in .NET ticks.
            long java1970cheat = 621355968000000000;
            switch (format)
            {
                case "ticks":
                    datetimenumber = timeticks.ToString();
                    break;
                case "vba":
                    // Whole days only: a time two days after 1900/01/01 gives 2 + 2 = 4, and the
                    // time of day is dropped.
                    TimeSpan vbadatetime = (time - (new DateTime(1900, 1, 1)) + TimeSpan.FromDays(2));
                    datetimenumber = vbadatetime.Days.ToString();
                    break;
                case "unix":
                    // Integer division drops parts of a second.
                    long unixtime = (timeticks - java1970cheat) / 10000000;
                    datetimenumber = unixtime.ToString();
                    break;
                case "java":
                    datetimenumber = ((timeticks - java1970cheat) / (TimeSpan.TicksPerMillisecond)).ToString();
                    break;
            }
            return datetimenumber;
        }

        /// <summary>
        /// For utc formats the instance's timeoffset is subtracted first. The four numeric names go
        /// to DateTimeNumber; anything else is a .NET format pattern, applied with the current
        /// culture rather than Program.CultureInside.
        /// </summary>
        private string Format(DateTime time, string format, string datetimeformat)
        {
            string resultstring = "";
            bool utc = format.Contains("utc");
            format = format.Replace("utc", "");
            if (utc) time = time.Add(-timeoffset);
            if (datetimeformat == "vba" || datetimeformat == "unix" || datetimeformat == "java" || datetimeformat == "ticks")
            {
                resultstring = DateTimeNumber(time, datetimeformat);
            }
            else
            {
                resultstring = time.ToString(datetimeformat);
            }
            return resultstring;
        }
        private string Format(double element, string format, string datetimeformat)
        {
            string resultstring = "";

            bool utc = format.Contains("utc");
            format = format.Replace("utc", "");
            switch (format)
            {
                // Values below 100 are hours of the day, values between 1e9 and 2e9 are Unix
                // seconds, and values between 1e12 and 2e12 are Unix milliseconds. Anything else
                // is taken as a DateTime binary value, which for a plain tick count is those
                // ticks.
                case "time":
                    if (element < 100)
                        {
                            // Hours of 24 or more wrap into one day, so 26.5 becomes 2.5.
                            if (element >= 24.0) do { element -= 24.0; } while (element >= 24);
                            long hours = Convert.ToInt64((element) * 3600 * 10000000);
                            TimeSpan ts = new TimeSpan(hours);
                            // Rounds to whole minutes: under 30 seconds are dropped, otherwise the
                            // rest of the minute is added. Example: 1.2575 hours is 1:15:27 and
                            // becomes 1:15:00.
                            if (ts.Seconds < 30) ts = ts.Add(-new TimeSpan(0, 0, ts.Seconds));
                            else ts = ts.Add(new TimeSpan(0, 0, 60 - ts.Seconds));
                            // The time is placed on today's date, taken from UtcNow shifted back
                            // by the ScrubStrings offset. For utc formats it is then shifted again
                            // by timeoffset.
                            DateTime res = DateTime.UtcNow.Add(-m_channeltoupdate.ScrubStrings.Offset).Date.Add(ts);
                            if (utc) res = res.Add(-timeoffset);
                            resultstring = res.ToString(datetimeformat, Program.CultureInside);
                        }
                        else if (element < 2000000000 && element > 1000000000)
                        {
                            // Seconds times 10^7 ticks plus the epoch ticks give the DateTime;
                            // 1500000000 thus lands 1.5e9 seconds after 1970.
                            element *= 10000000;
                            element += 621355968000000000;
                            DateTime res = DateTime.FromBinary(Convert.ToInt64(element));
                            if (utc) res = res.Add(-timeoffset);
                            resultstring = res.ToString(datetimeformat, Program.CultureInside);
                        }
                        else if (element < 2000000000000 && element > 1000000000000)
                        {
                            // Milliseconds count 10^4 ticks each.
                            element *= 10000;
                            element += 621355968000000000;
                            DateTime res = DateTime.FromBinary(Convert.ToInt64(element));
                            if (utc) res = res.Add(-timeoffset);
                            resultstring = res.ToString(datetimeformat, Program.CultureInside);
                        }
                        else
                        {
                            DateTime res = DateTime.FromBinary(Convert.ToInt64(element));
                            if (utc) res = res.Add(-timeoffset);
                            resultstring = res.ToString(datetimeformat, Program.CultureInside);
                        }
                    break;
                case "date":
                    DateTime selectedDate = DateTime.Now;
                    // Uses the same ranges as time, plus one more: 15000 to 100000 is a day count
                    // in DateTimeNumber's "vba" form.
                    if (element < 100)
                    {
                        if (element >= 24.0) do { element -= 24.0; } while (element >= 24);
                        long hours = Convert.ToInt64((element) * 3600 * 10000000);
                        TimeSpan ts = new TimeSpan(hours);
                        if (ts.Seconds < 30) ts = ts.Add(-new TimeSpan(0, 0, ts.Seconds));
                        else ts = ts.Add(new TimeSpan(0, 0, 60 - ts.Seconds));
                        selectedDate = DateTime.UtcNow.Add(-m_channeltoupdate.ScrubStrings.Offset).Date.Add(ts);
                        if (utc) selectedDate = selectedDate.Add(-timeoffset);
                        resultstring = selectedDate.ToString(datetimeformat, Program.CultureInside);
                    }
                    else if (element < 100000 && element > 15000)
                    {
                        // Reverses the "vba" form: 45000 becomes 44998 days after 1900/01/01.
                        selectedDate = DateTime.Parse("1900/01/01 00:00").AddDays(element - 2);
                        if (utc) selectedDate = selectedDate.Add(-timeoffset);
                        resultstring = selectedDate.ToString(datetimeformat, Program.CultureInside);
                    }
                    else if (element < 2000000000 && element > 1000000000)
                    {
                        element *= 10000000;
                        element += 621355968000000000;
                        selectedDate = DateTime.FromBinary(Convert.ToInt64(element));
                        if (utc) selectedDate = selectedDate.Add(-timeoffset);
                        resultstring = selectedDate.ToString(datetimeformat, Program.CultureInside);
                    }
                    else if (element < 2000000000000 && element > 1000000000000)
                    {
                        element *= 10000;
                        element += 621355968000000000;
                        selectedDate = DateTime.FromBinary(Convert.ToInt64(element));
                        if (utc) selectedDate = selectedDate.Add(-timeoffset);
                        resultstring = selectedDate.ToString(datetimeformat, Program.CultureInside);
                    }
                    else
                    {
                        selectedDate = DateTime.FromBinary(Convert.ToInt64(element));
                        if (utc) selectedDate = selectedDate.Add(-timeoffset);
                        resultstring = selectedDate.ToString(datetimeformat, Program.CultureInside);
                    }
                    // A numeric output name replaces the text with DateTimeNumber of the already
                    // shifted date.
                    if ((datetimeformat == "vba" || datetimeformat == "unix" || datetimeformat == "java" || datetimeformat == "ticks"))
                    {
                        resultstring = DateTimeNumber(selectedDate, datetimeformat);
                    }
                    break;
                default:
                    // Integer specifiers containing 'D' need a long, so the value is first rounded
                    // by "F0". Example: 2.6 with "D3" gives "3" and then "003", while "F2" formats
                    // the double directly.
                    long el = long.Parse(element.ToString("F0"));
                    if(format.Contains("D"))
                        resultstring = el.ToString(format);
                    else
                        resultstring = element.ToString(format);
                    break;
            }
            return resultstring;
        }


        /// <summary>
        /// Returns the first space-separated token that reads as a number or as an "HH:mm" time in
        /// hours, and 0 when none does.
        /// </summary>
        public double ConvertToDouble(string element)
        {
            double converted = 0.0;
            string[] elementsplit = element.Trim().Split(new char[] { ' ' });
            string el;
            bool converting = false;
            bool convertingtime = false;
            bool abort = false;
            double resultconvert = 0.0;
            DateTime result = DateTime.Now;
            int i = 0;
            do
            {
                // Quotes are removed and commas become points, so "12,50" and "\"12.50\"" both
                // read as 12.5.
                el = elementsplit[i].Replace("\"", "").Replace(",", ".");
                // Sets the decimal separator on the shared Program.CultureInside, where it stays
                // set for every later use of that culture.
                Program.CultureInside.NumberFormat.NumberDecimalSeparator = ".";
                // NumberStyles.Number also accepts a trailing sign, so "1.5+" reads as 1.5; this
                // is how Calculate's tokens parse with their operator attached.
                converting = Double.TryParse(el, NumberStyles.Number, Program.CultureInside, out resultconvert);
                if (converting) converted = resultconvert;
                else
                {
                    // A token such as "14:30" becomes 14 + 30/60 = 14.5 hours, using the hour and
                    // minute fields of one of the culture's generated format strings.
                    convertingtime = DateTime.TryParseExact(el, "HH:mm", Program.CultureInside, System.Globalization.DateTimeStyles.None, out result);
                    if (convertingtime)
                    {
                        string[] timeparts = result.GetDateTimeFormats(Program.CultureInside)[70].Split(':');
                        double hourparts = double.Parse(timeparts[1]) / 60;
                        converted = double.Parse(timeparts[0]) + hourparts;
                    }
                }
                // Stops at the first token that parses either way: "at 14:30" skips "at" and
                // returns 14.5.
                abort = (convertingtime || converting);
                i++;
            }
            while (!abort && i < elementsplit.Length);

            return converted;
        }


        /// <summary>
        /// Splits the index page into show entries, one list per IndexShowSplit rule. Returns null
        /// when no rule finds anything.
        /// </summary>
        public string[] SplitIndex(string index, SiteIni ScrubStrings)
        {
            ElementName = "index_showsplit";
            string[] showsplit = null;
            char[] separator = { '|' };
            Dictionary<int, string> shows = new Dictionary<int, string>();
            Dictionary<int, string[]> showsplits = new Dictionary<int, string[]>();
            foreach (int z in ScrubStrings.IndexShowSplit.Keys)
            {
                // Each rule's matches come back as one '|'-joined string. An empty result logs a
                // message and leaves that rule out of showsplits.
                shows[z] = GetElements(index, ScrubStrings.IndexShowSplit[z], true);
                if (shows[z] != "")
                {
                    showsplits[z] = shows[z].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    Utils u = new Utils(config, false);
                    Console.WriteLine("\nno shows in indexpage!");
                    u.Log("\n     no indexpage for this channel!");
                }
            }
            // Several non-empty rules are merged. A single one is used as it is, and sorted when
            // its first rule entry contains "sort".
            if (showsplits.Keys.Count > 1)
            {
                showsplit = MergeIndex(showsplits,ScrubStrings);
            }
            else if (showsplits.Keys.Count == 1)
            {
                // The one surviving entry may have any key.
                int single = 0;
                foreach (int z in showsplits.Keys) { single = z; }
                showsplit = showsplits[single];
                if (ScrubStrings.IndexShowSplit[single][0].Contains("sort")) showsplit = SortIndex(showsplit,ScrubStrings.IndexShowSplit[single][0],ScrubStrings.IndexStart,debug);
            }
            // The splitindex operations run only if some operation starts with "index_showsplit".
            bool issplitop = false;
            foreach (KeyValuePair<int, string> operati in ScrubStrings.Operations)
            {
                if (operati.Value.StartsWith("index_showsplit"))
                {
                    issplitop = true;
                    break;
                }
            }
            if (issplitop && showsplit != null)
            {
                Dictionary<int, string> splitoperations = SelectedOperations("splitindex", ScrubStrings.Operations);
                // Entries are appended to the shared m_indexshowsplit, which ScrubOperations works
                // on. It is not cleared here, so any earlier content is split back out with them.
                foreach (string s in showsplit) m_indexshowsplit += s + "|";
                ScrubOperations(splitoperations, "splitindex",false,false);
                showsplit = m_indexshowsplit.Split(separator,StringSplitOptions.RemoveEmptyEntries);
            }
            return showsplit;
        }

        /// <summary>
        /// Keeps the operations that apply to the given scope and renumbers them from 0. Keys must
        /// run from 0 to Count - 1, since they are read by position.
        /// </summary>
        private Dictionary<int, string> SelectedOperations(string scope, Dictionary<int, string> operations)
        {
            Dictionary<int, string> selectedoperations = new Dictionary<int, string>();
            int j = 0;
            for (int i = 0; i < operations.Keys.Count; i++)
            {
                string key = operations[i];
                if (key.Contains("scope="))
                {
                    // Padding ")" puts a space after a scope value that ends in a parenthesis, so
                    // the value ends at the next space. Example: "x(scope=splitindex)" yields
                    // "splitindex" and is kept as "x()".
                    string test = key.Replace(")", " )");
                    int startindex = test.IndexOf("scope=");
                    test = test.Substring(startindex, test.IndexOf(" ", startindex) - startindex).Split(new char[] { '=' })[1];
                    if (test == scope)
                    {
                        selectedoperations.Add(j, key.Replace("scope=" + scope, ""));
                        j++;
                    }
                }
                else if (!key.StartsWith("scope.range"))
                {
                    selectedoperations.Add(j, key);
                    j++;
                }
            }
            return selectedoperations;
        }

        /// <summary>
        /// Estimates the hours each index page covers and adds a share of the day's remaining hours
        /// to each. Pages must be keyed 0 to n - 1, and the returned map also holds the rollover
        /// threshold at key n.
        /// </summary>
        private Dictionary<int,TimeSpan> IndexTimeSpan(Dictionary<int, string[]> ShowsPerIndexPage, SiteIni ScrubStrings)
        {
            Dictionary<int, TimeSpan> indextimespans = new Dictionary<int, TimeSpan>();
            DateTime lastitemtime = DateTime.Now;
            // These bounds start two weeks out, so the first real time replaces both.
            DateTime earliesttime = DateTime.Now.AddDays(14);
            DateTime latesttime = DateTime.Now.AddDays(-14);
            DateTime temptime = DateTime.Now;
            TimeSpan day = TimeSpan.FromDays(1);
            TimeSpan totpoint = TimeSpan.FromDays(0);
            TimeSpan pointersteps = TimeSpan.FromHours(0.5);
            TimeSpan pointeroffset = TimeSpan.FromDays(1);

            // The threshold for a midnight rollover starts at 24 hours and drops by half an hour
            // each pass. The loop stops once the pages together cover no more than a day, or fails
            // once the threshold goes below zero.
            bool fail = false;
            do
            {
                pointeroffset = pointeroffset.Add(-pointersteps);
                totpoint = TimeSpan.FromDays(0);
                day = TimeSpan.FromDays(1);
                foreach (int zz in ShowsPerIndexPage.Keys)
                {
                    // The first item's time seeds the reference time used to parse each later
                    // item.
                    lastitemtime = GetTime(ShowsPerIndexPage[zz][0], lastitemtime, ScrubStrings);
                    foreach (string itemtime in ShowsPerIndexPage[zz])
                    {
                        try
                        {
                            temptime = GetTime(itemtime, lastitemtime, ScrubStrings);
                            // A backward step larger than the threshold counts as crossing
                            // midnight. Example: with a 20-hour threshold, 00:15 returned on the
                            // same date after 23:30 is a 23.25-hour drop and moves to the next
                            // day.
                            if (lastitemtime - temptime > pointeroffset) temptime += new TimeSpan(24, 0, 0);
                            if (temptime > latesttime) latesttime = temptime;
                            if (temptime < earliesttime) earliesttime = temptime;
                            lastitemtime = temptime;
                        }
                        catch
                        {
                        }
                    }
                    indextimespans[zz] = latesttime - earliesttime;
                    earliesttime = DateTime.Now.AddDays(14); latesttime = DateTime.Now.AddDays(-14);
                    // day keeps the part of 24 hours that no page covers.
                    day -= indextimespans[zz];
                    totpoint += indextimespans[zz];
                }
                fail = pointeroffset < TimeSpan.FromHours(0);
            }
            while (totpoint > TimeSpan.FromDays(1.0) && !fail);
            // The threshold found is stored under the next free key after the pages.
            indextimespans[indextimespans.Keys.Count] = pointeroffset;

            // On failure every entry, the stored threshold included, becomes zero.
            if (fail)
            {
                for (int zz = 0; zz < indextimespans.Keys.Count; zz++)
                {
                    indextimespans[zz] = TimeSpan.FromHours(0);
                }
            }
            else if (totpoint > TimeSpan.FromHours(0))
            {
                // The remaining hours are shared in proportion to each page's span; the last
                // entry, the threshold, is left out. Example: spans of 8 and 12 hours leave 4,
                // giving 8 + 1.6 = 9.6 and 12 + 2.4 = 14.4.
                for (int zz = 0; zz < indextimespans.Keys.Count - 1; zz++)
                {
                    double add = (indextimespans[zz].TotalHours / totpoint.TotalHours) * day.TotalHours;
                    indextimespans[zz] = indextimespans[zz].Add(TimeSpan.FromHours(add));
                }
            }
            return indextimespans;
        }

        /// <summary>
        /// Makes the same estimate from parsed start times, but tries every threshold from 0 up to
        /// 23.5 hours. It keeps the one with the smallest total span, and ties go to the later
        /// threshold.
        /// </summary>
        private Dictionary<int, TimeSpan> IndexTimeSpan(Dictionary<int, DateTime[]> StartTimes)
        {
            Dictionary<int, TimeSpan> indextimespans = new Dictionary<int, TimeSpan>();
            TimeSpan[] indexusedtimespans = new TimeSpan[StartTimes.Count];
            DateTime lastitemtime = DateTime.Now;            
            DateTime earliesttime = DateTime.Now.AddDays(14);
            DateTime latesttime = DateTime.Now.AddDays(-14);
            DateTime temptime = DateTime.Now;
            TimeSpan day = TimeSpan.FromDays(1);
            TimeSpan dayspan = TimeSpan.FromDays(1);
            TimeSpan totpoint = TimeSpan.FromDays(0);
            // Only totals of at most three days are recorded; if none qualifies, the map stays
            // empty and is returned empty.
            TimeSpan bestday = TimeSpan.FromDays(3);
            TimeSpan pointersteps = TimeSpan.FromHours(0.5);
            TimeSpan pointeroffset = TimeSpan.FromDays(0);

            Utils u = new Utils(config, false);
            bool fail = false;
            do
            {
                totpoint = TimeSpan.FromDays(0);
                dayspan = TimeSpan.FromDays(1);
                foreach (int zz in StartTimes.Keys)
                {
                    lastitemtime = StartTimes[zz][0];
                    foreach (DateTime itemtime in StartTimes[zz])
                    {
                        temptime = itemtime;
                        // A threshold of 0 treats any backward step as crossing midnight.
                        if (lastitemtime - temptime > pointeroffset) temptime += new TimeSpan(24, 0, 0);
                        if (temptime > latesttime) latesttime = temptime;
                        if (temptime < earliesttime) earliesttime = temptime;
                        lastitemtime = temptime;
                    }
                    indexusedtimespans[zz] = latesttime - earliesttime;
                    earliesttime = DateTime.Now.AddDays(14); latesttime = DateTime.Now.AddDays(-14);
                    dayspan -= indexusedtimespans[zz];
                    totpoint += indexusedtimespans[zz];

                }
                if (totpoint <= bestday)
                {
                    foreach (int zz in StartTimes.Keys)
                    {
                        indextimespans[zz] = indexusedtimespans[zz];
                    }
                    indextimespans[StartTimes.Keys.Count] = pointeroffset;
                    bestday = totpoint;
                    day = dayspan;
                }
                // bestday only shrinks, so the final fail tells whether the best total exceeded 36
                // hours.
                fail = bestday > TimeSpan.FromHours(36);
                pointeroffset = pointeroffset.Add(pointersteps);
            }
            while (pointeroffset < TimeSpan.FromDays(1));

            if (fail)
            {
                for (int zz = 0; zz < indextimespans.Keys.Count; zz++)
                {
                    indextimespans[zz] = TimeSpan.FromHours(0);
                }
            }
            else if (bestday > TimeSpan.FromHours(0))
            {
                for (int zz = 0; zz < indextimespans.Keys.Count - 1; zz++)
                {
                    // Shares the remaining hours as in the other overload, using the remainder
                    // recorded with the best threshold.
                    double add = (indextimespans[zz].TotalHours / bestday.TotalHours) * day.TotalHours;
                    indextimespans[zz] = indextimespans[zz].Add(TimeSpan.FromHours(add));
                }
            }
            return indextimespans;
        }
    }
}
