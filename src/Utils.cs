/*
 * Shared helpers for the program: parsing XMLTV time strings, cleaning text for XML, scoring how
 * well two person names or two programme titles match, removing duplicates with those scores, gzip
 * decompression, percent-decoding and appending to a UTF-8 log file. An instance carries state.
 * The constructors set the logging switch and log path that both Log overloads use, and
 * recordTimePerUpdate fills the timing counters that the channel form of Log reports. The name and
 * title matchers feed RemoveDuplicates, which picks one of them by its mode string. Three of the
 * four matchers strip diacritics and lowercase both strings before scoring; NameMatch compares
 * case-sensitively.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Web;

namespace LorveTro
{
    internal partial class Utils
    {
        /// <summary>
        /// Wraps an enumerable so that a caller walks a copy of it rather than the source
        /// collection itself.
        /// </summary>
        public class Isolator : IEnumerable
        {
            private IEnumerable inner;

            public Isolator(IEnumerable enumerable)
            {
                inner = enumerable;
            }

            /// <summary>
            /// Each call copies every current item of the wrapped enumerable into a new ArrayList
            /// and enumerates that copy. The source can therefore be changed during the loop
            /// without breaking the enumerator, and the loop sees the items as they were when it
            /// started.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                ArrayList list = new ArrayList();
                foreach (object o in inner)
                {
                    list.Add(o);
                }
                return list.GetEnumerator();
            }
        }

        /// <summary>
        /// Gates every write in both Log overloads. The constructors set it, the Logging property
        /// sets it, and RemoveElements switches it on when debug is true.
        /// </summary>
        private bool m_logging = false;
        public bool Logging
        {
            get
            {
                return m_logging;
            }
            set
            {
                m_logging = value;
            }
        }

        private string xmlfile;
        /// <summary>
        /// Set by the two constructors that take arguments; the parameterless constructor leaves it
        /// unset.
        /// </summary>
        private string logfile;

        public Utils()
        {
        }

        /// <summary>
        /// Copies the logging switch and paths from the configuration. forcelogging can only turn
        /// logging on, never off.
        /// </summary>
        public Utils( Config config, bool forcelogging )
        {
            m_logging = config.Logging;
            if( forcelogging ) m_logging = true;
            xmlfile = config.XmltvFile;
            // The log path is built by plain concatenation, so ConfigIniLogPath must already end
            // with a directory separator or be empty.
            logfile = config.ConfigIniLogPath + "LorveTro++.log.txt";
        }

        /// <summary>
        /// Turns logging on and writes it to the given file; no XMLTV file is set.
        /// </summary>
        public Utils( string file )
        {
            m_logging = true;
            logfile = file;
        }

        /// <summary>
        /// True when the last six characters of s, lowercased, equal match; strings shorter than
        /// six characters give false. Since only the lowercased tail is compared, match must be six
        /// lowercase characters for a hit, e.g. "config_FooBar" with "foobar" is true.
        /// </summary>
        public bool Contains( string s, string match ) // result if matching site is used. Argument s is the total configuration string with all keywords template ...
        {
            if( ( s.Length > 5 ) && ( s.Substring( s.Length - 6 ).ToLower() == match ) ) return true;
            return false;
        }

        // convert to standard time (GMT/UTC) + fetch offsetstring, see eg toXMLTVstring()
        // strings should conform to "YYYYMMDDHHmmss +0000";
        // the last 5 char should be ignored
        public DateTime ConvertToTime( string strXmltvTime, bool NoOffset )
        {
            string strOffset;
            string strOffsetSign;
            TimeZone MyZone = TimeZone.CurrentTimeZone;

            TimeSpan offsetTime;
            TimeSpan localOffset;

            TimeSpan CorrectedOffset;

            if( !NoOffset ) // if Noffset in initfile is true ignore original offset
            {
                // Parses the trailing "+HHMM"/"-HHMM" into a TimeSpan: "+0100" becomes "+0100:00",
                // then "+01:00:00", and dropping the sign leaves "01:00:00", which is one hour.
                // The sign is kept separately, because the parsed span is always non-negative.
                strOffset = strXmltvTime.Substring( strXmltvTime.Length - 5, 5 );
                strOffsetSign = strOffset.Substring( 0, 1 );
                strOffset = strOffset.Insert( 5, ":00" );
                strOffset = strOffset.Insert( 3, ":" );
                strOffset = strOffset.Substring( 1, 8 );

                offsetTime = TimeSpan.Parse( strOffset );
                // The local offset is taken for the show's own date, so shows on the other side of
                // a daylight-saving change get the offset in force then.
                localOffset = MyZone.GetUtcOffset( DateTime.ParseExact( strXmltvTime.Substring( 0, 12 ), "yyyyMMddHHmm", Program.CultureInside ) );

                // Moves the time from the source offset to the machine's offset. At +0100 with a
                // local offset of +0200, the correction is +1h, so 18:30 becomes 19:30. At -0500
                // with local +0100, the next branch adds instead: 1h + 5h = 6h, so 18:30 becomes
                // 00:30 of the next day.
                CorrectedOffset = localOffset - offsetTime; // correct +0100 offset to GMT (reverses plusminussign)
                if( strOffsetSign == "-" )
                {
                    CorrectedOffset = localOffset + offsetTime;
                }
            }
            else
            {
                // With NoOffset the time is returned as written, whatever offset the string
                // carries, and the offset part is never read.
                CorrectedOffset = TimeSpan.FromHours( 0.0 );
            }

            // Keeps only the first twelve characters, so seconds are dropped, and rewrites
            // "YYYYMMDDHHmm" as "YYYY-MM-DDTHH:mm" by inserting from the right, so the earlier
            // indexes still point at the right places.
            strXmltvTime = strXmltvTime.Substring( 0, 12 );
            strXmltvTime = strXmltvTime.Insert( 10, ":" );
            strXmltvTime = strXmltvTime.Insert( 8, "T" );
            strXmltvTime = strXmltvTime.Insert( 6, "-" );
            strXmltvTime = strXmltvTime.Insert( 4, "-" );

            // The parsed time has no zone attached; adding the correction gives the show's time on
            // the local clock.
            return (DateTime.Parse( strXmltvTime, Program.CultureInside ) + CorrectedOffset);
        }

        /// <summary>
        /// Makes an XML-safe name from a channel id: every character that is not allowed inside an
        /// XML NCName becomes '_', e.g. "ab cd" gives "ab_cd". A leading digit gets a '_' prefix,
        /// e.g. "3ab.de" gives "_3ab.de". Only a digit (Char.IsNumber) triggers the prefix.
        /// </summary>
        public string XmlName( string xmltv_id )
        {
            char[] ca_xmltv_id = xmltv_id.ToCharArray();
            string s = "";
            int k = 0;
            foreach( char c in ca_xmltv_id )
            {
                if( !XmlConvert.IsNCNameChar( c ) ) ca_xmltv_id[k] = '_';
                if( k == 0 )
                {
                    if( Char.IsNumber( c ) ) s = "_";
                }
                s = s + ca_xmltv_id[k];
                k++;
            }

            return s;
        }

        /// <summary>
        /// Strips from a credit every space- or no-break-space-separated word that contains a
        /// bracket or parses as a number. For example, "Abc Def (1950)" loses "(1950)" and, after
        /// trimming, gives "Abc Def". Number parsing follows the current culture.
        /// </summary>
        public string RemoveNoNameComponents( string credit )
        {
            double d;
            string name = credit;
            string [] words = name.Split( new char [] { ' ', '\u00A0' } );
            foreach( string s in words )
            {
                if( ( s.Contains( "(" ) ) | ( s.Contains( ")" ) ) | ( s.Contains( "[" ) ) | ( s.Contains( "]" ) ) | ( s.Contains( "{" ) ) |
                    ( s.Contains( "}" ) ) | ( double.TryParse( s, out d ) ) )
                {
                    // Replace removes every occurrence of the word in the whole string, so the
                    // same text inside another word is cut out too. Removed words leave their
                    // surrounding spaces; only the ends are trimmed.
                    name = name.Replace( s, "" );
                }
            }
            return name.Trim();
        }

        /// <summary>
        /// Drops the '|'-separated parts whose zero-based positions appear in indices and joins the
        /// rest with '|'. For example, "a|b|c|d" with {0,1,3} gives "c". Indices beyond the parts
        /// are ignored, and an empty input is returned unchanged.
        /// </summary>
        public string RemoveElements( string multielement, int[] indices, bool debug ) // to be used for the XMLTV elements catagory, episodenum and star-rating, eg [0-1,3]
        {
            if( debug )
            {
                // Debug output goes through Log, so logging is switched on for this instance and
                // stays on after the call.
                m_logging = true;
                Log( "       Element before the operation:" );
                Log( multielement );
            }

            if( multielement != "" )
            {
                string[] s_elements = multielement.Split( new char[] { '|' } );
                multielement = "";
                for( int i = 0; i < s_elements.Length; i++ )
                {
                    bool save = false;
                    foreach( int j in indices )
                    {
                        if( j == i ) save = true;
                    }
                    if( !save ) multielement = multielement + s_elements[i] + "|";
                }

                // Each kept part was added with a trailing '|', and this removes the last one.
                return multielement.Substring( 0, multielement.Length - 1 );
            }
            else return multielement;
        }

        /// <summary>
        /// Wildcard match, case-insensitive: '*' matches any run of characters and '?' matches one
        /// character. Text inside [ ] is taken literally, so "[?]" matches a real question mark.
        /// With mode "contains", the pattern may match anywhere in str; with any other mode, it
        /// must match the whole string.
        /// </summary>
        public bool Match( string str, string wildcard, string mode )
        {
            // Splitting on the brackets puts bracketed text at the odd indexes. There '*' and '?'
            // are swapped for placeholder tokens, so they no longer act as wildcards, and the
            // brackets disappear when the pieces are joined.
            string[] sa_wilds = wildcard.Split( new char[] { '[', ']' } );
            wildcard = "";
            for( int i = 1; i < sa_wilds.Length; i += 2 )
                sa_wilds[i] = sa_wilds[i].Replace( "*", "#|#|#" ).Replace( "?", "|#|#|" );
            foreach( string s in sa_wilds ) wildcard += s;
            // The same placeholder swap is made in str, so a literal '*' or '?' in the text lines
            // up with a bracketed one in the pattern. For example, "What[?]" becomes "What|#|#|",
            // which matches "What?" after the swap.
            str = str.Replace( "*", "#|#|#" ).Replace( "?", "|#|#|" );

            if( mode == "contains" ) wildcard = "*" + wildcard + "*";

            // Collapses runs of '*' into one; they match the same set of strings, and this keeps
            // the regex short.
            do
            {
                wildcard = wildcard.Replace( "**", "*" );
            } while( wildcard.Contains( "**" ) );

            // Regex.Escape makes everything literal, and then only the escaped '*' and '?' are
            // turned back into ".*" and ".". The placeholder tokens stay literal. Singleline lets
            // '.' match line breaks too.
            return new Regex( "^" + Regex.Escape( wildcard ).
                Replace( "\\*", ".*" ).
                Replace( "\\?", "." ) + "$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline ).IsMatch( str );
        }

        // This function will return a % value to indicate the probabilty that X_Name is a match of I_Name
        public float NameMatchLev( string X_Name, string I_Name )
        {
            // Exact equality is checked before any normalisation, so names that differ only in
            // case or accents go on to the distance scoring.
            if( X_Name == "" || I_Name == "" ) return 0;
            if( X_Name == I_Name ) return 100;
            X_Name = RemoveDiacritics( X_Name ).Replace( @"""", "" ).ToLower();
            I_Name = RemoveDiacritics( I_Name ).Replace( @"""", "" ).ToLower();
            // Entire string
            int levenshteinDistance = LevenshteinDistance.Compute( X_Name, I_Name );
            int maxLength = X_Name.Length;
            if( I_Name.Length > maxLength ) maxLength = I_Name.Length;
            // Similarity as a percentage of the longer length. For "abc defg" against "abd defg",
            // the distance is 1 over a length of 8, which gives 87.5. The last words are equal and
            // score 100, so the mean returned is 93.75.
            float levPercA = (1.0f - (float)levenshteinDistance / maxLength) * 100;
            // only last name...
            string last1 = X_Name.Substring( X_Name.LastIndexOf( " " ) + 1 );
            string last2 = I_Name.Substring( I_Name.LastIndexOf( " " ) + 1 );
            levenshteinDistance = LevenshteinDistance.Compute( last1, last2 );
            maxLength = last1.Length;
            if( last2.Length > maxLength ) maxLength = last2.Length;
            // If both names end with a space both last words are empty and score 0.
            float levPercL = maxLength == 0 ? 0 : (1.0f - (float)levenshteinDistance / maxLength) * 100;
            // calculate mean match
            return (levPercA + levPercL) / 2;
        }

        // This is an equal last word function
        public float NameMatch( string X_Name, string I_Name )
        {
            // Scores only the last word of each name by comparing characters at equal positions,
            // case-sensitively, after removing quotes and diacritics. Identical full strings score
            // 100.
            float chance = 0;

            if( X_Name != I_Name )
            {
                X_Name = RemoveDiacritics( X_Name.Substring( X_Name.LastIndexOf( " " ) + 1 ).Replace( @"""", "" ) );
                I_Name = RemoveDiacritics( I_Name.Substring( I_Name.LastIndexOf( " " ) + 1 ).Replace( @"""", "" ) );
                char[] ca_X_Name = X_Name.ToCharArray();
                char[] ca_I_Name = I_Name.ToCharArray();
                int match = 0;
                if( ca_X_Name.Length >= ca_I_Name.Length )
                {
                    for( int i = 0; i < ca_I_Name.Length; i++ )
                    {
                        // Characters are compared position by position from the start, so one
                        // inserted letter misaligns everything after it.
                        if( ca_X_Name[i] == ca_I_Name[i] ) match++;
                    }
                    // Two empty last words, of names that end with a space, score 0.
                    if( ca_X_Name.Length > 0 ) chance = ( 100 * match ) / ca_X_Name.Length;
                }
                else
                {
                    for( int i = 0; i < ca_X_Name.Length; i++ )
                    {
                        if( ca_X_Name[i] == ca_I_Name[i] ) match++;
                    }
                    // The division is on integers and truncates before the result is stored as a
                    // float. "Abcde" against "Abxde" gives 400/5 = 80, and "Abcde" against
                    // "Abcdefgh" gives 500/8 = 62.
                    chance = ( 100 * match ) / ca_I_Name.Length;
                }
            }

            else chance = 100;

            return chance;
        }

        /// <summary>
        /// The parts of a title split by ; or :, trimmed; the whole title when it has no parts.
        /// </summary>
        public List<string> SplitTitles( string title )
        {
            List<string> parts = new List<string>();
            foreach( string part in title.Split( new char[] { ';', ':' } ) )
            {
                if( part.Trim() != "" ) parts.Add( part.Trim() );
            }
            // When every part is blank, e.g. for ";" or "", the original title is returned as the
            // single element, untrimmed.
            if( parts.Count == 0 ) parts.Add( title );
            return parts;
        }

        /// <summary>
        /// True when word, lowercase, is the number written out in English or Dutch, or in Roman
        /// numerals, e.g. "three", "drie" or "iii" for 3.
        /// </summary>
        public bool WordIsNumber( string word, int number )
        {
            string[][] names = {
                new string[] { "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve" },
                new string[] { "een", "twee", "drie", "vier", "vijf", "zes", "zeven", "acht", "negen", "tien", "elf", "twaalf" },
                new string[] { "i", "ii", "iii", "iv", "v", "vi", "vii", "viii", "ix", "x", "xi", "xii" } };
            // Numbers outside 1 to 12 have no written form in the tables and give false before any
            // index is used.
            if( number < 1 || number > 12 ) return false;
            foreach( string[] language in names )
            {
                if( language[number - 1] == word.ToLower() ) return true;
            }
            return false;
        }

        /// <summary>
        /// Scores two titles by word overlap after normalising both. Differing trailing episode
        /// numbers (below 13) give 0 for the whole call. A title cut short by "..." or by having
        /// fewer words is compared only over the shorter length. The best score over all subtitle
        /// pairs is returned.
        /// </summary>
        public float TitleMatch( string X_Title, string I_Title )
        {
            float chance = 0;

            // Quotes, commas, colons, semicolons and brackets are removed from both titles before
            // they are split or compared.
            I_Title = I_Title.Replace( "\'", "" ).Replace( ",", "" ).Replace( ";", "" ).Replace( ":", "" ).Replace( "(", "" ).Replace( ")", "" ).Replace( "[", "" ).Replace( "]", "" ).Replace( "{", "" ).Replace( "}", "" );
            X_Title = X_Title.Replace( "\'", "" ).Replace( ",", "" ).Replace( ";", "" ).Replace( ":", "" ).Replace( "(", "" ).Replace( ")", "" ).Replace( "[", "" ).Replace( "]", "" ).Replace( "{", "" ).Replace( "}", "" );
            // split titles by ; or : into subtitles
            foreach( string subtitlex in SplitTitles( X_Title ) )
            {
                X_Title = subtitlex;
                foreach( string subtitle in SplitTitles( I_Title ) )
                {
                    X_Title = subtitlex;
                    I_Title = subtitle.Trim();
                    I_Title = RemoveDiacritics( I_Title ).ToLower();
                    X_Title = RemoveDiacritics( X_Title ).ToLower();

                    // remove double points e.g. Casino Royale live h.../...24 uur
                    char[] chars = X_Title.ToLower().ToCharArray();
                    X_Title = "";
                    for( int i = 0; i < chars.Length; i++ )
                    {
                        char previous = ' ';
                        char current = chars[i];
                        if( i != 0 ) previous = chars[i - 1];
                        // A dot is dropped when the original character before it is a letter, so
                        // "mr. x" becomes "mr x". In a run of dots after a letter, only the first
                        // one is dropped, because the check looks at the unfiltered array.
                        if( !( Char.IsLetter( previous ) && current == '.' ) ) X_Title += current;
                    }
                    chars = I_Title.ToLower().ToCharArray();
                    I_Title = "";
                    for( int i = 0; i < chars.Length; i++ )
                    {
                        char previous = ' ';
                        char current = chars[i];
                        if( i != 0 ) previous = chars[i - 1];
                        if( !( Char.IsLetter( previous ) && current == '.' ) ) I_Title += current;
                    }

                    // A single pass, so three or more spaces in a row still leave a double space
                    // and give an empty word when split.
                    X_Title = X_Title.Replace( "  ", " " ).Trim();
                    I_Title = I_Title.Replace( "  ", " " ).Trim();
                    // words1 holds the I_Title words and words2 the X_Title words; the branches
                    // below depend on that order.
                    string[] words1 = I_Title.Split( new char[] { ' ' } );
                    string[] words2 = X_Title.Split( new char[] { ' ' } );

                    // check if last word is episodenumer of not
                    short Last1 = -1;
                    short Last2 = -1;
                    // The non-short-circuit & runs both TryParse calls, so both Last1 and Last2
                    // are set. A word that is not a number sets them to 0, which the else-if
                    // branches below test for.
                    if( short.TryParse( words1[words1.Length - 1], out Last1 ) & short.TryParse( words2[words2.Length - 1], out Last2 ) )
                    {
                        // Two small trailing numbers that differ, e.g. "show 2" against "show 3",
                        // mean different episodes. The return ends the whole method, not just this
                        // subtitle pair.
                        if( ( Last2 < 13 & Last1 < 13 ) & ( Last2 != Last1 ) )
                        {
                            return 0;
                        }
                    }

                    else if( Last1 != 0 & Last1 < 13 & Last2 == 0 )
                    {
                        // I_Title ends in a small number but X_Title does not. X's last word must
                        // spell that number, or the titles count as different.
                        if( ! WordIsNumber( words2[words2.Length - 1], Last1 ) ) return 0; // Last2 could be a year, no episodenumber so return 0

                        else
                        {
                            // I_Title's number is replaced by X's spelled-out word, so "show 3"
                            // against "show iii" becomes "show iii" on both sides and then scores
                            // 100. words1 keeps the digit.
                            I_Title = ""; // remove enumber from string and concatenate to comply with displaylength rule below
                            for( int i = 0; i < words1.Length - 1; i++ )
                            {
                                I_Title = I_Title + words1[i] + " ";
                            }
                            I_Title += words2[words2.Length - 1];
                        }
                    }

                    else if( Last2 != 0 & Last2 < 13 & Last1 == 0 )
                    {
                        if( ! WordIsNumber( words1[words1.Length - 1], Last2 ) ) return 0; // Last1 could be a year, no episodenumber so return 0

                        else
                        {
                            X_Title = ""; // remove enumber from string and concatenate to comply with displaylength rule below
                            for( int i = 0; i < words2.Length - 1; i++ )
                            {
                                X_Title = X_Title + words2[i] + " ";
                            }
                            X_Title += words1[words1.Length - 1];
                        }
                    }
                    // The displaylength rule: a title end within the displayed length in both EPGs, they have to be the same
                    if( ( I_Title.EndsWith( "..." ) ) | ( ( words1.Length < words2.Length ) & ( words1[0].ToLower() == words2[0].ToLower() ) ) )
                    {
                        // Cuts X_Title to the length of I_Title, without its "...". For example,
                        // "the big show..." against "the big show tonight" compares "the big show"
                        // with "the big show". Likewise, "news" against "news weekend" compares
                        // "news" with "news".
                        int l = I_Title.Length;
                        if( I_Title.EndsWith( "..." ) )
                        {
                            l = I_Title.Length - 3;
                            I_Title = I_Title.Substring( 0, l );
                        }
                        if( X_Title.Length > l ) X_Title = X_Title.Substring( 0, l );
                    }
                    float hitchance = 0;
                    // Equal titles score 100. Otherwise the word-overlap score below replaces
                    // chance only when it is higher.
                    if( I_Title == X_Title )
                    {
                        chance = 100;
                    }
                    else
                    {
                        float hmatch = 0;

                        // Counts the words of the longer list, ignoring single-letter words, that
                        // occur anywhere in the shorter list. A repeated word is counted each time
                        // it appears.
                        if( words1.Length >= words2.Length )
                        {
                            foreach( string w1 in words1 )
                            {
                                if( w1.Length > 1 )
                                {
                                    foreach( string w2 in words2 )
                                    {
                                        if( w2 == w1 )
                                        {
                                            hmatch++;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach( string w2 in words2 )
                            {
                                if( w2.Length > 1 )
                                {
                                    foreach( string w1 in words1 )
                                    {
                                        if( w1 == w2 )
                                        {
                                            hmatch++;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Twice the matches over the total number of words. "late night news"
                        // against "the late news" has 2 matches among 6 words: 200 × 2/6 = 66.7.
                        hitchance = ( 200 * ( hmatch / ( words1.Length + words2.Length ) ) );
                        if( hitchance > chance ) chance = hitchance;
                    }
                }
            }
            return chance;
        }

        /// <summary>
        /// Uses the same normalisation and episode-number rules as TitleMatch, but without the
        /// display-length rule, and scores by Levenshtein similarity. The best score over the
        /// subtitle pairs is returned.
        /// </summary>
        public float TitleMatchLev( string X_Title, string I_Title )
        {
            float chance = 0;
            float chance2 = 0;
            // Standard replaches
            I_Title = I_Title.Replace( "\'", "" ).Replace( ",", "" ).Replace( ";", "" ).Replace( ":", "" ).Replace( "(", "" ).Replace( ")", "" ).Replace( "[", "" ).Replace( "]", "" ).Replace( "{", "" ).Replace( "}", "" );
            X_Title = X_Title.Replace( "\'", "" ).Replace( ",", "" ).Replace( ";", "" ).Replace( ":", "" ).Replace( "(", "" ).Replace( ")", "" ).Replace( "[", "" ).Replace( "]", "" ).Replace( "{", "" ).Replace( "}", "" );
            // split titles by ; or : into subtitles
            foreach( string subtitlex in SplitTitles( X_Title ) )
            {
                X_Title = subtitlex;
                foreach( string subtitle in SplitTitles( I_Title ) )
                {
                    X_Title = subtitlex;
                    I_Title = subtitle.Trim();

                    I_Title = RemoveDiacritics( I_Title ).ToLower();
                    X_Title = RemoveDiacritics( X_Title ).ToLower();

                    // remove double points e.g. Casino Royale live h.../...24 uur
                    char[] chars = X_Title.ToLower().ToCharArray();
                    X_Title = "";
                    for( int i = 0; i < chars.Length; i++ )
                    {
                        char previous = ' ';
                        char current = chars[i];
                        if( i != 0 ) previous = chars[i - 1];
                        if( !( Char.IsLetter( previous ) && current == '.' ) ) X_Title += current;
                    }
                    chars = I_Title.ToLower().ToCharArray();
                    I_Title = "";
                    for( int i = 0; i < chars.Length; i++ )
                    {
                        char previous = ' ';
                        char current = chars[i];
                        if( i != 0 ) previous = chars[i - 1];
                        if( !( Char.IsLetter( previous ) && current == '.' ) ) I_Title += current;
                    }

                    X_Title = X_Title.Replace( "  ", " " ).Trim();
                    I_Title = I_Title.Replace( "  ", " " ).Trim();
                    string[] words1 = I_Title.Split( new char[] { ' ' } );
                    string[] words2 = X_Title.Split( new char[] { ' ' } );

                    short Last1 = -1;
                    short Last2 = -1;
                    if( short.TryParse( words1[words1.Length - 1], out Last1 ) & short.TryParse( words2[words2.Length - 1], out Last2 ) )
                    {
                        if( ( Last2 < 13 & Last1 < 13 ) & ( Last2 != Last1 ) )
                        {
                            return 0;
                        }
                    }

                    else if( Last1 != 0 & Last1 < 13 & Last2 == 0 )
                    {
                        if( ! WordIsNumber( words2[words2.Length - 1], Last1 ) ) return 0; // Last2 could be a year, no episodenumber so return 0

                        else
                        {
                            I_Title = ""; // remove enumber from string and concatenate to comply with displaylength rule below
                            for( int i = 0; i < words1.Length - 1; i++ )
                            {
                                I_Title = I_Title + words1[i] + " ";
                            }
                            I_Title += words2[words2.Length - 1];
                        }
                    }

                    else if( Last2 != 0 & Last2 < 13 & Last1 == 0 )
                    {
                        if( ! WordIsNumber( words1[words1.Length - 1], Last2 ) ) return 0; // Last1 could be a year, no episodenumber so return 0

                        else
                        {
                            X_Title = ""; // remove enumber from string and concatenate to comply with displaylength rule below
                            for( int i = 0; i < words2.Length - 1; i++ )
                            {
                                X_Title = X_Title + words2[i] + " ";
                            }
                            X_Title += words1[words1.Length - 1];
                        }
                    }
                    // Equality also covers two empty titles, so the division below never has a
                    // zero length.
                    if( I_Title == X_Title ) chance = 100;
                    else
                    {
                        // use Levenshtein distances
                        int levenshteinDistance = LevenshteinDistance.Compute( I_Title, X_Title );
                        int maxLength = I_Title.Length;
                        if( X_Title.Length > maxLength ) maxLength = X_Title.Length;
                        // Percentage of the longer title that need not be edited: "morning news"
                        // against "mornin news" has distance 1 over 12 characters, which gives
                        // 91.7.
                        chance2 = ( 1.0f - ( (float)levenshteinDistance / maxLength ) ) * 100;
                        if( chance < chance2 ) chance = chance2;
                    }
                }
            }
            return chance;
        }

        /// <summary>
        /// Inflates a complete gzip byte array into a new array holding the uncompressed bytes.
        /// </summary>
        public byte[] Decompress( byte[] gzip )
        {
            // Create a GZIP stream with decompression mode.
            // ... Then create a buffer and write into while reading from the GZIP stream.
            using( GZipStream stream = new GZipStream( new MemoryStream( gzip ),
                CompressionMode.Decompress ) )
            {
                const int size = 4096;
                byte[] buffer = new byte[size];
                using( MemoryStream memory = new MemoryStream() )
                {
                    int count = 0;
                    do
                    {
                        // Read may return fewer bytes than asked for, so only count bytes are
                        // copied. The loop ends when Read returns 0 at the end of the stream.
                        count = stream.Read( buffer, 0, size );
                        if( count > 0 )
                        {
                            memory.Write( buffer, 0, count );
                        }
                    }
                    while( count > 0 );
                    return memory.ToArray();
                }
            }
        }

        /// <summary>
        /// Encode all special chars
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string HTMLEncodeSpecialChars( string text )
        {
            StringBuilder sb = new StringBuilder();
            char c;
            for( int i = 0; i < text.Length; i++ )
            {
                c = text[i];
                // Every character above ASCII becomes a decimal entity, e.g. 'é' gives "&#233;".
                // Characters outside the BMP are encoded as two surrogate entities.
                if( c > 127 )
                {
                    sb.Append( string.Format( "&#{0};", (int)c ) );
                }
                else
                {
                    sb.Append( c );
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Compares each entry with every later one and blanks the later entry when it counts as a
        /// duplicate, so the first occurrence survives. This writes into the caller's array. The
        /// survivors are returned in order; with saveindices, the first element is a comma list of
        /// the blanked positions, which may be empty.
        /// </summary>
        public string [] RemoveDuplicates( string[] candidates, string mode, int matchminimum, bool saveindices )
        {
            string[] result = candidates;
            string savindices = "";

            if( candidates.Length > 0 )
            {
                string r = "";
                int k = 0;

                do
                {
                    // Entries that are already blank are skipped as references, so a removed entry
                    // never removes others.
                    string st = candidates[k];
                    for( int j = k + 1; j < candidates.Length; j++ )
                    {
                        switch( mode )
                        {
                            case "name":
                                // Scores must be strictly above matchminimum. For "ab cdef"
                                // followed by "ab cdeg" with a minimum of 80, NameMatchLev gives
                                // (85.7 + 75) / 2 = 80.4, so index 1 is blanked.
                                if( st != "" && NameMatchLev( candidates[j], st ) > matchminimum )
                                {
                                    candidates[j] = "";
                                    savindices = savindices + j + ",";
                                }
                                break;

                            case "title":
                                if( st != "" && TitleMatchLev( candidates[j], st ) > matchminimum )
                                {
                                    candidates[j] = "";
                                    savindices = savindices + j + ",";
                                }
                                break;

                            case "equal":
                            default:
                                if( st != "" && candidates[j] == st )
                                {
                                    candidates[j] = "";
                                    savindices = savindices + j + ",";
                                }
                                break;
                        }
                    }
                    k++;
                } while( k < candidates.Length );

                if( savindices.EndsWith( "," ) ) savindices = savindices.Substring( 0, savindices.Length - 1 );
                // The index list goes first, so callers that pass saveindices must read element 0
                // as positions, e.g. {"1", "ab cdef", "xy zz"}.
                if( saveindices ) r = r + savindices + "|";
                for( int i = 0; i < candidates.Length; i++ )
                {
                    if( candidates[i] != "" ) r = r + candidates[i] + "|";
                }
                if( r != "" ) r = r.Substring( 0, r.Length - 1 );
                // Survivors are joined and split on '|', so an entry containing '|' comes back as
                // several elements. When nothing survives and no indices are saved, the result is
                // one empty string.
                result = r.Split( new char[] { '|' } );

            }
            // An empty input is returned as the same empty array.
            return result;
        }

        // Decodes content from HTML %
        public string UnescapeString( string stIn )
        {
            // Decodes "%XX" escapes from left to right. Codes from 128 to 255 become the character
            // with that code, e.g. "%e9" gives 'é'. Lower codes go through Uri.UnescapeDataString,
            // e.g. "%20" gives a space. A '%' without two valid hex digits after it is kept as is.
            string result = "";
            int i = 0, iPlus = 0;
            while( i != -1 ) // not found
            {
                i = stIn.IndexOf( '%', iPlus );
                if( i != -1 )
                {
                    result += stIn.Substring( iPlus, i - iPlus );
                    // At least two characters must follow the '%'; otherwise, e.g. for "ab%4", the
                    // rest is appended as is.
                    if( i < stIn.Length - 2 ) // not end of line check
                    {
                        int intoct = 0;
                        string hex = stIn.Substring( i + 1, 2 );
                        bool manual = true;
                        // Hex parsing with NumberStyles.HexNumber accepts surrounding whitespace,
                        // so " 4" would be read as a code; this check keeps such text literal.
                        if( hex.Contains( " " ) ) manual = false; // doesn't contain hex prepender
                        if( manual && int.TryParse( hex, NumberStyles.HexNumber, Program.CultureInside, out intoct ) )
                        {
                            char v = (char)intoct;
                            if( intoct > 127 && intoct < 256 )
                            {
                                result += v;
                                iPlus = i + 3;
                            }
                            else
                            {
                                result += Uri.UnescapeDataString( stIn.Substring( i, 3 ) );
                                iPlus = i + 3;
                            }
                        }
                        else
                        {
                            // Not a hex pair: only the '%' is emitted, and the scan resumes right
                            // after it, so the next characters are copied as ordinary text.
                            iPlus = i + 1;
                            result += stIn.Substring( i, 1 );
                        }
                    }
                    else // end of line so just add without processing
                    {
                        // Setting iPlus to the length makes the next IndexOf return -1, and the
                        // final branch then appends an empty remainder.
                        iPlus = stIn.Length;
                        result += stIn.Substring( i, stIn.Length - i );
                    }
                }
                else result += stIn.Substring( iPlus ); // the text after the last escape
            }
            return result;
        }

        /// <summary>
        /// Decomposes to FormD, drops the non-spacing combining marks and recomposes, so "Café"
        /// gives "Cafe". Letters with no decomposition, such as 'ø', stay unchanged.
        /// </summary>
        public string RemoveDiacritics( string stIn )
        {
            string stFormD = stIn.Normalize( NormalizationForm.FormD );
            StringBuilder sb = new StringBuilder();

            for( int ich = 0; ich < stFormD.Length; ich++ )
            {
                UnicodeCategory uc = System.Globalization.CharUnicodeInfo.GetUnicodeCategory( stFormD[ich] );
                if( uc != UnicodeCategory.NonSpacingMark )
                {
                    sb.Append( stFormD[ich] );
                }
            }

            return ( sb.ToString().Normalize( NormalizationForm.FormC ) );
        }

        /// <summary>
        /// Keeps only the characters allowed by the XML 1.0 character ranges, counted as single
        /// UTF-16 units. Null is returned as null and empty as empty.
        /// </summary>
        public string stripNonValidXMLCharacters( string textIn )
        {
            // only for string
            if( textIn != null )
            {
                StringBuilder textOut = new StringBuilder(); // Used to hold the output.
                char current; // Used to reference the current character.

                if( textIn == null || textIn == string.Empty ) return string.Empty; // vacancy test.
                for( int i = 0; i < textIn.Length; i++ )
                {
                    current = textIn[i];
                    // Character 133 is turned into a space before the range test, so it is kept as
                    // a space rather than tested as itself.
                    if( current == (char)133 ) current = ' ';
                    // The ranges skip 0xD800–0xDFFF, so surrogate halves are dropped and
                    // characters outside the BMP do not survive.
                    if( ( current == 0x9 ) ||
                        ( current == 0xA ) ||
                        ( current == 0xD ) ||
                        ( ( current >= 0x20 ) && ( current <= 0xD7FF ) ) ||
                        ( ( current >= 0xE000 ) && ( current <= 0xFFFD ) ) )
                    {
                        textOut.Append( current );
                    }
                }
                return textOut.ToString();
            }
            else return textIn;
        }

        /// <summary>
        /// Appends one log entry when logging is on. With a show, it writes text, the show's kind
        /// by its Type code, its start, stop and title (via ConvertToTime), and its Replaces lines.
        /// With only a channel, it writes text plus the channel's update counts and the average
        /// time per update.
        /// </summary>
        public void Log( UpdatedChannel chan, Show show, string text )
        {
            if( m_logging )
            {
                bool pending = true;
                Stopwatch timetry = new Stopwatch();
                timetry.Start();
                // The file is opened anew for each entry. Any exception, such as the file being
                // held by another writer, is caught and the whole write retried until it succeeds
                // or 3 seconds have passed. After that the entry is silently lost.
                do
                {
                    try
                    {
                        StreamWriter SW = new StreamWriter( logfile, true, Encoding.GetEncoding( "UTF-8", // use UTF-8 because logfile must always be UTF-8
                            new EncoderReplacementFallback( "(?)" ),
                            new DecoderReplacementFallback( "(error)" ) ) );
                        using( SW )
                        {
                            // When both show and channel are given, only the show form is written.
                            if( show != null )
                            {
                                if( text != null )
                                {
                                    SW.Write( "   " + text );
                                }
                                if( show.Type == "g" ) SW.WriteLine( " MISSING show added," );
                                if( show.Type == "r" ) SW.WriteLine( " show REPLACED (forced update / overlap or timeorder error in EPG" );
                                if( show.Type == "c" ) SW.WriteLine( " CHANGED show corrected," );
                                if( show.Type == "n" ) SW.WriteLine( " NEW show added," );
                                // include title info
                                SW.WriteLine( "      Show with ---- start = " + ConvertToTime( show.Start, false ) + " stop = " + ConvertToTime( show.Stop, false ) + " title = " + show.Title );
                                for( int i = 0; i < show.Replaces.Count; i++ )
                                {
                                    if( show.Replaces[i] != "" )
                                        SW.WriteLine( "      " + show.Replaces[i] );
                                }
                            }
                            else if( chan != null )
                            {
                                SW.Write( text );
                                SW.WriteLine( chan.Name );
                                // The "no changes" line appears when gaps, changed and added
                                // counts sum to zero. Unchanged and total counts are written
                                // either way.
                                if( ( chan.Gaps + chan.Changed + chan.Added2Begin + chan.Added2End ) == 0 )
                                    SW.WriteLine( "     no changes, no update necessary !" );
                                else
                                {
                                    SW.WriteLine( "     missing shows added       " + chan.Gaps );
                                    SW.WriteLine( "     changed shows updated     " + chan.Changed );
                                    SW.WriteLine( "     new shows added           " + ( chan.Added2Begin + chan.Added2End ) );
                                }
                                SW.WriteLine( "     unchanged shows inspected " + chan.UnChanged );
                                SW.WriteLine( "     total after update        " + chan.Shows );
                                // The average comes from recordTimePerUpdate and is written only
                                // after at least one Stop has set it above zero.
                                if( ( chan.Added2Begin + chan.Added2End + chan.Changed + chan.Gaps ) > 0 && m_timePerUpdate.TotalSeconds > 0.0 )
                                {
                                    string v = m_timePerUpdate.TotalSeconds.ToString( "F2" );
                                    SW.WriteLine( "     elapstime / updated show  " + v + " seconds\n" );
                                }
                            }
                            SW.Flush();
                            SW.Close();
                            pending = false;
                        }
                    }
                    catch
                    {
                    }
                }
                while( pending && timetry.ElapsedMilliseconds < 3000 ); // try for (max) 3 seconds
                timetry.Stop();
            }
        }

        /// <summary>
        /// Appends one line with the same 3-second retry rule and the same UTF-8 encoding as the
        /// channel and show form.
        /// </summary>
        public void Log( string text )
        {
            if( m_logging )
            {
                bool pending = true;
                Stopwatch timetry = new Stopwatch();
                timetry.Start();
                do
                {
                    try
                    {
                        StreamWriter SW = new StreamWriter( logfile, true, Encoding.GetEncoding( "UTF-8", // use UTF-8 because logfile must always be UTF-8
                            new EncoderReplacementFallback( "(?)" ),
                            new DecoderReplacementFallback( "(error)" ) ) );
                        using( SW )
                        {
                            SW.WriteLine( text );
                            SW.Flush();
                            SW.Close();
                            pending = false;
                        }
                    }
                    catch
                    {
                    }
                }
                while( pending && timetry.ElapsedMilliseconds < 3000 ); // try for (max) 3 seconds
                timetry.Stop();
            }
        }

        /// <summary>
        /// Blocks the calling thread by polling a Stopwatch in a loop without sleeping, until more
        /// than seconds have passed. Zero or negative values return at once.
        /// </summary>
        public void Wait( int seconds )
        {
            if( seconds > 0 )
            {
                Stopwatch timeout = new Stopwatch();
                timeout.Start();
                do
                {
                } while( timeout.Elapsed <= TimeSpan.FromSeconds( seconds ) );
                timeout.Stop();
            }
        }

        /// <summary>
        /// Levenshtein distance functions
        /// </summary>
        private static class LevenshteinDistance
        {
            /// <summary>
            /// Edit distance by dynamic programming: d[i, j] is the fewest single-character
            /// inserts, deletes or substitutions that turn the first i characters of s into the
            /// first j of t, e.g. "kitten" to "sitting" is 3. It is case-sensitive, so callers
            /// lowercase first.
            /// </summary>
            public static int Compute( string s, string t )
            {
                int n = s.Length;
                int m = t.Length;
                int[,] d = new int[n + 1, m + 1];

                // Step 1
                if( n == 0 )
                {
                    return m;
                }

                if( m == 0 )
                {
                    return n;
                }

                // Step 2
                for( int i = 0; i <= n; d[i, 0] = i++ )
                {
                }

                // The first row and column hold the cost of building a prefix from nothing, which
                // is just its length.
                for( int j = 0; j <= m; d[0, j] = j++ )
                {
                }

                // Step 3
                for( int i = 1; i <= n; i++ )
                {
                    //Step 4
                    for( int j = 1; j <= m; j++ )
                    {
                        // Step 5
                        int cost = ( t[j - 1] == s[i - 1] ) ? 0 : 1;

                        // Step 6
                        d[i, j] = Math.Min(
                            Math.Min( d[i - 1, j] + 1, d[i, j - 1] + 1 ),
                            d[i - 1, j - 1] + cost );
                    }
                }
                // Step 7
                return d[n, m];
            }
        }

        /// <summary>
        /// Counters for the average duration of an update. They are changed only by
        /// recordTimePerUpdate, except that NbrOfUpdates can also be set directly.
        /// </summary>
        private int m_nbrOfUpdates = 0;

        public int NbrOfUpdates
        {
            get
            {
                return m_nbrOfUpdates;
            }
            set
            {
                m_nbrOfUpdates = value;
            }
        }

        private TimeSpan m_timeAllUpdates;

        public TimeSpan tsTimeAllUpdates
        {
            get
            {
                return m_timeAllUpdates;
            }
        }

        private TimeSpan m_timePerUpdate;

        public TimeSpan tsTimePerUpdate
        {
            get
            {
                return m_timePerUpdate;
            }
        }

        private DateTime updatestart; // time for updates per hour calculation

        /// <summary>
        /// Drives the timing counters with "Start", "Stop" or "Reset"; other strings do nothing.
        /// Each Stop adds the time since the latest Start and recomputes the average, so it must
        /// come after at least one Start since the last Reset.
        /// </summary>
        public void recordTimePerUpdate( string StartStopReset )
        {

            switch( StartStopReset )
            {
                case "Start":
                    m_nbrOfUpdates++;
                    updatestart = DateTime.Now;
                    break;
                case "Stop":
                    m_timeAllUpdates += ( DateTime.Now.Subtract( updatestart ) );
                    // The average is total ticks divided by the number of Starts, e.g. 30 seconds
                    // over 3 updates gives 10 seconds.
                    m_timePerUpdate = new TimeSpan( m_timeAllUpdates.Ticks / m_nbrOfUpdates );
                    break;
                case "Reset":
                    // Clears the count and total but leaves the last average in place until the
                    // next Stop.
                    m_nbrOfUpdates = 0;
                    m_timeAllUpdates = new TimeSpan( 0 );
                    break;
            }
        }
    }
}
