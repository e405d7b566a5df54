/*
 * Decides whether a modify operation applies to the current program and turns element names into
 * their current values. EvaluateModify reads the condition in parentheses, resolves its operands
 * through ExpandElement, and compares them by text (with u.Match) or by number (with
 * ConvertToDouble); it can negate the result and can log each step. ExpandElement maps a lowercase
 * element name to a value of this Scrub instance, of the configured channel or of
 * PostProcess.mdbscrub, and returns unknown names unchanged. Compose builds a string from quoted
 * pieces through the same ExpandElement, or through GetElements for brace pieces. EvaluateModify
 * and Compose share the "!?...!?" marker strings that hide escaped characters during splitting.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Data.Odbc;
using System.Web.Mail;


   /// <SUMMARY>
/// scrub class stores the parameter information for a given program:
/// 
/// Define Channel, Program and Postprocess Parameters
/// Elements in lowercase are single topic
/// Elements in CamelCase can have either sublevel(s) of elements and/or topics
/// 
///Global parameters
///     config_site_id = site id from config.xml
///     config_xmltv_id = xmltv id from config.xml
///     config_display_name = XML id name used for site in config.xml
///     config_site_channel = channel formatted string from config.xml, equal to url_index if empty 
/// 
///     previous_start  = previous start time
///     previous_duration = previous duration 
///     previous_stop  = previous program stop time
///     
///     previous_index_temp_1 = previous temp_1 from Index pagA
///     previous_index_temp_2 = previous temp_2 from Index pagA
///     previous_index_temp_3 = previous temp_3 from Index pagA
///     previous_index_temp_4 = previous temp_4 from Index pagA
///     previous_index_temp_5 = previous temp_5 from Index pagA
///     previous_index_temp_6 = previous temp_6 from Index pagA
///     
///     previous_temp_1 = previous temp_1 from Index pagA
///     previous_temp_2 = previous temp_2 from Index pagA
///     previous_temp_3 = previous temp_3 from Index pagA
///     previous_temp_4 = previous temp_4 from Index pagA
///     previous_temp_5 = previous temp_5 from Index pagA
///     previous_temp_6 = previous temp_6 from Index pagA
///     
///     previous_detail_temp_1 = previous temp_1 from Index pagA
///     previous_detail_temp_2 = previous temp_2 from Index pagA
///     previous_detail_temp_3 = previous temp_3 from Index pagA
///     previous_detail_temp_4 = previous temp_4 from Index pagA
///     previous_detail_temp_5 = previous temp_5 from Index pagA
///     previous_detail_temp_6 = previous temp_6 from Index pagA
///     
///     sort_by = value for sorting program entries in program database output file
/// 
/// Channel related parameters     
///     UrlIndex = url of the channel day (can be more pages) program overview
///     IndexShowsplit  = depending on SHOWSPLIT setting holds either UrlIndex or the string 'div'
/// 
/// Index page parameters
///     IndexTitle =  index file regex or xslt to get program title information
///     IndexTitleOriginal =  index file regex or xslt to get program original title information
///     IndexTemp_1 = index file regex or xslt to get program temp_1 information
///     IndexTemp_2 = index file regex or xslt to get program temp_2 information
///     IndexTemp_3 = index file regex or xslt to get program temp_3 information
///     IndexTemp_4 = index file regex or xslt to get program temp_4 information
///     IndexTemp_5 = index file regex or xslt to get program temp_5 information
///     IndexTemp_6 = index file regex or xslt to get program temp_6 information
///     IndexVariableElement = index file regex or xslt to get program variable information
///     
///     UrlSub  = url for detail page
/// 
/// Detail page parameters
///     SubdetailTitle = index file regex or xslt to get program sub detail title information
///     SubdetailTemp_1 = index file regex or xslt to get program sub detail temp_1 information
///     SubdetailTemp_2 = index file regex or xslt to get program sub detail temp_2 information
///     SubdetailTemp_3 = index file regex or xslt to get program sub detail temp_3 information
///     SubdetailTemp_4 = index file regex or xslt to get program sub detail temp_4 information
///     SubdetailTemp_5 = index file regex or xslt to get program sub detail temp_5 information
///     SubdetailTemp_6 = index file regex or xslt to get program sub detail temp_6 information
///     
/// Program File parameters
///     Start = composition for start-time
///     Stop = composition for stop-time
///     
///     Title = composition for title
///     SubTitle = composition for subtitle
///     Producer = composition for producer
///     Actor = composition for actor
///     Presenter = composition for presenter
///     Commentator = composition for commentator
///     Composer = composition for composer
///     Writer = composition for writer    
///     Director = composition for director
///     Category = composition for category
///     Rating = composition for rating
///     Ratingicon = composition for ratingicon
///     Starrating = composition for starrating
///     Prod_Date = composition for producton date
///     Showicon = composition for showicon
///     Episode = composition for episode
///     Premiere = composition for premiere
/// </SUMMARY>

namespace LorveTro
{
    partial class Scrub
    {

        /// <SUMMARY>
        /// Evaluate Modify element or argument parameter
        /// </SUMMARY>
        public bool EvaluateModify(string elementname, string argument, bool debug, Utils u)
        {

        
            //initialize variables
            bool matchFound = false;

            //Compare
            argument = argument.Replace("\\)", "!?curver!?");
            // Escaped parentheses, bar, brace and quote characters become marker strings before
            // any parsing. The later splits on '(', on quotes and on '|' then cannot treat them as
            // syntax. The markers are turned back into real characters only in the second operand,
            // after the split.
            argument = argument.Replace("\\(", "!?curvel!?");
            argument = argument.Replace("\\|", "!??!");
            argument = argument.Replace("\\{", "!?curll!?");
            argument = argument.Replace("\\\"", "!?double!?");
            argument = argument.Replace("\\'", "!?single!?");
            // A condition exists only when the argument holds both '(' and ')'. Without them the
            // else branch makes the modify apply unconditionally.
            if (argument.Contains("(") && argument.Contains(")"))
            {
                // example:
                // {role:modify=([title],~,'leer','or')}'!!~Blu-ray~DVD-~3D-~camera~SVHS~VHS-~English-~eigen~idee~Frans-~goed~italiaans~latijnso~nederla~nieuws~ondertit~origineel~stereo-~surround-~vlaams-~!!B!!'
                string content = argument.Split('(')[1].Replace(")", "").Replace("debug", "").Replace("notnull", "").Replace("null", "").Replace("anycase", "").Trim();
                // The condition is the text after the first '(', with every ')' and the flags
                // debug, notnull, null and anycase removed. "notnull" is stripped before "null";
                // in the other order a stray "not" would remain and later flip the result. These
                // option keywords end the condition text.
                string[] spl = { "format", "separator", "type", "style", "max", "tags",
                                   "removeduplicates", "target", "scope" };

                // Only the text before the first option keyword is kept. For example, "~'news' max
                // 3" becomes "~'news'". Any of these words inside a compared value also cuts the
                // text at that point.
                content = content.Split(spl, StringSplitOptions.None)[0].Trim();

                // After the flags and options are removed, an empty condition counts as satisfied.
                if (content == "")
                {
                    // Setting matchFound here also skips the whole comparison block below.
                    matchFound = true;
                }

                // From here the condition has the form relation 'value', or 'element' relation
                // 'value'. Either quote kind may delimit a value.
                if (!matchFound)
                {


                    //comparison and compare filtering

                    //element1 and element2
                    //first character and last character should be quote to be process as literal
                    bool value2islitteral = (content.LastIndexOf("'") == content.Length - 1);

                    // First operand: the current value of an element, or empty when its name is
                    // unknown.
                    string element1 = "";
                    string element2 = "";
                    // Raw relation text; it is later searched for operator symbols and the word
                    // "not".
                    string relation = "";

                    // Splitting on both quote kinds yields 3 pieces for one quoted operand and 5
                    // pieces for two. Any other count leaves both operands and the relation empty,
                    // so the default "=" operator compares empty text.
                    string[] res = content.Split(new char[] { '\'', '"' });
                    // Example: "~'news'" splits into "~", "news" and "". The first operand is then
                    // the element named by elementname itself.
                    if (res.Length == 3)
                    {
                        // The element being modified supplies the left side. Its name is
                        // lowercased and trimmed because the ExpandElement keys are lowercase.
                        element1 = ExpandElement(elementname.ToLower().Trim());
                        // ExpandElement returns unknown names unchanged, so returning the same
                        // text means there is no such element. The operand then becomes empty
                        // instead of the name.
                        if (element1 == elementname.ToLower().Trim()) element1 = "";
                        // Whatever text stands before the quoted operand is the relation, spaces
                        // and "not" included.
                        relation = res[0];
                        // compare with other element and expand
                        if (value2islitteral)
                        {
                            // When the condition ends in a single quote, the second operand is
                            // treated as an element name and replaced by its current value. An
                            // unknown name yields an empty string, not the text itself.
                            element2 = ExpandElement(res[1].ToLower().Trim());
                            if (element2 == res[1].ToLower().Trim()) element2 = "";
                        }
                        else
                        {
                            // When the condition ends in a double quote, the second operand is
                            // kept exactly as written, including its case.
                            element2 = res[1];
                        }
                    }

                    // Example: "'title' ~ \"news\"" splits into "", "title", " ~ ", "news" and "".
                    // The left element is named inside the condition.
                    if (res.Length == 5)
                    {
                        // This name is neither lowercased nor trimmed, so it must be written in
                        // lowercase without padding to match a key.
                        element1 = ExpandElement(res[1]);
                        if (element1 == res[1]) element1 = "";
                        // The relation is the text between the two quoted operands.
                        relation = res[2];
                        // compare with other element and expand
                        if (value2islitteral)
                        {
                            // Same lookup as in the single-operand form: a known name gives its
                            // value, an unknown one gives an empty string.
                            element2 = ExpandElement(res[3].ToLower().Trim());
                            if (element2 == res[3].ToLower().Trim()) element2 = "";
                        }
                        else
                        {
                            // A double-quoted right operand remains literal text.
                            element2 = res[3];
                        }
                    }



                    //restore vert chars:
                    element2 = element2.Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t").Replace("!?curver!?", ")").Replace("!?curvel!?", "(");


                    //relation
                    string action = "=";
                    // The checks run from weaker to stronger, so a later match overrides an
                    // earlier one. "~~" contains "~", ">=" contains ">", and "<=" contains "<". A
                    // relation with none of these symbols keeps the default "=".
                    if (relation.Contains("~")) action = "~";
                    if (relation.Contains("~~")) action = "~~";
                    // "==" overrides any tilde found earlier, so "~==" compares as exact equality.
                    if (relation.Contains("==")) action = "==";
                    // A relation containing both ">" and "<" ends up using "<" or "<=", because
                    // those checks come last.
                    if (relation.Contains(">")) action = ">";
                    if (relation.Contains(">=")) action = ">=";
                    if (relation.Contains("<")) action = "<";
                    if (relation.Contains("<=")) action = "<=";

                    // Negation is found by substring, so "not ~" or "not=" both invert whatever
                    // operator is chosen.
                    string notRelation = "";
                    // The word is searched in the relation only, not in the operand values.
                    if (relation.Contains("not")) notRelation = "not";


                    //Match!
                    string[] parts = element1.Split('|');
                    // The left value can hold several alternatives separated by '|'. matchFound is
                    // never reset inside the loop, so the test passes if any alternative matches.
                    // An empty left value still gives one empty item.
                    foreach (string item in parts)
                    {

                        // Each case sets matchFound only on success and never clears it.
                        switch (action)
                        {
                            // "=": both sides are lowercased before a full match, which makes the
                            // comparison case-insensitive.
                            case "=":
                                if (u.Match(item.ToLower(), element2.ToLower(), "full")) matchFound = true;
                                // Debug output is written only when the debug flag is set and the
                                // instance is not Silent. This holds for every case below.
                                if (debug && !Silent)
                                {

                                    u.Log("     evaluation condition:");
                                    // An empty alternative is reported as missing data instead of
                                    // printing a blank line.
                                    if (item != "") { u.Log("     " + item); }
                                    else { u.Log("     Element: has no data"); }
                                    u.Log("     " + action + " (equals) " + element2);
                                    u.Log("     Result = " + matchFound);
                                }
                                break;

                            // "==": like "=", but both sides keep their case.
                            case "==":
                                if (u.Match(item, element2, "full")) matchFound = true;
                                if (debug && !Silent)
                                {

                                    u.Log("     evaluation condition:");
                                    if (item != "") { u.Log("     " + item); }
                                    else { u.Log("     Element: has no data"); }
                                    u.Log("     " + action + " (equals exact) " + element2);
                                    u.Log("     Result = " + matchFound);
                                }
                                break;

                            // "~": both sides are lowercased and u.Match is called in "contains"
                            // mode.
                            case "~":
                                if (u.Match(item.ToLower(), element2.ToLower(), "contains")) matchFound = true;
                                if (debug && !Silent)
                                {

                                    u.Log("     evaluation condition:");
                                    if (item != "") { u.Log("     " + item); }
                                    else { u.Log("     Element: has no data"); }
                                    u.Log("     " + action + " (contains) " + element2);
                                    u.Log("     Result = " + matchFound);
                                }
                                break;

                            // "~~": "contains" mode with case preserved.
                            case "~~":
                                if (u.Match(item, element2, "contains")) matchFound = true;
                                if (debug && !Silent)
                                {

                                    u.Log("     evaluation condition:");
                                    if (item != "") { u.Log("     " + item); }
                                    else { u.Log("     Element: has no data"); }
                                    u.Log("     " + action + " (contains exact) " + element2);
                                    u.Log("     Result = " + matchFound);
                                }
                                break;

                            // ">": both sides go through ConvertToDouble for every alternative,
                            // and the right side is the same each time.
                            case ">":
                                if (ConvertToDouble(item) > ConvertToDouble(element2)) matchFound = true;
                                if (debug && !Silent)
                                {
                                    u.Log("     evaluation condition:");
                                    if (item != "")
                                    {
                                        u.Log("     " + item);
                                        // The converted left value is logged so a numeric
                                        // comparison of text can be checked in the log.
                                        u.Log("     Converted to number: " + ConvertToDouble(item));
                                    }
                                    else
                                    {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + action + " (more than)           " + element2);
                                    // The right-hand operand is logged both as written and as
                                    // converted.
                                    u.Log("     " + action + " (Converted to number) " + ConvertToDouble(element2));
                                    u.Log("     Result = " + matchFound);
                                }
                                break;

                            // ">=": numeric comparison, with equality counting as a match.
                            case ">=":
                                if (ConvertToDouble(item) >= ConvertToDouble(element2)) matchFound = true;
                                if (debug && !Silent)
                                {
                                    u.Log("     evaluation condition:");
                                    if (item != "")
                                    {
                                        u.Log("     " + item);
                                        u.Log("     Converted to number: " + ConvertToDouble(item));
                                    }
                                    else
                                    {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + action + " (more or equal than)  " + element2);
                                    u.Log("     " + action + " (Converted to number) " + ConvertToDouble(element2));
                                    u.Log("     Result = " + matchFound);
                                }
                                break;

                            // "<": numeric comparison. A single-quoted time element such as
                            // index_start can be compared through this path.
                            case "<":
                                if (ConvertToDouble(item) < ConvertToDouble(element2)) matchFound = true;
                                if (debug && !Silent)
                                {
                                    u.Log("     evaluation condition:");
                                    if (item != "")
                                    {
                                        u.Log("     " + item);
                                        u.Log("     Converted to number: " + ConvertToDouble(item));
                                    }
                                    else
                                    {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + action + " (less than)           " + element2);
                                    u.Log("     " + action + " (Converted to number) " + ConvertToDouble(element2));
                                    u.Log("     Result = " + matchFound);
                                }
                                break;

                            // "<=": numeric comparison, with equality counting as a match.
                            case "<=":
                                if (ConvertToDouble(item) <= ConvertToDouble(element2)) matchFound = true;
                                if (debug && !Silent)
                                {
                                    u.Log("     evaluation condition:");
                                    if (item != "")
                                    {
                                        u.Log("     " + item);
                                        u.Log("     Converted to number: " + ConvertToDouble(item));
                                    }
                                    else
                                    {
                                        u.Log("     Element: has no data");
                                    }
                                    u.Log("     " + action + " (less or equal than ) " + element2);
                                    u.Log("     " + action + " (Converted to number) " + ConvertToDouble(element2));
                                    u.Log("     Result = " + matchFound);
                                }
                                break;
                        }
                    }

                    // Negation comes after the loop, so "not" is true only when no alternative
                    // matched. For example, "a|b" with "not =" and 'b' gives false.
                    if (notRelation == "not")
                    {
                        matchFound = !matchFound;
                        // The inverted result is logged so it is not mistaken for the raw
                        // comparison.
                        if (debug && !Silent) u.Log("    'not' condition : Result = " + matchFound);
                    }
                }
            }
            else
            {
                // An argument without parentheses carries no condition, so the modify always
                // applies.
                matchFound = true;
            }

            // The log line appears only when the condition failed and debug output is on.
            if (!matchFound){if (debug && !Silent) u.Log("     Operation modify not applied!");}

            // True means the caller should apply the modify; false means skip it.
            return matchFound;
        }

        /// <summary>
        /// Expand the parameter of a Scrub class
        /// </summary>
        private string ExpandElement(string name)
        {
            // result stays empty unless a case assigns it, and matchfound separates a known empty
            // element from an unknown name.
            string result = "";
            bool matchfound = false;
            // Keys are exact lowercase strings. Compose passes names unchanged, so from there a
            // name in a different case is treated as unknown and returned as text.
            switch (name)
            {
                // Values configured for the channel come from m_channeltoupdate, not from the
                // scraped page.
                case "config_site_id":
                    result = m_channeltoupdate.Site_Id;
                    matchfound = true;
                    break;
                case "config_xmltv_id":
                    result = m_channeltoupdate.Xmltv_Id;
                    matchfound = true;
                    break;
                case "config_display_name":
                    result = m_channeltoupdate.DisplayName;
                    matchfound = true;
                    break;
                case "config_site_channel":
                    result = m_channeltoupdate.SiteChannel;
                    matchfound = true;
                    break;
                // Values saved for the program before the current one, used to compare against the
                // one now being processed.
                case "previous_index_temp_1":
                    result = PreviousIndexTemp_1;
                    matchfound = true;
                    break;
                case "previous_index_temp_2":
                    result = PreviousIndexTemp_2;
                    matchfound = true;
                    break;
                case "previous_index_temp_3":
                    result = PreviousIndexTemp_3;
                    matchfound = true;
                    break;
                case "previous_index_temp_4":
                    result = PreviousIndexTemp_4;
                    matchfound = true;
                    break;
                case "previous_index_temp_5":
                    result = PreviousIndexTemp_5;
                    matchfound = true;
                    break;
                case "previous_index_temp_6":
                    result = PreviousIndexTemp_6;
                    matchfound = true;
                    break;
                // Channel and index page level values of this Scrub instance.
                case "index_showsplit":
                    result = IndexShowsplit;
                    matchfound = true;
                    break;
                case "index_urlshow":
                    result = UrlShow;
                    matchfound = true;
                    break;
                case "index_urlsubdetail":
                    result = IndexUrlSub;
                    matchfound = true;
                    break;
                case "index_urlchannellogo":
                    result = UrlChannelLogo;
                    matchfound = true;
                    break;
                case "index_date":
                    result = Date;
                    matchfound = true;
                    break;
                // Asking for a start or stop time also sets m_istime as a side effect. It is not
                // cleared here, so it stays set for whoever reads it afterwards.
                case "index_start":
                    m_istime = true;
                    result = Start;
                    matchfound = true;
                    break;
                case "index_stop":
                    m_istime = true;
                    result = Stop;
                    matchfound = true;
                    break;
                // Duration is returned without setting m_istime, unlike start and stop.
                case "index_duration":
                    result = Duration;
                    matchfound = true;
                    break;
                // index_ names return the raw values scraped from the index page.
                case "index_title":
                    result = IndexTitle;
                    matchfound = true;
                    break;
                case "index_titleoriginal":
                    result = IndexTitleOriginal;
                    matchfound = true;
                    break;
                case "index_subtitle":
                    result = IndexSubTitle;
                    matchfound = true;
                    break;
                case "index_description":
                    result = IndexDescription;
                    matchfound = true;
                    break;
                case "index_director":
                    result = IndexDirector;
                    matchfound = true;
                    break;
                case "index_actor":
                    result = IndexActor;
                    matchfound = true;
                    break;
                case "index_presenter":
                    result = IndexPresenter;
                    matchfound = true;
                    break;
                case "index_writer":
                    result = IndexWriter;
                    matchfound = true;
                    break;
                case "index_composer":
                    result = IndexComposer;
                    matchfound = true;
                    break;
                case "index_commentator":
                    result = IndexCommentator;
                    matchfound = true;
                    break;
                case "index_producer":
                    result = IndexProducer;
                    matchfound = true;
                    break;
                case "index_rating":
                    result = IndexRating;
                    matchfound = true;
                    break;
                case "index_ratingicon":
                    result = IndexRatingIcon;
                    matchfound = true;
                    break;
                case "index_category":
                    result = IndexCategory;
                    matchfound = true;
                    break;
                case "index_productiondate":
                    result = IndexProductionDate;
                    matchfound = true;
                    break;
                case "index_starrating":
                    result = IndexStarRating;
                    matchfound = true;
                    break;
                case "index_episode":
                    result = IndexEpisodeNum;
                    matchfound = true;
                    break;
                case "index_showicon":
                    result = IndexShowIcon;
                    matchfound = true;
                    break;
                case "index_videoaspect":
                    result = IndexVideoAspect;
                    matchfound = true;
                    break;
                case "index_videoquality":
                    result = IndexVideoQuality;
                    matchfound = true;
                    break;
                case "index_subtitles":
                    result = IndexSubtitles;
                    matchfound = true;
                    break;
                case "index_premiere":
                    result = IndexPremiere;
                    matchfound = true;
                    break;
                case "index_previousshown":
                    result = IndexPreviousShown;
                    matchfound = true;
                    break;
                // Free temp slots filled from the index page.
                case "index_temp_1":
                    result = IndexTemp_1;
                    matchfound = true;
                    break;
                case "index_temp_2":
                    result = IndexTemp_2;
                    matchfound = true;
                    break;
                case "index_temp_3":
                    result = IndexTemp_3;
                    matchfound = true;
                    break;
                case "index_temp_4":
                    result = IndexTemp_4;
                    matchfound = true;
                    break;
                case "index_temp_5":
                    result = IndexTemp_5;
                    matchfound = true;
                    break;
                case "index_temp_6":
                    result = IndexTemp_6;
                    matchfound = true;
                    break;
                // Site id and channel as found on the index page, separate from the config_ values
                // above.
                case "index_site_id":
                    result = IndexSiteId;
                    matchfound = true;
                    break;
                case "index_site_channel":
                    result = IndexSiteChannel;
                    matchfound = true;
                    break;
                case "index_variable_element":
                    result = IndexVariableElement;
                    matchfound = true;
                    break;
                // Address of the index page currently used for the channel.
                case "url_index":
                    result = UrlIndex;
                    matchfound = true;
                    break;
                // Timing of the preceding program.
                case "previous_start":
                    result = PreviousStart;
                    matchfound = true;
                    break;
                case "previous_stop":
                    result = PreviousStop;
                    matchfound = true;
                    break;
                case "previous_duration":
                    result = PreviousDuration;
                    matchfound = true;
            break;
                // Temp slots saved from the previous program.
                case "previous_temp_1":
                    result = PreviousTemp_1;
                    matchfound = true;
                    break;
                case "previous_temp_2":
                    result = PreviousTemp_2;
                    matchfound = true;
                    break;
                case "previous_temp_3":
                    result = PreviousTemp_3;
                    matchfound = true;
                    break;
                case "previous_temp_4":
                    result = PreviousTemp_4;
                    matchfound = true;
                    break;
                case "previous_temp_5":
                    result = PreviousTemp_5;
                    matchfound = true;
                    break;
                case "previous_temp_6":
                    result = PreviousTemp_6;
                    matchfound = true;
                    break;
                case "previous_detail_temp_1":
                    result = PreviousTemp_1;
                    matchfound = true;
                    break;
                case "previous_detail_temp_2":
                    result = PreviousTemp_2;
                    matchfound = true;
                    break;
                case "previous_detail_temp_3":
                    result = PreviousTemp_3;
                    matchfound = true;
                    break;
                case "previous_detail_temp_4":
                    result = PreviousTemp_4;
                    matchfound = true;
                    break;
                case "previous_detail_temp_5":
                    result = PreviousTemp_5;
                    matchfound = true;
                    break;
                case "previous_detail_temp_6":
                    result = PreviousTemp_6;
                    matchfound = true;
                    break;
                // Unprefixed "stop" and "duration" return the alternative fields, not the
                // index_stop and index_duration values. "stop" also sets m_istime.
                case "stop":
                    m_istime = true;
                    result = StopAlternative;
                    matchfound = true;
                    break;
                case "duration":
                    result = DurationAlternative;
                    matchfound = true;
                    break;
                // Address of the detail page for the current program.
                case "urlsubdetail":
                    result = UrlSub;
                    matchfound = true;
                    break;
                // Unprefixed names return the composed field values, as opposed to the raw index_
                // or subdetail_ values.
                case "title":
                    result = Title;
                    matchfound = true;
                    break;
                case "titleoriginal":
                    result = TitleOriginal;
                    matchfound = true;
                    break;
                case "subtitle":
                    result = SubTitle;
                    matchfound = true;
                    break;
                case "description":
                    result = Description;
                    matchfound = true;
                    break;
                case "director":
                    result = Director;
                    matchfound = true;
                    break;
                case "actor":
                    result = Actor;
                    matchfound = true;
                    break;
                case "presenter":
                    result = Presenter;
                    matchfound = true;
                    break;
                case "writer":
                    result = Writer;
                    matchfound = true;
                    break;
                case "composer":
                    result = Composer;
                    matchfound = true;
                    break;
                case "commentator":
                    result = Commentator;
                    matchfound = true;
                    break;
                case "producer":
                    result = Producer;
                    matchfound = true;
                    break;
                case "rating":
                    result = Rating;
                    matchfound = true;
                    break;
                case "ratingicon":
                    result = RatingIcon;
                    matchfound = true;
                    break;
                case "category":
                    result = Category;
                    matchfound = true;
                    break;
                case "productiondate":
                    result = ProductionDate;
                    matchfound = true;
                    break;
                case "starrating":
                    result = StarRating;
                    matchfound = true;
                    break;
                case "episode":
                    result = EpisodeNum;
                    matchfound = true;
                    break;
                case "showicon":
                    result = ShowIcon;
                    matchfound = true;
                    break;
                case "videoaspect":
                    result = VideoAspect;
                    matchfound = true;
                    break;
                case "videoquality":
                    result = VideoQuality;
                    matchfound = true;
                    break;
                case "subtitles":
                    result = Subtitles;
                    matchfound = true;
                    break;
                case "premiere":
                    result = Premiere;
                    matchfound = true;
                    break;
                case "previousshown":
                    result = PreviousShown;
                    matchfound = true;
                    break;
                // Unprefixed temp slots hold working values, separate from index_temp_ and
                // subdetail_temp_.
                case "temp_1":
                    result = Temp_1;
                    matchfound = true;
                    break;
                case "temp_2":
                    result = Temp_2;
                    matchfound = true;
                    break;
                case "temp_3":
                    result = Temp_3;
                    matchfound = true;
                    break;
                case "temp_4":
                    result = Temp_4;
                    matchfound = true;
                    break;
                case "temp_5":
                    result = Temp_5;
                    matchfound = true;
                    break;
                case "temp_6":
                    result = Temp_6;
                    matchfound = true;
                    break;
                // subdetail_ names return the values scraped from the detail page.
                case "subdetail_title":
                    result = SubdetailTitle;
                    matchfound = true;
                    break;
                case "subdetail_subtitle":
                    result = SubdetailSubTitle;
                    matchfound = true;
                    break;
                case "subdetail_description":
                    result = SubdetailDescription;
                    matchfound = true;
                    break;
                case "subdetail_director":
                    result = SubdetailDirector;
                    matchfound = true;
                    break;
                case "subdetail_actor":
                    result = SubdetailActor;
                    matchfound = true;
                    break;
                case "subdetail_presenter":
                    result = SubdetailPresenter;
                    matchfound = true;
                    break;
                case "subdetail_writer":
                    result = SubdetailWriter;
                    matchfound = true;
                    break;
                case "subdetail_composer":
                    result = SubdetailComposer;
                    matchfound = true;
                    break;
                case "subdetail_commentator":
                    result = SubdetailCommentator;
                    matchfound = true;
                    break;
                case "subdetail_producer":
                    result = SubdetailProducer;
                    matchfound = true;
                    break;
                case "subdetail_rating":
                    result = SubdetailRating;
                    matchfound = true;
                    break;
                case "subdetail_ratingicon":
                    result = SubdetailRatingIcon;
                    matchfound = true;
                    break;
                case "subdetail_category":
                    result = SubdetailCategory;
                    matchfound = true;
                    break;
                case "subdetail_productiondate":
                    result = SubdetailProductionDate;
                    matchfound = true;
                    break;
                case "subdetail_starrating":
                    result = SubdetailStarRating;
                    matchfound = true;
                    break;
                case "subdetail_episode":
                    result = SubdetailEpisodeNum;
                    matchfound = true;
                    break;
                case "subdetail_showicon":
                    result = SubdetailShowIcon;
                    matchfound = true;
                    break;
                case "subdetail_videoaspect":
                    result = SubdetailVideoAspect;
                    matchfound = true;
                    break;
                case "subdetail_videoquality":
                    result = SubdetailVideoQuality;
                    matchfound = true;
                    break;
                case "subdetail_subtitles":
                    result = SubdetailSubtitles;
                    matchfound = true;
                    break;
                case "subdetail_premiere":
                    result = SubdetailPremiere;
                    matchfound = true;
                    break;
                case "subdetail_previousshown":
                    result = SubdetailPreviousShown;
                    matchfound = true;
                    break;
                // Free temp slots filled from the detail page.
                case "subdetail_temp_1":
                    result = SubdetailTemp_1;
                    matchfound = true;
                    break;
                case "subdetail_temp_2":
                    result = SubdetailTemp_2;
                    matchfound = true;
                    break;
                case "subdetail_temp_3":
                    result = SubdetailTemp_3;
                    matchfound = true;
                    break;
                case "subdetail_temp_4":
                    result = SubdetailTemp_4;
                    matchfound = true;
                    break;
                case "subdetail_temp_5":
                    result = SubdetailTemp_5;
                    matchfound = true;
                    break;
                case "subdetail_temp_6":
                    result = SubdetailTemp_6;
                    matchfound = true;
                    break;
                // Detail page temp values kept from the previous program.
                case "previous_subdetail_temp_1":
                    result = PreviousSubdetailTemp_1;
                    matchfound = true;
                    break;
                case "previous_subdetail_temp_2":
                    result = PreviousSubdetailTemp_2;
                    matchfound = true;
                    break;
                case "previous_subdetail_temp_3":
                    result = PreviousSubdetailTemp_3;
                    matchfound = true;
                    break;
                case "previous_subdetail_temp_4":
                    result = PreviousSubdetailTemp_4;
                    matchfound = true;
                    break;
                case "previous_subdetail_temp_5":
                    result = PreviousSubdetailTemp_5;
                    matchfound = true;
                    break;
                case "previous_subdetail_temp_6":
                    result = PreviousSubdetailTemp_6;
                    matchfound = true;
                    break;
                // Key used to order program entries in the output.
                case "sort_by":
                    result = Sort_By;
                    matchfound = true;
                    break;
                // x_ names read from the PostProcess.mdbscrub object.
                case "x_title":
                    result = PostProcess.mdbscrub.XTitle;
                    matchfound = true;
                    break;
                case "x_subtitle":
                    result = PostProcess.mdbscrub.XSubTitle;
                    matchfound = true;
                    break;
                case "x_productiondate":
                    result = PostProcess.mdbscrub.XProductionDate;
                    matchfound = true;
                    break;
                case "x_actor":
                    result = PostProcess.mdbscrub.XActor;
                    matchfound = true;
                    break;
                case "x_director":
                    result = PostProcess.mdbscrub.XDirector;
                    matchfound = true;
                    break;
                // Addresses held by PostProcess.mdbscrub for its search and its numbered pages.
                case "url_primarysearch":
                    result = PostProcess.mdbscrub.UrlPrimary;
                    matchfound = true;
                    break;
                case "url_mdb_p1":
                    result = PostProcess.mdbscrub.UrlP1;
                    matchfound = true;
                    break;
                case "url_mdb_p2":
                    result = PostProcess.mdbscrub.UrlP2;
                    matchfound = true;
                    break;
                case "url_mdb_p3":
                    result = PostProcess.mdbscrub.UrlP3;
                    matchfound = true;
                    break;
                case "url_mdb_p4":
                    result = PostProcess.mdbscrub.UrlP4;
                    matchfound = true;
                    break;
                case "url_mdb_p5":
                    result = PostProcess.mdbscrub.UrlP5;
                    matchfound = true;
                    break;
                case "url_mdb_p6":
                    result = PostProcess.mdbscrub.UrlP6;
                    matchfound = true;
                    break;
                // Show id and the variable element held by PostProcess.mdbscrub.
                case "show_id":
                    result = PostProcess.mdbscrub.ShowId;
                    matchfound = true;
                    break;
                case "mdb_variable_element":
                    result = PostProcess.mdbscrub.MdbVariableElement;
                    matchfound = true;
                    break;
                // mdb_ names return values held by PostProcess.mdbscrub.
                case "mdb_title":
                    result = PostProcess.mdbscrub.MdbTitle;
                    matchfound = true;
                    break;
                case "mdb_subtitle":
                    result = PostProcess.mdbscrub.MdbSubTitle;
                    matchfound = true;
                    break;
                case "mdb_productiondate":
                    result = PostProcess.mdbscrub.MdbProductionDate;
                    matchfound = true;
                    break;
                case "mdb_actor":
                    result = PostProcess.mdbscrub.MdbActor;
                    matchfound = true;
                    break;
                case "mdb_director":
                    result = PostProcess.mdbscrub.MdbDirector;
                    matchfound = true;
                    break;
                case "mdb_starrating":
                    result = PostProcess.mdbscrub.MdbStarrating;
                    matchfound = true;
                    break;
                case "mdb_starratingvotes":
                    result = PostProcess.mdbscrub.MdbStarratingVotes;
                    matchfound = true;
                    break;
                case "mdb_commentsummary":
                    result = PostProcess.mdbscrub.MdbCommentSummary;
                    matchfound = true;
                    break;
                case "mdb_review":
                    result = PostProcess.mdbscrub.MdbReview;
                    matchfound = true;
                    break;
                case "mdb_plot":
                    result = PostProcess.mdbscrub.MdbPlot;
                    matchfound = true;
                    break;
                case "mdb_description":
                    result = PostProcess.mdbscrub.MdbDescription;
                    matchfound = true;
                    break;
                case "mdb_showicon":
                    result = PostProcess.mdbscrub.MdbShowicon;
                    matchfound = true;
                    break;
                // Free temp slots of PostProcess.mdbscrub.
                case "mdb_temp_1":
                    result = PostProcess.mdbscrub.MdbTemp_1;
                    matchfound = true;
                    break;
                case "mdb_temp_2":
                    result = PostProcess.mdbscrub.MdbTemp_2;
                    matchfound = true;
                    break;
                case "mdb_temp_3":
                    result = PostProcess.mdbscrub.MdbTemp_3;
                    matchfound = true;
                    break;
                case "mdb_temp_4":
                    result = PostProcess.mdbscrub.MdbTemp_4;
                    matchfound = true;
                    break;
                case "mdb_temp_5":
                    result = PostProcess.mdbscrub.MdbTemp_5;
                    matchfound = true;
                    break;
                case "mdb_temp_6":
                    result = PostProcess.mdbscrub.MdbTemp_6;
                    matchfound = true;
                    break;
                // The current local time as a DateTime tick count, in 100-nanosecond units. One
                // hour is 36,000,000,000 ticks, so two such values can be compared as numbers.
                case "now":
                    DateTime dtnow = DateTime.Now;
                    Int64 localtimeasbinary = dtnow.Ticks;
                    result = localtimeasbinary.ToString();
                    matchfound = true;
                    break;
                // The date of the page address in use, also as a tick count string.
                case "urldate":
                    DateTime urldt = ChannelToUpdate.ActualUrlDate;
                    Int64 urltimeasbinary = urldt.Ticks;
                    result = urltimeasbinary.ToString();
                    matchfound = true;
                    break;
                // The show date of the channel, as a tick count string like "now".
                case "showdate":
                    Int64 showdatetimeasbinary = ChannelToUpdate.ShowDate.Ticks;
                    result = showdatetimeasbinary.ToString();
                    matchfound = true;
                    break;
            } 
            //unknown names are returned as they are
            if ((result == "") && !matchfound) result = name;

            // Known names return their value, even when it is empty. Unknown names come back as
            // the text that was passed in.
            return result;
        }

        /// <summary>
        /// Builds text from a pattern whose single-quoted pieces are element names, and returns the
        /// pattern with only escapes replaced when it has no quote. addenter marks a first piece
        /// that was expanded.
        /// </summary>
        public  string Compose(string s, bool addenter)
        {
            // Written backslash-n and backslash-t sequences, two characters each, become markers.
            // This keeps them intact while the pattern is split.
            s = s.Replace(@"\n", "!?line!?");
            s = s.Replace(@"\t", "!?tab!?");

            // Without a single quote the text is returned as is; the line and tab markers are not
            // converted back here.
            if (s.Contains("'"))
            {
                // An escaped quote is hidden first so it does not break the pattern into pieces.
                s = s.Replace(@"\'", "!?single!?");
                // Example: "'title' - 'subtitle'" gives "title", " - " and "subtitle". Empty
                // entries are dropped, so two adjacent quotes add nothing.
                string[] parts = s.Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);
                // s is rebuilt from the processed pieces.
                s = "";
                for (int i = 0; i < parts.Length; i++)
                {
                    // The raw piece is kept to detect brace syntax and to test later whether
                    // expansion changed anything.
                    string fullmatch = parts[i];
                    // Every piece goes through ExpandElement, inside or outside quotes. Text that
                    // equals an element name, such as a bare " - " versus "title", is replaced,
                    // while other text passes through unchanged.
                    parts[i] = ExpandElement(fullmatch);

                    //restore braces but then string processing is not possible.
                    if ((fullmatch.Contains("{")) && (fullmatch.Contains("}")))
                    {
                        // Escaped braces mark literal text: the backslashes are removed and the
                        // result replaces any expansion.
                        if ((fullmatch.Contains(@"\{")) && (fullmatch.Contains(@"\}")))
                        {
                            // This removes every backslash in the piece, not only those before the
                            // braces.
                            parts[i] = fullmatch.Replace(@"\", "");
                        }
                        else
                        {
                            {
                                // The text from the second character up to the first '}' is used,
                                // so the piece is expected to start with '{'. For "{a|b}" this
                                // gives "a|b", with hidden quotes restored.
                                string sub = (fullmatch.Replace("!?single!?", "'").Split('}')[0]).Substring(1);
                                // The bar-separated names go to GetElements together with the
                                // current Page.
                                string[] split = sub.Split('|');
                                // The GetElements result replaces the expanded value for this
                                // piece.
                                parts[i] = GetElements( Page, split, false);
                            }
                        }
                    }

                    // Only the first piece can get the ">>" marker.
                    if (i == 0)
                    {
                        // The marker is added only when addenter is set and the first piece was
                        // changed, by expansion or by brace handling.
                        if (addenter == true && fullmatch != parts[0])
                        {
                            // For example, "'title'" with Title "News" and addenter set gives
                            // "News>>", plus a trailing space because there is only one piece.
                            parts[0] = parts[0] + ">>";
                            // With a single piece the marker is followed by a space; with more
                            // pieces, the next piece follows it directly.
                            if (parts.Length == 1) parts[0] = parts[0] + " ";
                        }
                    }
                    // Pieces are joined with no separator; any spacing must sit in the literal
                    // pieces.
                    s += parts[i];
                }
            }
            // Markers for quotes, lines and tabs are left in the returned text.
            return s;
        }
    }
}
