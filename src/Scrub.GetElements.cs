/*
 * Cuts values out of an HTML or text string using a positional filter list. filters[0] holds the
 * type and arguments, and the next entries hold the block start, element start, element end and
 * block end markers; for the url type a head string comes first. GetElements splits the source
 * into blocks, passes them through SelectBlocks and keeps those containing the element start. It
 * then cuts each block into '|'-joined elements, narrows them by include/exclude arguments, joins
 * them by type, re-splits on separator= values and trims to max=. The nested IncludeExclude turns
 * one include= or exclude= argument into index bounds or match strings, and is built a second time
 * when both keywords appear. ScrubMatcher bundles a Utils helper, a target string and a Scrub
 * instance for one-argument comparisons against that target.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace LorveTro
{
    /// <summary>
    /// Is responsible for processing html source
    /// </summary>
    internal partial class Scrub
    {

        /// <summary>
        /// to filter a string 
        /// </summary>
        /// <param name="from">string to process</param>
        /// <param name="filters">filter arguments</param>
        /// <returns>string after filters</returns>
        public string GetElements(string from, string[] filters, bool fromscrub)
        {
            // When called from the scrub itself the debug field is cleared first, so for that
            // caller logging is switched on below only by a 'debug' word in the arguments.
            if (fromscrub)
                debug = false;
            Utils utils = new Utils(config, debug);

            // Stays empty for null input, for fewer than two filters, when no real block is found,
            // when the first block yields no element, and for a type other than single, multi or
            // url.
            string result = string.Empty;
            if (from != null)
            {
                string[] blocks = new string[1];
                string[] elements = null;
                // One reusable separator slot: it holds blockStart, then blockEnd, then
                // elementStart, then elementEnd as the stages move on, so each stage must set it
                // before splitting.
                string[] stringSeparators = new string[1];
                StringSplitOptions splitOptions = StringSplitOptions.None;

                // At least two entries are needed: the type and arguments entry, plus one marker
                // (or the head string for url).
                if (filters != null && filters.Length > 1)
                {
                    // The type is the text before the first '(' of filters[0]; for example
                    // 'multi(max=3)' gives 'multi'.
                    string type = filters[0].Split('(')[0].Trim();
                    int startpars = 0;
                    string arguments = "";
                    string blockStart = "";
                    string elementStart = "";
                    string elementEnd = "";
                    string blockEnd = "";
                    string headString = "";
                    // For url, filters[1] is the head string prefixed to the result, and startpars
                    // is raised so every marker is read one slot further right.
                    if (type == "url")
                    {
                        headString = filters[1].Replace("'index_variable_element'", IndexVariableElement);
                        startpars++;
                    }

                    // fix for strings with netline etc.
                    for (int i = 0; i < filters.Length; i++)
                        filters[i] = filters[i].Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\r", "\r").Replace("\\b", "\b");

                    // Always true here, since Length > 1 was checked. arguments keeps the whole of
                    // filters[0], type name included, so the keyword searches below run on the
                    // full text.
                    if (filters.Length > 0)
                        arguments = filters[0].Replace("'index_variable_element'", IndexVariableElement);
                    // Markers are read in order from filters[startpars + 1] onward: block start,
                    // element start, element end, block end. A missing entry becomes null, which
                    // later steps treat differently from an empty string. Example with four
                    // entries and a non-url type: blockStart=filters[1], elementStart=filters[2],
                    // elementEnd=filters[3], blockEnd=null.
                    if (filters.Length > startpars + 1)
                    {
                        blockStart = filters[startpars + 1].Replace("'index_variable_element'", IndexVariableElement);
                        startpars++;
                    }
                    else
                        blockStart = null;

                    if (filters.Length > startpars + 1)
                    {
                        elementStart = filters[startpars + 1].Replace("'index_variable_element'", IndexVariableElement);
                        startpars++;
                    }
                    else
                        elementStart = null;

                    if (filters.Length > startpars + 1)
                    {
                        elementEnd = filters[startpars + 1].Replace("'index_variable_element'", IndexVariableElement);
                        startpars++;
                    }
                    else
                        elementEnd = null;
                    if (filters.Length > startpars + 1)
                    {
                        blockEnd = filters[startpars + 1].Replace("'index_variable_element'", IndexVariableElement);
                        startpars++;
                    }
                    else
                        blockEnd = null;

                    // && binds tighter than ||, so a 'debug' word in the arguments turns logging
                    // on even when Silent is set, while the debug field alone needs Silent to be
                    // false.
                    if (arguments.Contains("debug") || debug && !Silent)
                    {
                        if (fromscrub)
                        {
                            // Setting the field makes the later 'debug && !Silent' checks pass for
                            // the rest of this call, and the field keeps this value afterwards.
                            debug = true;
                            utils.Log("\nDebugging information SiteIni");
                            utils.Log("Element:  " + ElementName.ToUpper());
                        }
                        else
                        {
                            utils.Log("Start Scrub inside string composer");
                        }
                        utils.Log("html source written to : " + HtmlSource);
                        // The old file is deleted first, so the append-mode writer using
                        // encoder[0] does not add to earlier content.
                        if (HtmlSource != null)
                        {
                            File.Delete(HtmlSource);
                            using (StreamWriter sw = new StreamWriter(HtmlSource, true, encoder[0]))
                            {
                                sw.Write(from);
                                sw.Flush();
                                sw.Close();
                            }
                        }

                        utils.Log("scrub strings:");
                        utils.Log("     type & arguments : " + arguments);
                        if (headString != "")
                            utils.Log("     headstring       : " + headString);
                        if (blockStart != null)
                            utils.Log("     blockstart   (bs): " + blockStart);
                        if (elementStart != null)
                            utils.Log("     elementstart (es): " + elementStart);
                        if (elementEnd != null)
                            utils.Log("     elementend   (ee): " + elementEnd);
                        if (blockEnd != null)
                            utils.Log("     blockend     (be): " + blockEnd);
                    }

                    // Index 0 of allblocks is the text before the first block start; the blocks
                    // proper begin at index 1.
                    stringSeparators[0] = blockStart;
                    string[] allblocks = from.Split(stringSeparators, splitOptions);

                    // firstblock is the index of the first real block. It is 1 normally, and 0
                    // when blockStart is empty, so the leading piece is kept as a block.
                    int firstblock = 1;
                    if (blockStart == "")
                        firstblock = 0;

                    // Each block is cut at its first blockEnd and the marker is appended back, so
                    // every block ends with blockEnd whether or not it contained it. Index 0 is
                    // skipped when it is only the text before the first block.
                    for (int i = firstblock; i < allblocks.Length; i++)  // remove all html after the end block , also checks if block end exists
                    {
                        if (blockEnd != null)
                        {
                            stringSeparators[0] = blockEnd;
                            allblocks[i] = allblocks[i].Split(stringSeparators, splitOptions)[0] + blockEnd;
                        }
                    }

                    // SelectBlocks receives the arguments and firstblock; its result replaces
                    // allblocks for every later step.
                    allblocks = SelectBlocks(allblocks, arguments, firstblock);

                    // With a non-empty elementStart, blocks lacking it are dropped in two passes,
                    // one to count and one to copy. Index 0 is always kept and the scan starts at
                    // 1 regardless of firstblock. Example: [pre, A with es, B without, C with es]
                    // becomes [pre, A, C].
                    if (elementStart != null && elementStart != "")
                    {
                        // counter starts at 1 because slot 0 is reserved for allblocks[0].
                        int counter = 1;
                        for (int i = 1; i < allblocks.Length; i++)
                        {
                            if (allblocks[i].Contains(elementStart))
                                counter++;
                        }
                        blocks = new string[counter];
                        counter = 1;
                        blocks[0] = allblocks[0];
                        for (int i = 1; i < allblocks.Length; i++)
                        {
                            if (allblocks[i].Contains(elementStart))
                            {
                                blocks[counter] = allblocks[i];
                                counter++;
                            }
                        }
                    }
                    else
                        blocks = allblocks;

                    // At least one real block is needed. elements gets one slot per block, indexed
                    // from 0, while blocks are indexed from firstblock.
                    if (blocks.Length > firstblock)
                    {
                        elements = new string[blocks.Length - firstblock];
                        // A null elementStart also passes this test and takes the splitting path.
                        if (elementStart != "")
                        {
                            stringSeparators[0] = elementStart;
                            for (int i = firstblock; i < blocks.Length; i++)
                            {
                                string[] el = null;
                                try
                                {
                                    // Each piece after the first followed one elementStart. A
                                    // piece containing elementEnd starts a new '|' entry. A piece
                                    // without it is appended, with elementStart restored, to the
                                    // current entry after that entry's end marker, so the later
                                    // cut at elementEnd drops it. Example with es '<td>' and ee
                                    // '</td>': 'x<td>a</td><td>b</td>' builds '|a</td>|b</td>',
                                    // then 'a</td>|b</td>'.
                                    el = blocks[i].Split(stringSeparators, splitOptions);
                                    for (int j = 1; j < el.Length; j++)
                                    {
                                        if (el[j].Contains(elementEnd))
                                            elements[i - firstblock] = elements[i - firstblock] + "|" + el[j];
                                        else
                                            elements[i - firstblock] = elements[i - firstblock] + el[j] + elementStart;
                                    }
                                    // The leading '|' comes from the first entry. If the block had
                                    // no elementStart the slot stays null, StartsWith throws and
                                    // the empty catch leaves it null; the same catch absorbs a
                                    // null elementEnd. A null first slot later makes the whole
                                    // call return empty.
                                    if (elements[i - firstblock].StartsWith("|"))
                                        elements[i - firstblock] = elements[i - firstblock].Substring(1);
                                }
                                catch
                                {
                                }

                            }
                        }
                        else
                            for (int i = firstblock; i < blocks.Length; i++)
                            {
                                // Without an elementStart, each kept block is taken whole as one
                                // element.
                                elements[i - firstblock] = blocks[i];
                            }

                        if (debug && !Silent)
                        {
                            // The count and the loop skip index 0, the text before the first
                            // block.
                            utils.Log("\nSeparated html block(s), number of blocks = " + (blocks.Length - 1));
                            for (int i = 1; i < blocks.Length; i++)
                            {
                                utils.Log("----------begin--block----------");
                                utils.Log(blocks[i]);
                                utils.Log("----------end----block----------");
                            }

                            utils.Log("\nSeparated Element(s) (es) applied");
                            for (int i = 0; i < elements.Length; i++)
                            {
                                utils.Log("----------begin--element----------");
                                utils.Log(elements[i]);
                                utils.Log("----------end----element----------");
                            }
                        }

                        // From here on, stringSeparators holds elementEnd for every cut of a
                        // single entry.
                        stringSeparators[0] = elementEnd;

                        string firstresult = "";

                        string[] arg = new string[1];
                        bool _maxset = false;
                        // _max only takes effect when max= appears in the arguments.
                        int _max = 1000;
                        if (arguments.Contains("max="))
                        {
                            _maxset = true;
                            arg[0] = "max=";
                            // Takes the text after 'max=', drops ')' and keeps it up to the first
                            // space. For example 'multi(max=3)' gives '3)', then '3', so _max=3; a
                            // non-number falls back to 1000.
                            string _maxString = arguments.Split(arg, System.StringSplitOptions.None)[1].Replace(")", "");
                            char[] _maxc = new char[1];
                            _maxc[0] = ' ';
                            _maxString = _maxString.Split(_maxc)[0];
                            int _maxi;
                            if (Int32.TryParse(_maxString, out _maxi)) _max = _maxi; else _max = 1000;
                            if (debug && !Silent)
                                utils.Log("\nArgument -max- , value = " + _max);
                        }

                        // A null first slot skips selection, typing, separator and max alike,
                        // leaving result empty.
                        if (elements[0] != null)
                        {
                            string[] el2;


                            for (int i = 0; i < elements.Length; i++)
                            {
                                // Each element string is broken back into its '|' entries, and the
                                // slot is cleared to be rebuilt from the entries that pass.
                                string checkel = elements[i];
                                char[] _elc = new char[1];
                                _elc[0] = '|';
                                el2 = checkel.Split(_elc);
                                elements[i] = "";

                                if (debug && !Silent)
                                {
                                    // _debtemp refers to the same array as el2, so the cut and
                                    // trimmed values logged here are also written into el2 before
                                    // the selection loop.
                                    string[] _debtemp = el2;
                                    utils.Log("\nSeparated Element(s) (es) and (ee) applied of block " + i);
                                    for (int x = 0; x < el2.Length; x++)
                                    {
                                        try
                                        {
                                            _debtemp[x] = el2[x].Split(stringSeparators, splitOptions)[0].Replace(elementEnd, "").Trim();
                                        }
                                        catch { }

                                        utils.Log("----------begin--element----------");
                                        utils.Log(_debtemp[x]);
                                        utils.Log("----------end----element----------");


                                    }

                                }




                                // The loop runs once, or twice when both include= and exclude=
                                // appear. The first pass applies whichever keyword is written
                                // first, and the second re-splits the first pass's output and
                                // applies the other.
                                bool _firstloop = true;
                                bool same = false;
                                do
                                {
                                    if (same)
                                    {
                                        string checkel2 = elements[i];
                                        char[] _elc2 = new char[1];
                                        _elc2[0] = '|';
                                        el2 = checkel2.Split(_elc2);
                                    }
                                    // Bounds are computed from the current entry count, so a
                                    // second pass gets bounds for the already narrowed list.
                                    IncludeExclude _argresult = new IncludeExclude(arguments, el2.Length, "es&ee", _firstloop, Silent);
                                    elements[i] = "";
                                    for (int j = _argresult.MinEl; j < _argresult.MaxEl; j++)
                                    {
                                        // A kept index lies in [MinEl, MaxEl) from include and in
                                        // [ExcBelow, ExcAbove) from exclude, and is not ExcAbs -
                                        // 1. ExcBelow is never below 0, so this test also skips
                                        // the negative j that a 'last' count larger than the list
                                        // produces.
                                        if (j >= _argresult.ExcBelow && j < _argresult.ExcAbove && j != _argresult.ExcAbs - 1)
                                        {
                                            if (elementEnd != "")
                                            {
                                                try
                                                {
                                                    // Keeps the text before the first elementEnd and
                                                    // trims it, so 'a</td>' gives 'a'. With a null
                                                    // elementEnd the Replace throws and the entry is
                                                    // left as it was.
                                                    el2[j] = el2[j].Split(stringSeparators, splitOptions)[0].Replace(elementEnd, "").Trim();
                                                }
                                                catch { }
                                            }
                                            // Exclude drops the entry when utils.Match in
                                            // 'contains' mode returns true for any match string;
                                            // include keeps it only when one returns true. With a
                                            // positional argument ToMatchArray is null and only
                                            // the index bounds apply.
                                            bool inc = true;
                                            if (_argresult.exclude)
                                            {
                                                if (_argresult.ToMatchArray != null)
                                                {
                                                    foreach (string _m in _argresult.ToMatchArray)
                                                    {

                                                        if (utils.Match(el2[j], _m, "contains"))
                                                            inc = false;
                                                    }
                                                }
                                            }
                                            if (_argresult.include)
                                            {
                                                if (_argresult.ToMatchArray != null)
                                                {
                                                    inc = false;
                                                    foreach (string _m in _argresult.ToMatchArray)
                                                    {
                                                        if (utils.Match(el2[j], _m, "contains"))
                                                            inc = true;
                                                    }
                                                }
                                            }

                                            if (inc)
                                            {
                                                // firstresult records the first kept entry of the
                                                // first element only, and is what the single type
                                                // returns. A second pass overwrites it with the
                                                // first entry that survives both keywords.
                                                if (elements[i] == "")
                                                {
                                                    elements[i] = el2[j];
                                                    if (i == 0)
                                                        firstresult = el2[j];
                                                }
                                                else
                                                    elements[i] = elements[i] + "|" + el2[j];
                                            }
                                        }

                                    }


                                    if (debug && !Silent)
                                    {
                                        if (_argresult.include || _argresult.exclude)
                                        {
                                            string[] _eltemp = elements[i].Split('|');
                                            utils.Log("\nSeparated Element(s) arguments include and exclude applied of block " + i);
                                            foreach (string el in _eltemp)
                                            {
                                                utils.Log("----------begin--element----------");
                                                utils.Log(el);
                                                utils.Log("----------end----element----------");

                                            }
                                        }
                                    }

                                    // both is true only on a first pass with both keywords
                                    // present, so the loop ends after at most two passes.
                                    same = _argresult.both;
                                    _firstloop = false;
                                } while (same);
                            }





                            if (elements.Length > 0)
                            {
                                // single returns the first kept entry of the first element; multi
                                // joins every element with '|'. For multi, empty elements at the
                                // start add nothing, while later ones add an empty entry.
                                switch (type)
                                {
                                    case "single":
                                        result = firstresult;
                                        break;
                                    case "multi":
                                        foreach (string el in elements)
                                        {
                                            if (result != "")
                                                result = result + "|" + el;
                                            else
                                                result = el;
                                        }
                                        break;
                                    case "url":
                                        // url uses only the first element, with every double quote
                                        // removed, prefixed by headString.
                                        result = headString + elements[0].Replace("\"", "");
                                        break;
                                }
                                if (debug && !Silent)
                                {
                                    utils.Log("\nElements , type " + type + " applied");
                                    foreach (string el in result.Split('|'))
                                    {
                                        utils.Log("----------begin--element----------");
                                        utils.Log(el);
                                        utils.Log("----------end----element----------");

                                    }
                                }
                                // separator= re-splits the result by replacing each separator
                                // value with '|'. The value runs from after separator=" to the
                                // last double quote of the arguments. Example:
                                // 'multi(separator="-" ",")' leaves '-" ",', which yields the
                                // values '-' and ','.
                                if (arguments.Contains("separator=\""))
                                {
                                    arg[0] = "separator=\"";
                                    string _sep = arguments.Split(arg, System.StringSplitOptions.None)[1];
                                    _sep = _sep.Substring(0, _sep.LastIndexOf("\""));
                                    // With a keyword after the separator, as in 'separator="-"
                                    // include="a"', the value is cut before 'include' and then
                                    // before its last quote, leaving '-'.
                                    if (_sep.Contains("include"))
                                    {
                                        _sep = _sep.Substring(0, _sep.IndexOf("include"));
                                        _sep = _sep.Substring(0, _sep.LastIndexOf("\""));
                                    }
                                    if (_sep.Contains("exclude"))
                                    {
                                        _sep = _sep.Substring(0, _sep.IndexOf("exclude"));
                                        _sep = _sep.Substring(0, _sep.LastIndexOf("\""));
                                    }
                                    // Backslash-escaped ), |, {, double quote and single quote
                                    // become placeholder tokens, so they are not read as
                                    // delimiters while the values are split. The placeholders for
                                    // ), {, double quote and single quote are turned back just
                                    // before each replacement.
                                    _sep = _sep.Replace("\\)", "!?curver!?");
                                    _sep = _sep.Replace("\\|", "!??!");
                                    _sep = _sep.Replace("\\{", "!?curll!?");
                                    _sep = _sep.Replace("\\\"", "!?double!?");
                                    _sep = _sep.Replace("\\'", "!?single!?");
                                    string[] seps = new string[1];
                                    // Several values are written as quoted strings, either back to
                                    // back or separated by one space; a lone value, or exactly '"
                                    // "', is used as it stands.
                                    if (_sep.Contains("\"\""))
                                    {
                                        arg[0] = "\"\"";
                                        seps = _sep.Split(arg, System.StringSplitOptions.None);
                                    }
                                    else
                                        if (_sep.Contains("\" \"") && _sep != "\" \"")
                                            {
                                                arg[0] = "\" \"";
                                                seps = _sep.Split(arg, System.StringSplitOptions.None);
                                            }
                                        else
                                        {
                                            seps[0] = _sep;
                                        }
                                    // Each replacement runs over the output of the previous one,
                                    // so order matters when one separator contains another.
                                    foreach (string _s in seps)
                                    {
                                        result = result.Replace(_s.Replace("!?curver!?", ")").Replace("!?curll!?", "{").Replace("!?double!?", "\"").Replace("!?single!?", "'"), "|");
                                    }

                                    // Same one- or two-pass filter as for elements. Here
                                    // IncludeExclude reads only the text after separator=, so
                                    // keywords there apply to the separated pieces, while keywords
                                    // before separator= applied to the element entries.
                                    string[] resultels = result.Split('|');
                                    bool _firstloop = true;
                                    bool _same = false;
                                    do
                                    {
                                        if (_same)
                                            resultels = result.Split('|');

                                        IncludeExclude _argresult = new IncludeExclude(arguments, resultels.Length, "separator", _firstloop, Silent);
                                        result = "";
                                        for (int j = _argresult.MinEl; j < _argresult.MaxEl; j++)
                                        {
                                            if (j >= _argresult.ExcBelow && j < _argresult.ExcAbove && j != _argresult.ExcAbs - 1)
                                            {
                                                bool inc = true;
                                                if (_argresult.exclude)
                                                {
                                                    if (_argresult.ToMatchArray != null)
                                                    {
                                                        foreach (string _m in _argresult.ToMatchArray)
                                                        {

                                                            if (utils.Match(resultels[j], _m, "contains"))
                                                                inc = false;
                                                        }
                                                    }
                                                }
                                                if (_argresult.include)
                                                {
                                                    if (_argresult.ToMatchArray != null)
                                                    {
                                                        inc = false;
                                                        foreach (string _m in _argresult.ToMatchArray)
                                                        {
                                                            if (utils.Match(resultels[j], _m, "contains"))
                                                                inc = true;
                                                        }
                                                    }
                                                }

                                                if (inc)
                                                {
                                                    if (result == "")
                                                        result = resultels[j];
                                                    else
                                                    {
                                                        result = result + "|" + resultels[j];
                                                    }
                                                }
                                            }
                                        }

                                        if (debug && !Silent)
                                        {
                                            // Placeholders are turned back only in this copy for
                                            // the log line; _sep itself is left unchanged.
                                            string _septmp = _sep;
                                            _septmp = _septmp.Replace("!?curver!?", ")");
                                            _septmp = _septmp.Replace("!??!", "|");
                                            _septmp = _septmp.Replace("!?curll!?", "{");
                                            _septmp = _septmp.Replace("!?double!?", "\"");
                                            _septmp = _septmp.Replace("!?single!?", "'");
                                            utils.Log("\nElements , separator = " + _septmp + " applied");
                                            foreach (string el in result.Split('|'))
                                            {
                                                utils.Log("----------begin--element----------");
                                                utils.Log(el);
                                                utils.Log("----------end----element----------");

                                            }
                                        }



                                        _same = _argresult.both;
                                        _firstloop = false;
                                    } while (_same);
                                }
                            }

                            // max= keeps the first _max '|' entries of the final result, so it
                            // counts pieces after the type and separator steps. Example: max=2 on
                            // 'a|b|c' gives 'a|b'.
                            if (_maxset)
                            {
                                string[] _el = result.Split('|');
                                // A _max larger than the entry count is lowered to that count, so
                                // the copy loop stays within _el.
                                if (_el.Length < _max)
                                    _max = _el.Length;
                                result = "";
                                for (int i = 0; i < _max; i++)
                                {
                                    if (i == 0)
                                        result = _el[0];
                                    else
                                        result = result + "|" + _el[i];
                                }
                                if (debug && !Silent)
                                {
                                    utils.Log("\nElements , max = " + _max + "  applied");
                                    foreach (string el in result.Split('|'))
                                        utils.Log(el);
                                }

                            }

                        }
                    }
                    else
                    {
                        if (debug && !Silent)
                        {
                            utils.Log("\nNo Block with these separators\n");
                        }
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Holds bounds for the caller's loop, which keeps index j when MinEl &lt;= j &lt; MaxEl,
        /// ExcBelow &lt;= j &lt; ExcAbove and j != ExcAbs - 1. It also holds match strings for text
        /// filtering. The defaults let every index through.
        /// </summary>
        public class IncludeExclude
        {
            private bool m_include;
            private bool m_exclude;
            private bool m_both;
            private int m_minel;
            private int m_maxel;
            private int m_excbelow;
            private int m_excabove;
            private int m_excabs;
            /// <summary>
            /// Null when the argument is positional (first, last or a plain number); otherwise the
            /// strings tested with utils.Match.
            /// </summary>
            private string[] m_tomatcharray;
            private bool m_silent;

            public bool Silent { get { return m_silent; } }
            public bool include { get { return m_include; } }
            public bool exclude { get { return m_exclude; } }
            public bool both { get { return m_both; } }
            public int MinEl { get { return m_minel; } }
            public int MaxEl { get { return m_maxel; } }
            public int ExcBelow { get { return m_excbelow; } }
            public int ExcAbove { get { return m_excabove; } }
            public int ExcAbs { get { return m_excabs; } }
            public string[] ToMatchArray { get { return m_tomatcharray; } }


            /// <summary>
            /// ellength is the number of entries being filtered. Type 'es&amp;ee' reads the
            /// arguments before separator= and 'separator' the text after it; first marks the first
            /// pass when both keywords appear.
            /// </summary>
            public IncludeExclude(string argument, int ellength, string type, bool first, bool silent)
            {
                m_silent = silent;
                // Escaped characters become placeholders before any splitting, so they can appear
                // inside match strings; the match strings are restored at the end.
                argument = argument.Replace("\\)", "!?curver!?");
                argument = argument.Replace("\\|", "!??!");
                argument = argument.Replace("\\{", "!?curll!?");
                argument = argument.Replace("\\\"", "!?double!?");
                argument = argument.Replace("\\'", "!?single!?");
                bool _debug = argument.Contains("debug");
                string[] arg = new string[1];
                arg[0]="separator=";
                // Unless the arguments contain exactly one separator=, the separator type reads an
                // empty argument. That sets neither flag and keeps every entry.
                string[] separe = argument.Split(arg, System.StringSplitOptions.None);
                switch (type)
                {
                    case "es&ee":
                        argument = separe[0];
                        break;
                    case "separator":
                        if (separe.Length == 2)
                            argument = separe[1];
                        else
                            argument="";
                        break;
                }
                // _first holds a relative count: positive for the first N, negative for the last
                // N. _last holds a 1-based absolute position, with -1 meaning none.
                int _first = 0;
                int _last = -1;
                m_minel = 0;
                m_maxel = ellength;
                m_excabove = ellength;
                m_excbelow = 0;
                m_excabs = -1;
                m_both = false;
                // When both keywords appear, the first pass takes the one written first. The
                // second pass flips to the other and clears m_both, so the caller stops after it.
                if (argument.Contains("include=") && argument.Contains("exclude="))
                {
                    m_both = true;
                    m_include = argument.IndexOf("include=") < argument.IndexOf("exclude=");
                    m_exclude = argument.IndexOf("include=") > argument.IndexOf("exclude=");
                    if (!first)
                    {
                        m_include = !m_include;
                        m_exclude = !m_exclude;
                        m_both = false;
                    }
                    if(m_include)
                        arg[0] = "include=";
                    else
                        arg[0] = "exclude=";
                }
                else
                {
                    // !both reads m_both, which is false here. If neither keyword appears, both
                    // flags keep their default false and no bound changes.
                    if (!both && argument.Contains("include="))
                    {
                        m_include = true;
                        m_exclude=false;
                        arg[0] = "include=";
                    }
                
                    if (!both && argument.Contains("exclude="))
                    {
                        m_exclude = true;
                        m_include = false;
                        arg[0] = "exclude=";
                    }
                }
                if (m_include || m_exclude)
                {
                    // Takes the text after the chosen keyword, turns ')' into spaces and trims;
                    // for example 'include="a" "b")' gives '"a" "b"'.
                    string _temp = argument.Split(arg, System.StringSplitOptions.None)[1];
                    _temp=_temp.Replace(")"," ").Trim();
                    // On the first of two passes the text still holds the later keyword. It is cut
                    // before that keyword and then before its last quote, so 'exclude="a"
                    // include="b"' leaves '"a', whose quote is removed later.
                    if (both && m_exclude)
                    {
                        _temp = _temp.Substring(0, _temp.IndexOf("include=")).Trim();
                        if (_temp.LastIndexOf("\"")!=-1)
                            _temp = _temp.Substring(0, _temp.LastIndexOf("\""));
                    }
                    // Same cut when include is written first.
                    if (both && m_include)
                    {
                        _temp = _temp.Substring(0, _temp.IndexOf("exclude=")).Trim();
                        if (_temp.LastIndexOf("\"")!=-1)
                            _temp = _temp.Substring(0, _temp.LastIndexOf("\""));
                    }
                    // Positional forms contain no double quote: 'first3' gives _first=3, and plain
                    // 'first' gives 1.
                    if (_temp.Contains("first") && !_temp.Contains("\""))
                    {
                        if(!Int32.TryParse(_temp.Replace("first", ""), out _first)) _first=0;
                        if (_temp == "first")
                            _first = 1;
                    }
                    // 'last' is replaced by '-', so 'last2' parses as -2 and plain 'last' gives
                    // -1. _first is reused, with a negative value counting from the end.
                    if (_temp.Contains("last") && !_temp.Contains("\""))
                    {
                        if (!Int32.TryParse(_temp.Replace("last", "-"), out _first)) _first = 0;
                        if (_temp == "last")
                            _first = -1;
                    }
                    // A plain number such as '2' is an absolute 1-based position; any other text
                    // leaves _last at -1, while '0' gives 0.
                    if (!Int32.TryParse(_temp, out _last)) _last = -1;
                    // Any positional value disables text matching; otherwise the text is split
                    // into match strings. Example: '"a" "b"' contains '" "' and splits into '"a'
                    // and 'b"', then the quotes are removed, giving a and b.
                    if ((_first != 0) || (_last != -1))
                        m_tomatcharray = null;
                    else
                    {
                        if (_temp.Contains("\"\""))
                        {
                            arg[0] = "\"\"";
                            m_tomatcharray = _temp.Split(arg, System.StringSplitOptions.None);
                        }
                        else
                        {
                            if (_temp.Contains("\" \"") && _temp != "\" \"")
                            {
                                arg[0] = "\" \"";
                                m_tomatcharray = _temp.Split(arg, System.StringSplitOptions.None);
                            }
                            else
                            {
                                // A single value is kept whole with its quotes removed, so '"x"'
                                // becomes x and '" "' becomes one space.
                                m_tomatcharray = new string[1];
                                m_tomatcharray[0] = _temp.Replace("\"", "");
                            }
                        }
                        for (int i = 0; i < m_tomatcharray.Length; i++)
                            m_tomatcharray[i] = m_tomatcharray[i].Replace("\"", "").Replace("!?curver!?", ")").Replace("!?vert!?", "|").Replace("!?vert!?", "|").Replace("!?curll!?", "{").Replace("!?double!?", "\"").Replace("!?single!?", "'");
                    }

                    // The label is 'string' for any keyword text, replaced by 'absolute' when a
                    // plain number was given.
                    if (_debug && !Silent)
                    {
                        string whichone = "";
                        if (include)
                            whichone = "include";
                        if (exclude)
                            whichone = "exclude";
                        string indicator = "";
                        string valueatstart = "";
                        if (_temp != null)
                        {
                            indicator = "string";
                            valueatstart = _temp;
                        }
                        if (_temp == null && _last == -1)
                        {
                            indicator = "relative";
                            valueatstart = _first.ToString();
                        }
                        if (_last > -1)
                        {
                            indicator = "absolute";
                            valueatstart = _last.ToString();
                        }

                        Utils _uu = new Utils(config, true);
                        _uu.Log("\nArgument -" + whichone + "- , " + indicator + " value = " + valueatstart);
                    }
                    // Include bounds: first N keeps [0, N), last N keeps [count - N, count), and
                    // number K keeps only index K - 1. Example with 5 entries: first2 gives [0,2),
                    // last2 gives [3,5), 2 gives [1,2). MaxEl is capped at the count.
                    m_maxel = ellength;
                    int _minel = 0;
                    if (include)
                    {
                        if (_first > 0)
                            m_maxel = _first;
                        if (_first < 0)
                            m_minel = ellength + _first;
                        if (_last > -1)
                        {
                            m_minel = _last - 1;
                            m_maxel = _last;
                        }
                        if (_minel > ellength)
                            m_minel = ellength;
                        if (m_maxel > ellength)
                            m_maxel = ellength;
                    }
                    // Exclude bounds: first N drops indices below N, last N drops from count - N
                    // on, and number K drops index K - 1 through ExcAbs. Example with 5 entries:
                    // exclude=first2 keeps 2 to 4, exclude=last1 keeps 0 to 3, exclude=3 drops
                    // index 2.
                    int _excbelow = 0;
                    int _excabove = ellength;
                    if (exclude)
                    {
                        if (_first > 0)
                            m_excbelow = _first;
                        if (_first < 0)
                            m_excabove = ellength + _first;
                        if (_last > -1)
                            m_excabs = _last;
                        if (_excbelow > ellength)
                            m_excbelow = ellength;
                        if (_excabove > ellength)
                            m_excabove = ellength;
                    }
                }


            }
        }

        /// <summary>
        /// Holds one comparison target, what, together with the Utils helper and the Scrub whose
        /// ChannelToUpdate supplies the threshold and culture. Each method takes one part and tests
        /// it against what.
        /// </summary>
        private sealed class ScrubMatcher
        {
            /// <summary>
            /// Must be set before any method is called: every method reads what, and most also
            /// reach scrubber.ChannelToUpdate.ScrubStrings.
            /// </summary>
            public Utils matchHelper;
            public string what;
            public Scrub scrubber;

            /// <summary>
            /// True when the Utils title score is strictly above the channel's
            /// ScrubStrings.TitleMatch value.
            /// </summary>
            public bool TitleMatchExceeds(string part)
            {
                return matchHelper.TitleMatch(part, what) > scrubber.ChannelToUpdate.ScrubStrings.TitleMatch;
            }

            /// <summary>
            /// Uses the NameMatchLev score but compares it with the same TitleMatch threshold as
            /// the title test.
            /// </summary>
            public bool NameMatchExceeds(string part)
            {
                return matchHelper.NameMatchLev(part, what) > scrubber.ChannelToUpdate.ScrubStrings.TitleMatch;
            }

            /// <summary>
            /// Both sides are lowered with the channel's CultureInfo before the == comparison.
            /// </summary>
            public bool EqualsIgnoreCase(string part)
            {
                return part.ToLower(scrubber.ChannelToUpdate.ScrubStrings.CultureInfo) == what.ToLower(scrubber.ChannelToUpdate.ScrubStrings.CultureInfo);
            }

            /// <summary>
            /// Plain string ==, so case must match.
            /// </summary>
            public bool IsExactMatch(string part)
            {
                return part == what;
            }

            /// <summary>
            /// Lowers both sides with the channel culture, then tests Contains on the lowered
            /// strings.
            /// </summary>
            public bool ContainsIgnoreCase(string part)
            {
                return part.ToLower(scrubber.ChannelToUpdate.ScrubStrings.CultureInfo).Contains(what.ToLower(scrubber.ChannelToUpdate.ScrubStrings.CultureInfo));
            }

            /// <summary>
            /// No lowering, so case must match.
            /// </summary>
            public bool ContainsExact(string part)
            {
                return part.Contains(what);
            }

            /// <summary>
            /// Same culture lowering on both sides, then StartsWith on the lowered strings.
            /// </summary>
            public bool StartsWithIgnoreCase(string part)
            {
                return part.ToLower(scrubber.ChannelToUpdate.ScrubStrings.CultureInfo).StartsWith(what.ToLower(scrubber.ChannelToUpdate.ScrubStrings.CultureInfo));
            }

            /// <summary>
            /// No lowering, so case must match.
            /// </summary>
            public bool StartsWithExact(string part)
            {
                return part.StartsWith(what);
            }

            /// <summary>
            /// No lowering, so case must match at the end of part.
            /// </summary>
            public bool EndsWithExact(string part)
            {
                return part.EndsWith(what);
            }
        }
    }
}
