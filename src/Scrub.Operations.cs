/*
 * Finds a four-digit production year in free text, and applies an ordered list of configured edit
 * operations to the scraped fields of Scrub or to the object reached through PostProcess.mdbscrub.
 * ScrubOperations walks the operation strings by index and unescapes each one. It keeps only
 * operations whose element prefix suits the requested type, reads a scrub mode and debug flags
 * from the first parameter, and splits the rest into arguments. When EvaluateModify allows, it
 * passes the target value through Edit and stores the result back. A "loop" operation makes the
 * operations that follow it repeat while EvaluateModify accepts the loop's condition, up to a
 * maximum number of repeats; debug, nosource and m_istime are instance state that is reset for
 * every operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
 
namespace LorveTro
{
     internal partial class Scrub
    {
        /// <summary>
        /// Returns the first word in the text that reads as a year from 1900 to one past the job
        /// start year, or "" when there is none. Segments are split on '|' and scanned in order,
        /// and the first match stops the whole scan; for "Drama | Film (1998), 12,000 views" the
        /// result is "1998", because "12" and "000" fail the length check.
        /// </summary>
        public string ExtractProductionDate(string inhere)
        {
            string productiondate = "";
            // The '|' segments are searched one after another; a year found in an earlier segment
            // wins over any year in a later one.
            string[] segments = inhere.Split('|');
            int i = 0;
            int wordlength = 0;
            int productionyear = 0;
            bool isproductiondate = false;

            foreach (string segment in segments) {
 
 
               // The word index restarts for each segment, while isproductiondate carries over and
               // ends both loops once a year has been accepted.
               i=0;
                // The bound and the word below come from the same split (trimmed, on whitespace,
                // brackets and common punctuation, with empty entries dropped), so index i always
                // points at the word being tested.
                while (!isproductiondate && i < segment.Trim().Split(new[] { ' ', ',', '.', ':', ';', '(', ')', '[', ']', '<', '>', '?', '!', '^', '{', '}', '\n', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length){
                    string word = segment.Trim().Split(new[] { ' ', ',', '.', ':', ';', '(', ')', '[', ']', '<', '>', '?', '!', '^', '{', '}', '\n', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries)[i];
                    // After lowercasing, every char.IsPunctuation character is dropped, which
                    // removes marks the split does not cover, such as quotes, '-', '/' and '#';
                    // "'1999'" becomes "1999", while "1999-2001" becomes "19992001" and is then
                    // rejected.
                    char[] charArray = word.ToLower().ToCharArray();
                    word = "";
                        foreach (char ch in charArray) {

                          if (!char.IsPunctuation(ch))
                            {
                                word = word + ch;
                            }
                        }

                    // The length is measured after cleanup and checked below, so strings that
                    // int.TryParse accepts but that are not plain four-digit words fail: "01999"
                    // parses to 1999 but has length 5, and "+1999" keeps its '+' (a symbol, not
                    // punctuation) and also has length 5.
                    wordlength = word.Length;

 
 
                    // productionyear keeps the last parsed number even after a rejection, but it
                    // is only read when isproductiondate is still true after the range check.
                    isproductiondate = int.TryParse(word, out productionyear);

 
 
                    if (isproductiondate) {
 
 
                        // The accepted range is inclusive at both ends: with a job start year Y,
                        // "1900" and Y+1 pass, while "1899" and Y+2 are reset to no match and the
                        // scan continues with the next word.
                        if (productionyear < 1900 || productionyear > Program.JobStart.Year + 1 || wordlength != 4)
                        {
                            isproductiondate = false;
                        }

                        }
                    i++;
                }

            // Once a year is accepted, the segment loop stops, so no later segment is examined.
            if (isproductiondate) {
                    break; }
            }
                    // When no word qualified, the result is the empty string rather than null.
                    if(isproductiondate) {
                       productiondate = productionyear.ToString();
                }
                else
                {
                	    productiondate = "";
                    
                }
                    
                    {
                    // Logging happens only when debug is on and Silent is off; a Utils instance is
                    // built for this call from the shared config.
                    if (this.debug && !this.Silent)
                  {
                    Utils utl = new Utils(config, this.debug);
                    if (isproductiondate) {
                        utl.Log("Production date found = " + productiondate);
                    }
                    else
                    {
                        utl.Log("No Production date found in : \n" +inhere);
                    }
                }
                } 
            return  productiondate;
        }
         
 
/// <summary>
/// Runs every operation string against the fields selected by type ("index", "splitindex",
/// "detail", "subdetail", "urlindex", "subpage", "mdb" or "sort"), and an unknown type runs
/// nothing. Results are written into instance fields or mdbscrub properties, so the order of the
/// operations matters. Later edits see the output of earlier ones.
/// </summary>
public void ScrubOperations(Dictionary<int, string> operations, string type, bool channelfile, bool datelogo)
{
     
    // m_istime is cleared here and again before each operation, so it is true only while a start
    // or stop time field is being edited.
    m_istime = false;
    bool looping = false;
    bool removenull = true;
    // loopmax starts at 100 and is replaced only by a loop that gives "max="; it is never reset in
    // this method, so a later loop without "max=" keeps the last value that was set.
    int loopmax = 100;
    int loophits = 0;
    int loopgo = 0;
    int loopback = 0;
    string elementname = "";
       


    // Operations are read as operations[ops], so the dictionary keys must be exactly 0 to Count-1;
    // a gap throws KeyNotFoundException. The counter can be moved backwards by the loop handling
    // at the end of the body.
    for (int ops = 0; ops < operations.Keys.Count; ops++) {

            // debug and nosource are turned off for every operation, so debug logging applies only
            // to an operation whose own first parameter says "debug".
            this.debug = false;
             this.nosource = false; 
            Utils utl = new Utils(config, this.debug);
 
            m_istime = false;
            string op = operations[ops];
                 
            // These four replacements turn the two-character escape sequences written in the
            // operation text into real newline, tab, carriage return and backspace characters.
            op = op.Replace("\\n", "\n");
            op = op.Replace("\\t", "\t");
            op = op.Replace("\\r", "\r");
            op = op.Replace("\\b", "\b");
            // Escaped quotes, braces and pipes become placeholder tokens before any splitting, so
            // the splits on '{' and '|' and the nested-brace handling below ignore them. The debug
            // log turns the tokens back into the characters.
            op = op.Replace("\\'", "!?single!?");
            op = op.Replace("\\\"", "!?double!?");
            op = op.Replace("\\{", "!?curll!?");
            op = op.Replace("\\}", "!?curlr!?");
            op = op.Replace("\\|", "!??!");
            // A loop operation has the form "loop{condition|count}". The count is how many
            // operations after this one form the body; for a loop at index 3 with count 2, the
            // body is operations 4 and 5.
            if (op.StartsWith("loop"))
            {

                looping = true;
                string[] maxish = new string[] { "max=" };
                string[] inloop = null;
                // Without a '{', inloop stays null and the next line throws, so a loop operation
                // must carry a parameter block.
                if (op.Contains("{"))
                {
                    string getprm = op.Split('{')[1];
                    inloop = getprm.Split('|');
                }
                elementname = inloop[0];
                // The maximum is the text after "max=", cut at the first ')' or space; "(x
                // max=10)" gives loopmax 10, and a value that is not a number makes int.Parse
                // throw.
                if(inloop[0].Contains("max=")) {
                    string maxtext=inloop[0].Split(maxish, StringSplitOptions.RemoveEmptyEntries)[1];
                    string[] ss = new string[] { ")", " " };
                    loopmax =int.Parse(maxtext.Split(ss, StringSplitOptions.RemoveEmptyEntries)[0]);
                 
                     }

                loopgo =int.Parse(inloop[1]);
               // loopback is the index of the last body operation. When the counter reaches it,
               // the condition is checked at the end of the iteration.
               loopback =  ops + loopgo;
            }

            // The element name is everything before the first '{', and opshort is its part before
            // the first '.', trimmed; "index_title.modify{...}" gives "index_title".
            string opname = op.Split('{')[0];
          
            string opshort = opname.Split('.')[0].Trim();
            m_elementname = opshort;
            bool doit = false;
            // Chooses which elements this call handles. "detail" takes every name without "index",
            // including the subdetail_, mdb_, url_ and sort_by names. "index" takes every index_
            // name except the showsplit one. "mdb" and "sort" take all operations.
            switch (type)
            {
                case "splitindex":
                    // "splitindex" handles only the showsplit, temp and variable index elements.
                    if (opshort.StartsWith("index") && (opshort.Contains("showsplit") || opshort.Contains("temp") || opshort.Contains("variable")))
                    {
                        doit = true;
                    }
                    break;

                case "index":
                    if (opshort.StartsWith("index") && !opshort.Contains("showsplit"))
                    {
                        doit = true;
                    }
                    break;

                case "detail":
                    if (!opshort.Contains("index"))
                    {
                        doit = true;
                    }
                    break;

                case "subdetail":
                    if (opshort.StartsWith("subdetail"))
                    {
                        doit = true;
                    }
                    break;

                case "urlindex":
                    // "urlindex" takes the URL index itself, the index_temp elements and any name
                    // containing "variable", including the mdb and subdetail variable elements.
                    if (opshort == "url_index" || opshort.StartsWith("index_temp") || opshort.Contains("variable"))
                    {
                        doit = true;
                    }
                    break;

                case "subpage":
                    // "subpage" handles only index_variable_element.
                    if (opshort == "index_variable_element")
                    {
                        doit = true;
                    }
                    break;

                case "mdb":
                    doit = true;
                    break;

                case "sort":
                    doit = true;
                    break;

                default:
                    break;
            }

            if (doit)
            {
                ElementName = opshort;
                // Without a '(' in the first parameter, the mode stays "anycase" and no debug flag
                // is read.
                string scrubmode = "anycase";
                bool dostep = true;
                string[] theprm = null;
                // theprm is null when the operation has no '{', and theprm[0] below would throw,
                // so every operation that passes the type filter needs a parameter block.
                if (op.Contains("{"))
                {
                    string getprm = op.Split('{')[1];
                    theprm = getprm.Split('|');
                }

                // Flags are read from theprm[0] by substring tests only when it contains '(', and
                // the tests run in order, so later ones override earlier ones.
                int found = theprm[0].IndexOf("(");
                if (found != -1)
                {
                    // A plain "null" sets null mode; "notnull" is excluded here because it also
                    // contains "null".
                    if (theprm[0].Contains("null") && !theprm[0].Contains("notnull"))
                    {
                        scrubmode = "null";
                    }
                    if (theprm[0].Contains("notnull"))
                    {
                        scrubmode = "notnull";
                    }
                    // With "anycase" present, "add" keeps anycase but "remove" or "replace"
                    // switches to null mode, and that later test wins: "remove(anycase)" ends in
                    // "null".
                    if (theprm[0].Contains("anycase"))
                    {
                        if (theprm[0].Contains("add"))
                        {
                            scrubmode = "anycase";
                        }

                        if (theprm[0].Contains("remove") || theprm[0].Contains("replace"))
                        { scrubmode = "null"; }
                    }
                    // "nosource" is only honoured together with "debug".
                    if (theprm[0].Contains("debug"))
                    {
                        this.debug = true;
                       if (theprm[0].Contains("nosource"))
                              {
                                this.nosource = true;
                                }
                    }
                }
                
                string[] operation;
                // small is everything after the first '{', so the outer closing brace stays on the
                // last argument: "title.modify{replace|a|b}" yields "replace", "a" and "b}".
                string small = op.Substring(op.IndexOf("{") + 1);
                // A second '{' marks a nested brace group whose pipes must not split arguments.
                // The group, up to the first '}' in small, is swapped for "scrubs", the text is
                // split, and then it is restored. For "replace|{a|b}|c}", the parts are "replace",
                // "{a|b}" and "c}".
                if(small.Contains("{")) 
                {
                    string replacethis = small.Substring(small.IndexOf("{"), (small.IndexOf("}")-(small.IndexOf("{"))+1));
                    small = small.Replace(replacethis, "scrubs");
                    operation = small.Split('|');
                    int i = 0;
                    foreach (string part in operation)
                    {
                        if(part.Contains("scrubs")) { operation[i]=operation[i].Replace("scrubs",replacethis); }
                        i++;
                    }
                }
                else {
                   operation = small.Split('|');
                }
                      // The debug block shows up to three arguments with placeholder tokens turned
                      // back into characters; operation itself keeps the tokens for Edit.
                      if (this.debug && !this.Silent)
                {
       
                    utl.Log("\nDebugging information SiteIni");
                    utl.Log("Element:  " + ElementName.ToUpper()); 
                    utl.Log("Modify");
                    utl.Log("     command & arguments : " + operation[0].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?amp!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t"));
                    if (operation.Length > 1)
                    {
                        utl.Log("     string-1            : " + operation[1].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?amp!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t"));
                    }
                    // The second string is shown only when there are exactly three parts.
                    if (operation.Length == 3)
                    {
                        utl.Log("     string-2            : " + operation[2].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?amp!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t"));
                    }
                }
                // EvaluateModify decides from the element name and the first parameter whether
                // this edit runs at all; when it returns false, the field keeps its value.
                dostep = EvaluateModify(opshort, theprm[0], debug, utl);
                if (dostep)
                {
                    // Each case passes the current value of one field through Edit with the parsed
                    // arguments and mode, and stores the result back in the same field. An opshort
                    // with no case here, such as "loop", changes nothing.
                    switch (opshort)
                    {
                        case "index_showsplit":
                            m_indexshowsplit = Edit(m_indexshowsplit, operation, scrubmode);
                            break;
                        case "index_urlshow":
                            m_urlshow = Edit(m_urlshow, operation, scrubmode);
                            break;
                        case "index_urlsubdetail":
                            m_indexurlsubdetail = Edit(m_indexurlsubdetail, operation, scrubmode);
                            break;
                        case "index_start":
                            // The start, stop and alternative stop cases raise m_istime just
                            // before their edit, so the flag is set during that Edit call.
                            m_istime = true;
                            m_start = Edit(m_start, operation, scrubmode);
                            break;
                        case "index_stop":
                            m_istime = true;
                            m_stop = Edit(m_stop, operation, scrubmode);
                            break;
                        case "index_duration":
                            m_duration = Edit(m_duration, operation, scrubmode);
                            break;
                        case "index_title":
                            m_indextitle = Edit(m_indextitle, operation, scrubmode);
                            break;
                        case "index_subtitle":
                            m_indexsubtitle = Edit(m_indexsubtitle, operation, scrubmode);
                            break;
                        case "index_description":
                            m_indexdescription = Edit(m_indexdescription, operation, scrubmode);
                            break;
                        case "index_director":
                            m_indexdirector = Edit(m_indexdirector, operation, scrubmode);
                            break;
                        case "index_actor":
                            m_indexactor = Edit(m_indexactor, operation, scrubmode);
                            break;
                        case "index_presenter":
                            m_indexpresenter = Edit(m_indexpresenter, operation, scrubmode);
                            break;
                        case "index_producer":
                            m_indexproducer = Edit(m_indexproducer, operation, scrubmode);
                            break;
                        case "index_writer":
                            m_indexwriter = Edit(m_indexwriter, operation, scrubmode);
                            break;
                        case "index_composer":
                            m_indexcomposer = Edit(m_indexcomposer, operation, scrubmode);
                            break;
                        case "index_commentator":
                            m_indexcommentator = Edit(m_indexcommentator, operation, scrubmode);
                            break;
                         case "index_rating":
                            m_indexrating = Edit(m_indexrating, operation, scrubmode);
                            break;
                        case "index_ratingicon":
                            m_indexratingicon = Edit(m_indexratingicon, operation, scrubmode);
                            break;
                       case "index_category":
                            m_indexcategory = Edit(m_indexcategory, operation, scrubmode);
                            break;
                        case "index_productiondate":
                            m_indexproductiondate = Edit(m_indexproductiondate, operation, scrubmode);
                            break;
                        case "index_starrating":
                            m_indexstarrating = Edit(m_indexstarrating, operation, scrubmode);
                            break;
                        case "index_episode":
                            m_indexepisodenum = Edit(m_indexepisodenum, operation, scrubmode);
                            break;
                        case "index_showicon":
                            m_indexshowicon = Edit(m_indexshowicon, operation, scrubmode);
                            break;
                        case "index_videoaspect":
                            m_indexvideoaspect = Edit(m_indexvideoaspect, operation, scrubmode);
                            break;
                       case "index_videoquality":
                            m_indexvideoquality = Edit(m_indexvideoquality, operation, scrubmode);
                            break;
                        case "index_subtitles":
                            m_indexsubtitles = Edit(m_indexsubtitles, operation, scrubmode);
                            break;
                        case "index_premiere":
                            m_indexpremiere = Edit(m_indexpremiere, operation, scrubmode);
                            break;
                        case "index_previousshown":
                            m_indexpreviousshown = Edit(m_indexpreviousshown, operation, scrubmode);
                            break;
                          case "index_temp_1":
                             m_indextemp_1 = Edit(m_indextemp_1, operation, scrubmode);
                        break;
                          case "index_temp_2":
                             m_indextemp_2 = Edit(m_indextemp_2, operation, scrubmode);
                        break;
                          case "index_temp_3":
                             m_indextemp_3 = Edit(m_indextemp_3, operation, scrubmode);
                        break;
                          case "index_temp_4":
                             m_indextemp_4 = Edit(m_indextemp_4, operation, scrubmode);
                        break;
                          case "index_temp_5":
                             m_indextemp_5 = Edit(m_indextemp_5, operation, scrubmode);
                        break;
                          case "index_temp_6":
                             m_indextemp_6 = Edit(m_indextemp_6, operation, scrubmode);
                        break;
                        case "index_site_channel":
                            m_indexsitechannel = Edit(m_indexsitechannel, operation, scrubmode);
                            break;

                        case "index_site_id":
                            m_indexsiteid = Edit(m_indexsiteid, operation, scrubmode);
                            break;

                        case "index_urlchannellogo":
                            m_urlchannellogo = Edit(m_urlchannellogo, operation, scrubmode);
                            break;

                        case "index_date":
                            m_date = Edit(m_date, operation, scrubmode);
                            break;

                        case "index_variable_element":
                            m_indexvariableelement = Edit(m_indexvariableelement, operation, scrubmode);
                            break;
                        case "url_index":
                            m_urlindex = Edit(m_urlindex, operation, scrubmode);
                            break;

                        // Bare names without a prefix, like "stop" and "title", target the
                        // detail-page fields, and those with "subdetail_" target the subdetail
                        // fields.
                        case "stop":
                            m_istime = true;
                            m_stopalternative = Edit(m_stopalternative, operation, scrubmode);
                            break;

                        case "duration":
                            m_durationalternative = Edit(m_durationalternative, operation, scrubmode);
                            break;

                        case "urlsubdetail":
                            m_urlsubdetail = Edit(m_urlsubdetail, operation, scrubmode);
                            break;

                        case "title":
                            m_title = Edit(m_title, operation, scrubmode);
                            break;

                case "titleoriginal":
                            m_titleoriginal = Edit(m_titleoriginal, operation, scrubmode);
                            break;

                        case "subtitle":
                            m_subtitle = Edit(m_subtitle, operation, scrubmode);
                            break;

                        case "description":
                            m_description = Edit(m_description, operation, scrubmode);
                            break;

                        case "director":
                            m_director = Edit(m_director, operation, scrubmode);
                            break;

                        case "actor":
                            m_actor = Edit(m_actor, operation, scrubmode);
                            break;

                        case "presenter":
                            m_presenter = Edit(m_presenter, operation, scrubmode);
                            break;

                        case "producer":
                            m_producer = Edit(m_producer, operation, scrubmode);
                            break;

                        case "writer":
                            m_writer = Edit(m_writer, operation, scrubmode);
                            break;

                        case "composer":
                            m_composer = Edit(m_composer, operation, scrubmode);
                            break;

                       case "commentator":
                            m_commentator = Edit(m_commentator, operation, scrubmode);
                            break;

                        case "rating":
                            m_rating = Edit(m_rating, operation, scrubmode);
                            break;
                       case "ratingicon":
                            m_ratingicon = Edit(m_ratingicon, operation, scrubmode);
                            break;
                        case "category":
                            m_category = Edit(m_category, operation, scrubmode);
                            break;

                        case "productiondate":
                            m_productiondate = Edit(m_productiondate, operation, scrubmode);
                            break;

                        case "starrating":
                            m_starrating = Edit(m_starrating, operation, scrubmode);
                            break;

                        case "episode":
                            m_episodenum = Edit(m_episodenum, operation, scrubmode);
                            break;

                        case "showicon":
                            m_showicon = Edit(m_showicon, operation, scrubmode);
                            break;
                        case "videoaspect":
                            m_videoaspect = Edit(m_videoaspect, operation, scrubmode);
                            break;
case "videoquality":
                            m_videoquality = Edit(m_videoquality, operation, scrubmode);
                            break;
                        case "subtitles":
                            m_subtitles = Edit(m_subtitles, operation, scrubmode);
                            break;
                        case "premiere":
                            m_premiere = Edit(m_premiere, operation, scrubmode);
                            break;
                        case "previousshown":
                            m_previousshown = Edit(m_previousshown, operation, scrubmode);
                            break;
                        case "temp_1":
                            m_temp_1 = Edit(m_temp_1, operation, scrubmode);
                        break;
                          case "temp_2":
                             m_temp_2 = Edit(m_temp_2, operation, scrubmode);
                        break;
                          case "temp_3":
                             m_temp_3 = Edit(m_temp_3, operation, scrubmode);
                        break;
                          case "temp_4":
                             m_temp_4 = Edit(m_temp_4, operation, scrubmode);
                        break;
                          case "temp_5":
                             m_temp_5 = Edit(m_temp_5, operation, scrubmode);
                        break;
                          case "temp_6":
                             m_temp_6 = Edit(m_temp_6, operation, scrubmode);
                        break;
                        case "subdetail_title":
                            m_subdetailtitle = Edit(m_subdetailtitle, operation, scrubmode);
                            break;

                         case "subdetail_titleoriginal":
                            m_subdetailtitleoriginal = Edit(m_subdetailtitleoriginal, operation, scrubmode);
                            break;

                        case "subdetail_subtitle":
                            m_subdetailsubtitle = Edit(m_subdetailsubtitle, operation, scrubmode);
                            break;

                        case "subdetail_description":
                            m_subdetaildescription = Edit(m_subdetaildescription, operation, scrubmode);
                            break;

                        case "subdetail_director":
                            m_subdetaildirector = Edit(m_subdetaildirector, operation, scrubmode);
                            break;

                        case "subdetail_actor":
                            m_subdetailactor = Edit(m_subdetailactor, operation, scrubmode);
                            break;

                        case "subdetail_presenter":
                            m_subdetailpresenter = Edit(m_subdetailpresenter, operation, scrubmode);
                            break;

                        case "subdetail_producer":
                            m_subdetailproducer = Edit(m_subdetailproducer, operation, scrubmode);
                            break;

                        case "subdetail_writer":
                            m_subdetailwriter = Edit(m_subdetailwriter, operation, scrubmode);
                            break;

                        case "subdetail_composer":
                            m_subdetailcomposer = Edit(m_subdetailcomposer, operation, scrubmode);
                            break;

                        case "subdetail_commentator":
                            m_subdetailcommentator = Edit(m_subdetailcommentator, operation, scrubmode);
                            break;

                        case "subdetail_rating":
                            m_subdetailrating = Edit(m_subdetailrating, operation, scrubmode);
                            break;
                       case "subdetail_ratingicon":
                            m_subdetailratingicon = Edit(m_subdetailratingicon, operation, scrubmode);
                            break;

                        case "subdetail_category":
                            m_subdetailcategory = Edit(m_subdetailcategory, operation, scrubmode);
                            break;

                        case "subdetail_productiondate":
                            m_subdetailproductiondate = Edit(m_subdetailproductiondate, operation, scrubmode);
                            break;

                        case "subdetail_starrating":
                            m_subdetailstarrating = Edit(m_subdetailstarrating, operation, scrubmode);
                            break;

                        case "subdetail_episode":
                            m_subdetailepisodenum = Edit(m_subdetailepisodenum, operation, scrubmode);
                            break;

                        case "subdetail_showicon":
                            m_subdetailshowicon = Edit(m_subdetailshowicon, operation, scrubmode);
                            break;
                        case "subdetail_videoaspect":
                            m_subdetailvideoaspect = Edit(m_subdetailvideoaspect, operation, scrubmode);
                            break;
                       case "subdetail_videoquality":
                            m_subdetailvideoquality = Edit(m_subdetailvideoquality, operation, scrubmode);
                            break;
                        case "subdetail_subtitles":
                            m_subdetailsubtitles = Edit(m_subdetailsubtitles, operation, scrubmode);
                            break;
                        case "subdetail_premiere":
                            m_subdetailpremiere = Edit(m_subdetailpremiere, operation, scrubmode);
                            break;
                        case "subdetail_previousshown":
                            m_subdetailpreviousshown = Edit(m_subdetailpreviousshown, operation, scrubmode);
                            break;
                        case "subdetail_temp_1":
                            m_subdetailtemp_1 = Edit(m_subdetailtemp_1, operation, scrubmode);
                        break;
                          case "subdetail_temp_2":
                             m_subdetailtemp_2 = Edit(m_subdetailtemp_2, operation, scrubmode);
                        break;
                          case "subdetail_temp_3":
                             m_subdetailtemp_3 = Edit(m_subdetailtemp_3, operation, scrubmode);
                        break;
                          case "subdetail_temp_4":
                             m_subdetailtemp_4 = Edit(m_subdetailtemp_4, operation, scrubmode);
                        break;
                          case "subdetail_temp_5":
                             m_subdetailtemp_5 = Edit(m_subdetailtemp_5, operation, scrubmode);
                        break;
                          case "subdetail_temp_6":
                             m_subdetailtemp_6 = Edit(m_subdetailtemp_6, operation, scrubmode);
                        break;
                        // From url_primarysearch onward, the targets are properties of
                        // PostProcess.mdbscrub rather than fields of this Scrub instance.
                        case "sort_by":
                            m_sort_by = Edit(m_sort_by, operation, scrubmode);
                            break;
                        case "url_primarysearch":
                            PostProcess.mdbscrub.UrlPrimary = Edit(PostProcess.mdbscrub.UrlPrimary, operation, scrubmode);
                            break;

                        case "url_mdb_p1":
                            PostProcess.mdbscrub.UrlP1 = Edit(PostProcess.mdbscrub.UrlP1, operation, scrubmode);
                            break;

                                                   case "url_mdb_p2":
                            PostProcess.mdbscrub.UrlP2 = Edit(PostProcess.mdbscrub.UrlP2, operation, scrubmode);
                            break;
                        case "url_mdb_p3":
                            PostProcess.mdbscrub.UrlP3 = Edit(PostProcess.mdbscrub.UrlP3, operation, scrubmode);
                            break;
                         case "url_mdb_p4":
                            PostProcess.mdbscrub.UrlP4 = Edit(PostProcess.mdbscrub.UrlP4, operation, scrubmode);
                            break;
                        case "url_mdb_p5":
                            PostProcess.mdbscrub.UrlP5 = Edit(PostProcess.mdbscrub.UrlP5, operation, scrubmode);
                            break;
                        case "url_mdb_p6":
                            PostProcess.mdbscrub.UrlP6 = Edit(PostProcess.mdbscrub.UrlP6, operation, scrubmode);
                            break;
                        case "show_id":
                            PostProcess.mdbscrub.ShowId = Edit(PostProcess.mdbscrub.ShowId, operation, scrubmode);
                            break;

                        // mdb_variableelement and mdb_variable_element both edit the same
                        // MdbVariableElement property.
                        case "mdb_variableelement":
                            PostProcess.mdbscrub.MdbVariableElement = Edit(PostProcess.mdbscrub.MdbVariableElement, operation, scrubmode);
                            break;

                        case "mdb_episode_id":
                            PostProcess.mdbscrub.MdbEpisodeId = Edit(PostProcess.mdbscrub.MdbEpisodeId, operation, scrubmode);
                            break;

                        case "mdb_episode":
                            PostProcess.mdbscrub.MdbEpisode = Edit(PostProcess.mdbscrub.MdbEpisode, operation, scrubmode);
                            break;

                        case "mdb_title":
                            PostProcess.mdbscrub.MdbTitle = Edit(PostProcess.mdbscrub.MdbTitle, operation, scrubmode);
                            break;

                        case "mdb_subtitle":
                            PostProcess.mdbscrub.MdbSubTitle = Edit(PostProcess.mdbscrub.MdbSubTitle, operation, scrubmode);
                            break;

                        case "mdb_productiondate":
                            PostProcess.mdbscrub.MdbProductionDate = Edit(PostProcess.mdbscrub.MdbProductionDate, operation, scrubmode);
                            break;

                        case "mdb_actor":
                            PostProcess.mdbscrub.MdbActor = Edit(PostProcess.mdbscrub.MdbActor, operation, scrubmode);
                            break;

                        case "mdb_director":
                            PostProcess.mdbscrub.MdbDirector = Edit(PostProcess.mdbscrub.MdbDirector, operation, scrubmode);
                            break;

                        case "mdb_starrating":
                            PostProcess.mdbscrub.MdbStarrating = Edit(PostProcess.mdbscrub.MdbStarrating, operation, scrubmode);
                            break;

                        case "mdb_starratingvotes":
                            PostProcess.mdbscrub.MdbStarratingVotes = Edit(PostProcess.mdbscrub.MdbStarratingVotes, operation, scrubmode);
                            break;

                        case "mdb_commentsummary":
                            PostProcess.mdbscrub.MdbCommentSummary = Edit(PostProcess.mdbscrub.MdbCommentSummary, operation, scrubmode);
                            break;

                        case "mdb_review":
                            PostProcess.mdbscrub.MdbReview = Edit(PostProcess.mdbscrub.MdbReview, operation, scrubmode);
                            break;

                        case "mdb_plot":
                            PostProcess.mdbscrub.MdbPlot = Edit(PostProcess.mdbscrub.MdbPlot, operation, scrubmode);
                            break;

                        case "mdb_description":
                            PostProcess.mdbscrub.MdbDescription = Edit(PostProcess.mdbscrub.MdbDescription, operation, scrubmode);
                            break;

                        case "mdb_showicon":
                            PostProcess.mdbscrub.MdbShowicon = Edit(PostProcess.mdbscrub.MdbShowicon, operation, scrubmode);
                            break;

                        case "mdb_variable_element":
                            PostProcess.mdbscrub.MdbVariableElement = Edit(PostProcess.mdbscrub.MdbVariableElement, operation, scrubmode);
                            break;

                        case "mdb_temp_1":
                            PostProcess.mdbscrub.MdbTemp_1 = Edit(PostProcess.mdbscrub.MdbTemp_1, operation, scrubmode);
                            break;

                        case "mdb_temp_2":
                            PostProcess.mdbscrub.MdbTemp_2 = Edit(PostProcess.mdbscrub.MdbTemp_2, operation, scrubmode);
                            break;

                        case "mdb_temp_3":
                            PostProcess.mdbscrub.MdbTemp_3 = Edit(PostProcess.mdbscrub.MdbTemp_3, operation, scrubmode);
                            break;

                        case "mdb_temp_4":
                            PostProcess.mdbscrub.MdbTemp_4 = Edit(PostProcess.mdbscrub.MdbTemp_4, operation, scrubmode);
                            break;

                        case "mdb_temp_5":
                            PostProcess.mdbscrub.MdbTemp_5 = Edit(PostProcess.mdbscrub.MdbTemp_5, operation, scrubmode);
                            break;

                        case "mdb_temp_6":
                            PostProcess.mdbscrub.MdbTemp_6 = Edit(PostProcess.mdbscrub.MdbTemp_6, operation, scrubmode);
                            break;

                    }
                }
           
 
            }
            // This check runs at the end of every iteration, even when the type filter skipped the
            // operation at loopback.
            if (looping && ops == loopback)
            {
                // The loop's condition text (its first parameter) goes to EvaluateModify with an
                // empty element name, and its answer decides whether the body runs again.
                removenull = EvaluateModify("", elementname, debug, utl);
                if (removenull && loophits < loopmax) { 
                   loophits ++;
                   // Moving back by loopgo and then taking the for-loop increment lands on the
                   // first body operation, not on the loop operation. With the loop at 3 and count
                   // 2, ops goes from 5 to 3, then 4. The body thus runs at most loopmax+1 times.
                   ops-=loopgo;
                }
                else {
                    // When the condition fails or the limit is reached, looping stops and the hit
                    // count resets, so a later loop operation starts counting from zero.
                    looping = false;
                    loophits = 0;
                   }
             }
         }
      
        
    }
}
}
