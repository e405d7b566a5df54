using System;
using System.Globalization;
using System.Web;
using System.Runtime.InteropServices;

namespace LorveTro
{
   partial class Scrub
   {
      /// <summary>
      /// "Cleanup" = remove element that are between "StringBegin" and "StringEnd" (e.g. HTML tags) or remove tags only
      /// </summary>
      /// <returns>element</returns>
      public String Cleanup(String element, String style, String[] vals)
      {

         if (element != "")
         {
            // Each '|'-separated entry is cleaned on its own and joined back with '|' at the end.
            // An input of "a|b" gives two separately cleaned entries, and empty entries stay as
            // empty slots.
            String[] multiscrub = element.Split('|');
            for (int eli = 0; eli < multiscrub.Length; eli++)
            {
               String el = multiscrub[eli];

               // Newlines and tabs become spaces so that words split across lines stay apart. The
               // later double-space collapse then merges any runs this leaves.
               if (el.Contains("\n")) { el = el.Replace("\n", " "); }
               if (el.Contains("\t")) { el = el.Replace("\t", " "); }
               if (el.Contains("\r")) { el = el.Replace("\r", ""); }
               if (el != "")
               {
                  // Only one trailing punctuation character is removed, and a closing ')' is kept.
                  // "News." becomes "News", but "News.." becomes "News.", and "(HD)" is left as it
                  // is.
                  char c = el.ToCharArray()[el.ToCharArray().Length - 1];
                  if (c != ')' && Char.IsPunctuation(c)) { el = el.Remove(el.Length - 1); }
               }
               String subroutine = "";
               // Sort out the case(s) due to user error -- Mistakes happen!! However, cater for them if possible!!!
               if (vals != null)
               {
                  // Sort out the case(s) due to user error -- Where cleanup tags are BOTH the START!!! (vals[0]) and the END (vals[1])
                  if (vals.Length == 1)
                  {
                     // A single tag marked "/=" at the start or "=/" at the end is trimmed from
                     // the edges of the text only. It is not treated as a begin/end pair.
                     if (vals[0].StartsWith("/=") || vals[0].EndsWith("=/"))
                     {// Start and end tags are the SAME -- SELF CONTAINED = Only need to remove SELF-CONTAINED Begin and End tags

                        subroutine = "B";
                     }
                  }
                  // When the start marker comes first and the end marker comes second, both go to
                  // edge trimming instead of pair removal.
                  if (vals.Length == 2 && vals[0].StartsWith("/=") && vals[1].EndsWith("=/"))
                  {// Start and end tags are back-to-front -- MIS-PLACED ("Swimmer!! Swimmer!!" - Dory) The mis-placed ones will likely be ignored by the main below -- REPLACE
                     subroutine = "B";
                  }
                  // Any count other than two, including zero, falls to "C". A single unmarked tag
                  // therefore does nothing apart from the debug log entry.
                  if (vals.Length == 2 && subroutine != "B")
                  {// Standard processing for in-parameter "cleanup"
                     subroutine = "A";
                  }
                  else if (subroutine != "B")
                  {// CLEARLY a mistake -- 3 or MORE "cleanup" parameters -- IGNORE!!
                     subroutine = "C";
                  }

                  switch (subroutine)
                  {
                     case "A":
                        {// Standard processing for in-parameter "cleanup"
                           // The loop ends as soon as the begin tag is missing or the first begin
                           // tag comes after the first end tag. An end tag found before any begin
                           // tag stops all removal, even if later pairs exist.
                           while (el.IndexOf(vals[0]) != -1 && el.IndexOf(vals[0]) < el.IndexOf(vals[1]))
                           {// loop while both the begin and end tags are present, and the location of begin is before the end -- NORMAL SITUATION!!!!
                              String x = el;
                              int startindex = el.IndexOf(vals[0]);
                              // Removal spans from the begin tag through the end of the first end
                              // tag. With "a<b>x</b>c" and the tags "<b>" and "</b>", the removed
                              // span is "<b>x</b>" and the result is "ac".
                              int nchars = (el.IndexOf(vals[1]) + vals[1].Length) - startindex;
                              String h = el.Substring(startindex, nchars);

                              // Replace removes every occurrence of the matched span, not only the
                              // first one. Identical blocks are therefore removed together.
                              x = el.Replace(h, "");
                              el = x;
                           }
                        }
                        break;
                     case "B":
                        {
                           for (int n = 0; n < vals.Length; n++)
                           {// loop through the list values
                              String cleantag = vals[n];
                              if (cleantag.StartsWith("/="))
                              {// Remove inbuilt start tag
                                 // The "/=" prefix is two characters long. "/=Live:" removes a
                                 // leading "Live:" once, and only when the text starts with it.
                                 String starttag = cleantag.Substring(2);
                                 if (el.StartsWith(starttag))
                                 {// remove the start tag
                                    el = el.Substring(starttag.Length);
                                 }
                              }
                              if (cleantag.EndsWith("=/"))
                              {// Remove inbuilt end tag
                                 // The "=/" suffix is removed in the same way. "(R)=/" strips one
                                 // trailing "(R)".
                                 String endtag = cleantag.Substring(0, cleantag.Length - 2);
                                 if (el.EndsWith(endtag))
                                 {// remove the end tag
                                    el = el.Substring(0, el.Length - endtag.Length);
                                 }
                              }
                           }
                        }
                        break;
                     case "C":
                        {
                           if (this.debug)
                           {// write to log about ignored values
                              Utils cleanUtil = new Utils(config, true);
                              // The values are wrapped in quotes for the log only. No tag is
                              // removed in this case.
                              String ignored = "\"" + String.Join("\"\"", vals) + "\"";
                              cleanUtil.Log("Irregular cleanup(tags=" + ignored + ") --  ignored!!");
                           }
                        }
                        break;
                     default:
                        break;
                  }
               }
               else
               {// vals == null				
                  // remove all characters between "<" and ">" and also "<", ">" sequences with fewer than 15 tags 
                  //		(to loose pieces left over when html tags are part of a word)
                  String[] PieceList2 = el.Split('<');
                  // With no '<' at all, Split returns a single piece, so tag stripping is skipped.
                  if (PieceList2.Length > 1)
                  {// there IS tags present in el!!
                     foreach (String Piece in PieceList2)
                     {
                        String CutOut = "";
                        // If a piece has no '>', a '<' is searched for instead. Because the split
                        // already consumed every '<', that search cannot find one, and such a
                        // piece is never cut.
                        int TagIndex = Piece.IndexOf(">");
                        if (TagIndex == -1) { TagIndex = Piece.IndexOf("<"); }
                        if (TagIndex != -1)
                        {
                           // The cut text always starts with '<' and runs up to and including the
                           // first '>'. Short tags are removed wherever they occur in the entry.
                           CutOut = "<" + Piece.Substring(0, TagIndex + 1);
                           // Only fragments shorter than 15 characters are removed, so longer tags
                           // such as links with attributes stay in the text. "<br/>" is 5
                           // characters and is removed.
                           if (CutOut.Length < 15)
                           {   //sometimes Piece is <br or <p with an > missing in the original, so these should not be in the output
                              el = el.Replace(CutOut, "");
                           }
                        }
                     }
                  }
               }

               el = el.Trim();
               if (el.Contains("  "))
               {// performed after removal of tags in case a "space" is stuck to a tag element
                  do
                  {
                     el = el.Replace("  ", " ");
                  } while (el.Contains("  "));
               }


               // Decoding runs only when a literal backslash-u sequence is present. Text without
               // one is left as it is, apart from the checks below.
               if (el.Contains("\\u"))
               {// Cleanup the el of incorrectly translated UTF8 codes - particularly for &#133 ...
                  // The NEL control character and its escaped text form both become an ellipsis
                  // before general decoding. This stops them from being decoded into a control
                  // character.
                  el = el.Replace('\u0085'.ToString(), "...");
                  el = el.Replace("\\u0085", "...");		// 133 --> \u0085
                  char ch;
                  String elx = "";
                  char[] elc = el.ToCharArray();
                  for (int idx = 0; idx < el.Length; idx++)
                  {
                     ch = elc[idx];
                     // Six characters are needed for a backslash, 'u' and four hex digits. The
                     // bound idx < Length-5 keeps the Substring(idx, 6) call inside the string.
                     if ((ch == '\\') && (idx < el.Length - 5))
                     {// it is possible that this may be an encoded character, \u1234 (at least 6 chars from here)
                        int hcode = 0;
                        String Ux = el.Substring(idx, 6);
                        if (Ux.Substring(1, 1).ToLower(cultinfo) == "u" && int.TryParse(Ux.Substring(2), System.Globalization.NumberStyles.HexNumber, Program.CultureInside, out hcode))
                        {
                           char hchar = (char)hcode;
                           elx = elx + hchar;
                           idx = idx + 5;
                        }
                        else
                        {
                           elx = elx + ch;
                        }
                     }
                     else
                     {// add the individual characters together
                        elx = elx + ch;
                     }
                  }
                  el = elx;
               }

               String[] changes = { "" };
               switch (style)
               {
                  case "sentence":    // every sentence BEGINS with a CAPitalised CHARACTER !!
                        el = el.Trim();
                        Char[] el2 = el.ToCharArray();
                        Boolean foundlow = false, foundup = false;
                        int ci = 0;
                        // The scan stops as soon as both a lowercase and an uppercase letter have
                        // been seen. Mixed-case text is taken as already correct and left
                        // unchanged.
                        while (((foundlow == false) || (foundup == false)) && ci < el2.Length)
                        {
                           if (foundlow == false) { foundlow = Char.IsLower(el2[ci]); }
                           if (foundup == false) { foundup = Char.IsUpper(el2[ci]); }
                           ci++;
                        }
                        if (foundlow == true && foundup == true) { break; }
                        // not correctly lowercased
                        if (foundlow == false) { el = el.ToLower(cultinfo); }
                        el2 = el.ToCharArray();
                        // A delimiter is overwritten with '#' in the working copy only so that
                        // IndexOf does not find it again. The result is built from el2, so the
                        // original delimiters survive.
                        String[] sentdelim = { ". ", ".", ":", ";", "! ", "? ", "( ", "(", ") ", "[ ", "[", "] ", "{ ", "{", "{ ", "\"" };
                        String capstrinsub = "##";
                        foreach (String delim in sentdelim)
                        {
                           int delstart = 0;
                           do
                           {
                              delstart = el.IndexOf(delim);
                              if (delstart != -1)
                              {
                                 el = el.Remove(delstart, delim.Length);
                                 // The placeholder length must equal the delimiter length, so
                                 // every delimiter here must be one or two characters long. A
                                 // longer one would make Substring throw.
                                 el = el.Insert(delstart, capstrinsub.Substring(0, delim.Length));
                                 if ((delstart + delim.Length) < el.Length)
                                 {
                                    Char c = el.Substring(delstart + delim.Length, 1).ToUpper(cultinfo).ToCharArray()[0];
                                    // The character after a delimiter is uppercased in el2.
                                    // Positions still line up because the working string keeps its
                                    // length.
                                    el2[(delstart + delim.Length)] = c;
                                 }
                              }
                           } while (delstart != -1);
                        }
                        el = "";
                        // Empty text returns an empty result here. Without this check, el2[0]
                        // would throw.
                        if (el2.Length == 0) { break; }
                        el2[0] = el2[0].ToString().ToUpper(cultinfo).ToCharArray()[0];
                        foreach (Char c in el2) { el = el + c; }
                        break;
                     case "name":       // mc & o' etc & initials !!!
                        changes = new[] { " ", "-", "_" };
                        // Empty parts are kept, so "a  b" still produces an empty token. The
                        // rebuilt name joins tokens with single spaces and changes hyphens and
                        // underscores to spaces.
                        String[] tempels = el.Split(changes, StringSplitOptions.None); // not remove empties
                        el = "";
                        String letters = "";
                        Boolean mFound = false;
                        Boolean jrsrfound = false;
                        int ind = 0;
                        foreach (String tele in tempels)
                        {
                           String thisel = tele;
                           // An empty token, such as one caused by doubled separators, adds
                           // nothing to the name.
                           if (thisel == "") { ind++; continue; }
                           if (thisel.EndsWith("."))
                           { // initials
                              thisel = thisel.ToUpper(cultinfo);
                           }
                           else
                           {// names
                              thisel = thisel.ToLower(cultinfo);
                              changes = new[] { "o'", "mc", "mac", "ir", "dr", "ds" };
                              // Only the first token is checked for the prefixes "o'", "mc",
                              // "mac", "ir", "dr" and "ds". A token must equal a prefix exactly,
                              // so "mcdonald" gets only its first letter raised.
                              if (ind == 0)
                              {
                                 foreach (String ch in changes)
                                 {
                                    if (thisel == ch)
                                    {
                                       letters = ch.Substring(0, 1).ToUpper(cultinfo);
                                       thisel = letters + ch.Substring(1) + " ";
                                       mFound = true;
                                       break;
                                    }
                                 }
                                 if (!mFound)
                                 {
                                    letters = thisel.Substring(0, 1).ToUpper(cultinfo);
                                    thisel = letters + thisel.Substring(1) + " ";
                                 }
                              }
                              changes = new[] { "jr", "sr" };
                              // A final "jr" or "sr" becomes ", Jr." or ", Sr.". ind is advanced
                              // so that the short-token lowering below does not undo it.
                              if (ind == (tempels.Length - 1))
                              {
                                 foreach (String ch in changes)
                                 {
                                    if (thisel == ch)
                                    {
                                       letters = ch.Substring(0, 1).ToUpper(cultinfo);
                                       thisel = ", " + letters + ch.Substring(1) + ".";
                                       jrsrfound = true;
                                       ind++;
                                       break;
                                    }
                                 }
                                 if (!jrsrfound)
                                 {
                                    letters = thisel.Substring(0, 1).ToUpper(cultinfo);
                                    thisel = letters + thisel.Substring(1) + " ";
                                 }
                              }
                              // Middle tokens shorter than four characters are lowered to keep
                              // particles such as "van" and "de" in lower case. Longer tokens and
                              // the last one are capitalised.
                              if ((ind != 0) && (ind < tempels.Length - 1) && (thisel.Length < 4))
                              {
                                 thisel = thisel.ToLower(cultinfo);
                              }
                              else
                                 if (ind != 0)
                                 {
                                    letters = thisel.Substring(0, 1).ToUpper(cultinfo);
                                    thisel = letters + thisel.Substring(1);
                                 }
                           }
                           el = (el + " " + thisel).Trim();
                           ind++;
                        }
                        break;
                     case "lower":
                        el = el.ToLower(cultinfo);
                        break;
                     case "upper":
                        el = el.ToUpper(cultinfo);
                        break;
                     default:
                        break;
                  }  //-- switch (style) --//

               // The cleaned entries are rebuilt into element in their original order, separated
               // by '|'.
               if (eli == 0)
               {
                  element = el;
               } 
               else
               {
                  element = element + "|" + el;
               }
            } // for - loop for multi el (el)
         }  //-- if (element != "") --//
         return element;
      } // end Cleanup

      /// <summary>
      /// Edit parses the options from operation[0], expands the operands in operation[1] and the
      /// replacement in operation[2], then applies the named operation. A "notnull" condition never
      /// lets an empty result overwrite the element.
      /// </summary>
      public String Edit(String element, String[] operation, String condition)
      {
         Utils utl = new Utils(config, true);
         // The selected format string (e.g. "F2") to use in Calculate - default format string 
         String newformat = "F2",
             // The selected data type to parse the values in el and operand to - if string, all operations are done as string
             type = "string",
             style = "none";
         // The selected style (e.g. "lower") to use in Cleanup
         String[] tags = null;
         // The tags to use in Cleanup. First element is a starttag, second is an endtag
         String separators = ", ";
         // A string which is used to split the parameter string if the splitoption is true (e.g. ", ")
         Boolean splitoption = false;
         // Splitoption -- i.e. whether "separator" was detected in the ScrubString set
         Boolean removeDuplicates = false;
         // Need to "remove duplicates" - i.e. whether "removeduplicates" was detected in the ScrubString set
         String oper = operation[0];
         // The operation name is the text before the first '('. For example, "remove(type=string)"
         // gives "remove".
         String element_indices_to_select = oper.Split('(')[0].Trim();
         String element_operands = "", element_new = "";
         String[] tagparts = new String[1];

#region "separate the type, style, format and tags"
         string[] TAGS = new[] { "type", "separator", "style", "format", "removeduplicates", "tags", "link", ")" };
         if (operation[0].Contains("type"))
         {
            tagparts[0] = TAGS[0]; // "type" -- first part delimiter
            // Each option value is taken from the text after its keyword, up to the next keyword
            // or ')'. Any '=' signs and surrounding spaces are removed.
            type = operation[0].Split(tagparts, StringSplitOptions.RemoveEmptyEntries)[1];
            type = type.Split(TAGS, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Trim();
         }
         if (operation[0].Contains("separator"))
         {
            splitoption = true;
            tagparts[0] = TAGS[1];  // "separator" -- 2nd part delimiter
            separators = operation[0].Split(tagparts, StringSplitOptions.RemoveEmptyEntries)[1];
            // Quotes are stripped, so separator=", " yields ", " as the output separator. Without
            // a separator option, "|" is used and no final replacement happens.
            separators = separators.Split(TAGS, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Trim().Replace("\"", "");
         }
         else
         {// Set default value!! "|"
            separators = "|";
         }
         if (operation[0].Contains("style"))
         {
            tagparts[0] = TAGS[2]; // "style" -- 3rd part delimiter
            style = operation[0].Split(tagparts, StringSplitOptions.RemoveEmptyEntries)[1];
            style = style.Split(TAGS, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Trim(); // read style
         }
         if (operation[0].Contains("format"))
         {
            tagparts[0] = TAGS[3];  // "format" -- 4th part delimiter
            newformat = operation[0].Split(tagparts, StringSplitOptions.RemoveEmptyEntries)[1];
            newformat = newformat.Split(TAGS, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Replace("\"", "");
         }
         if (operation[0].Contains("removeduplicates"))
         {
            removeDuplicates = true;
            tagparts[0] = TAGS[4]; // "removeDuplicates" -- 5th part delimiter
            // For removeduplicates the style is re-read from the text after the keyword. This
            // overrides any style option read earlier.
            style = operation[0].Split(tagparts, StringSplitOptions.RemoveEmptyEntries)[1];
            if (style.EndsWith(")"))
            {
               style = style.Substring(0, style.Length - 1);
            }
            tagparts[0] = TAGS[6]; // "link" -- 7th part delimiter
            String linkoptions = "";
            if (style.Contains("link"))
            {
               linkoptions = style.Split(tagparts, StringSplitOptions.RemoveEmptyEntries)[1].Replace("=", "");
               if (linkoptions.EndsWith("\""))
               {
                  linkoptions = linkoptions.Substring(0, linkoptions.Length - 1);             // <<- remove closing quote ("\")
               }
               if (linkoptions.StartsWith("\""))
               {
                  linkoptions = linkoptions.Substring(1, linkoptions.Length - 1);             // <<- remove opening quote("\")
               }
               style = style.Split(tagparts, StringSplitOptions.RemoveEmptyEntries)[0];
               // Link targets, like tags, are either written back-to-back as "a""b" or separated
               // by a space as "a" "b". The space-separated form wins when it is present.
               tagparts[0] = "\"\"";                                       // default
               if (linkoptions.Contains("\" \""))   // sections separated by blanks
               {
                  tagparts[0] = "\" \"";
               }
               linkedelements = linkoptions.Split(tagparts, StringSplitOptions.RemoveEmptyEntries);
            }
            if (style.Contains("name") || style.Contains("title") || style.Contains("equal"))
            {
               style = style.Split(TAGS, StringSplitOptions.RemoveEmptyEntries)[0].Replace("=", "").Trim(); // read style
            }
            else
            {
               // Without a name, title or equal mode, duplicate detection falls back to an exact
               // "equal" match at 100.
               style = "equal, 100";
            }
         }
         if (operation[0].Contains("tags"))
         {
            // The "=" is part of the split key, so the text "tags" appearing inside other values
            // does not count as this option.
            tagparts[0] = TAGS[5] + "="; // "tags" -- 6th part delimiter
            String tgparts = operation[0].Split(tagparts, StringSplitOptions.RemoveEmptyEntries)[1];

            if (tgparts.EndsWith(")")) { tgparts = tgparts.Substring(0, tgparts.Length - 1); }
            if (tgparts.EndsWith("\"")) { tgparts = tgparts.Substring(0, tgparts.Length - 1); }   // <<- remove closing quote ("\")
            if (tgparts.StartsWith("\"")) { tgparts = tgparts.Substring(1, tgparts.Length - 1); }   // <<- remove opening quote("\")
            tagparts[0] = "\"\"";                           // default
            if (tgparts.Contains("\" \""))
            {                                               //but if last quote and first quote have spaces between them - use for splitting tags 
               tagparts[0] = "\" \"";
            }
            tags = tgparts.Split(tagparts, StringSplitOptions.RemoveEmptyEntries);
            // Sort out the decoded characters that cause the program a problem in the cleanup routines
            tags[0] = tags[0].Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t");
            if (tags.Length == 2)
            {
               tags[1] = tags[1].Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t");
            }
         }
#endregion "separate the type, style, format and tags"

         Boolean Calc = false;
         // calculate, substring and any non-string type are passed to Compose as index operations.
         if (element_indices_to_select == "calculate" || element_indices_to_select == "substring" || type != "string")
         {// operations "calculate", substring and type other than string are "indices operations"
            Calc = true;
         }
         else
         {
            Calc = false;
         }
         if (element_indices_to_select == "calculate" && operation.Length == 1)
         {// when doing a calculation without operands, use the element as operand.
            // A calculation with no operands uses the element itself as the operand.
            element_operands = element + ">> ";
         }
         if (operation.Length > 1)
         {// Compose(operation[1], calc)
            element_operands = Compose(operation[1], Calc);
         }
         if (operation.Length == 3)
         {
            element_new = Compose(operation[2], false);
         }
         if (debug && !this.Silent)
         {
            utl.Log("     Element value before operation:");
            if (element != "")
            {
               utl.Log(element);
            }
            else
            {
               utl.Log("empty element before the operation!");
            }
            if (operation.Length > 1 && element_operands != null && element_operands != operation[1])
            {
               utl.Log("     String composer result for string-1 :");
               utl.Log("     string-1 expanded   : " + element_operands.Replace("!?double!?", "\"").Replace("!?single!?", "'"));
            }
            if (element_new != null && element_new != "" && element_new != operation[2])
            {
               utl.Log("     String composer result for string-2 :");
               utl.Log("     string-2  expanded  : " + element_new.Replace("!?double!?", "\"").Replace("!?single!?", "'"));
            }
         }
         // Compose may return null. In that case the operation is skipped and only the final
         // unescaping and separator handling run.
         if (element_operands != null && element_new != null)
         {
            String[] selectele = element_operands.Split('|');
            element_operands = "";
            for (int e = 0; e < selectele.Length; e++)
            {
               // Operands are split on '|' first and only then unescaped. An escaped vertical bar
               // therefore stays inside one operand.
               selectele[e] = selectele[e].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t"); if (e == 0) { element_operands = selectele[e]; } else { element_operands = element_operands + "|" + selectele[e]; }
            }
            if (element_new != "")
            {
               String[] selectele2 = element_new.Split('|');
               element_new = "";
               for (int e = 0; e < selectele2.Length; e++)
               {
                  selectele2[e] = selectele2[e].Replace("!?vert!?", "|").Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?single!?", "'").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t"); if (e == 0) { element_new = selectele2[e]; } else { element_new = element_new + "|" + selectele2[e]; }
               }
            }
            String old_element = element;
            String[] elements = element.Split('|');  // separate out the previous entries for flexibility
            // new_element is the same array as elements, not a copy. Writing to it in addstart and
            // addend changes elements too.
            String[] new_element = elements;
            if (separators == "!??!")
            {
               separators = "|";
            }
            int count = 0, substrcounter = 0;
            String newels = "";

            switch (element_indices_to_select)
            {
               case "remove":      // remove string
                  foreach (String removeeq in selectele)
                  {// remove all operands from all index element entries
                     if (removeeq != "")
                     {
                        if (type == "string")
                        {
                           // Every operand except the last is removed together with a trailing
                           // separator, so list items do not leave stray separators behind. The
                           // last operand is removed on its own.
                           if (substrcounter < selectele.Length - 1)
                           {// remove with a separator
                              old_element = old_element.Replace(removeeq + separators, "").Replace("||", "|");
                           }
                           else if (removeeq != "") { old_element = old_element.Replace(removeeq, "").Replace("||", "|"); }
                           substrcounter++;
                        }
                        else
                        {
                           // For non-string types the whole operand list is applied in one call.
                           // The same result is recomputed for each operand in the loop.
                           old_element = IndicesOperation(element, element_operands, "", type, "subtract");
                        }
                        // Leading and trailing '|' left by removals are trimmed. A lone space
                        // counts as empty for the notnull check.
                        if (old_element.StartsWith("|")) { old_element = old_element.Substring(1); }
                        count = old_element.Length;
                        if (count > 0)
                        {
                           if (old_element.LastIndexOf("|") == (count - 1)) { old_element = old_element.Substring(0, count - 1); }
                        }
                        if (old_element == " ") { old_element = ""; }
                        if (!(condition == "notnull" && old_element == ""))
                        {
                           element = old_element;
                        }
                     }
                  }
                  break;
               case "replace":     // replace string This string parser replaces all occurances of the EXACT string
                  foreach (String eq in selectele) // replace operands with the new value
                  {
                     if (eq != "")
                     {
                        if (type == "string")
                        {
                           // Every exact occurrence of each operand is replaced with the second
                           // string. Replacements are applied in order, so a later operand can
                           // match text produced by an earlier one.
                           old_element = old_element.Replace(eq, element_new).Replace("||", "|");
                        }
                        else
                        {
                           old_element = IndicesOperation(element, element_operands, element_new, type, "replace");
                        }
                        if (old_element.StartsWith("|")) { old_element = old_element.Substring(1); }
                        count = old_element.Length;
                        if (count > 0)
                        {
                           if (old_element.LastIndexOf("|") == (count - 1)) { old_element = old_element.Substring(0, count - 1); }
                        }
                        if (old_element == " ") { old_element = ""; }
                        if (!(condition == "notnull" && old_element == ""))
                        {
                           element = old_element;
                        }
                     }
                  }
                  break;
               case "addstart":    // append at start
                  // The operands are walked from last to first, and each one adds a separator
                  // except the original last one. Operands "a|b" with ", " give "a, b" in front of
                  // every entry.
                  for (int y = selectele.Length - 1; y > -1; y--)
                  {
                     String addel = selectele[y];
                     if (y != selectele.Length - 1)
                     {
                        // Because elements and new_element share storage, each pass builds on the
                        // previous pass's prefix.
                        addel = addel + separators;
                     }
                     count = 0;
                     foreach (String entry in elements)
                     {
                        if (condition == "notnull" && entry != "") { new_element[count] = addel + entry; }
                        if (condition == "null" && entry == "") { new_element[count] = addel; }
                        if (condition == "anycase") { new_element[count] = addel + entry; }
                        count++;
                     }
                  }
                  element = "";
                  // A trailing '|' is added here and removed again by the final trim.
                  foreach (String ne in new_element) { element = element + ne + "|"; }
                  break;
               case "addend":      // append at end
                  if (type != "string")
                  {
                     newels = IndicesOperation(element, element_operands, "", type, "extract");
                     selectele = newels.Split('|');
                  }
                  for (int y = 0; y < selectele.Length; y++)
                  {
                     String addel = selectele[y];
                     // Empty operands are added without a separator. The last operand never gets
                     // one.
                     if (addel != "" && y != selectele.Length - 1)
                     {
                        addel = addel + separators;
                     }
                     count = 0;
                     foreach (String entry in elements)
                     {// MEQ is the EL
                        if (condition == "notnull" && entry != "") { new_element[count] = entry + addel; }
                        if (condition == "null" && entry == "") { new_element[count] = addel; }
                        if (condition == "anycase") { new_element[count] = entry + addel; }
                        count++;
                     }
                  }
                  element = "";
                  foreach (String newel in new_element)
                     element = element + newel + "|";
                  break;
               case "cleanup":     // cleanup - operands determine the remaining html tags like tags="<p> <b> <img> <a href> <br>" (no ! char in operand list)
                  if (removeDuplicates)
                  {
                     int titlematch = ChannelToUpdate.ScrubStrings.TitleMatch;
                     if (style.Contains(","))
                     {
                        // A number after the comma in the style, as in "name, 80", overrides the
                        // channel's title-match threshold. If it fails to parse, TryParse sets it
                        // to 0.
                        Int32.TryParse(style.Split(',')[1], out titlematch);
                     }
                     String[] result = null;
                     // result[0] lists the removed indices separated by commas, and the following
                     // entries hold the kept values.
                     result = utl.RemoveDuplicates(element.Split('|'), style.Split(',')[0], titlematch, true);
                     String[] parts = result[0].Split(new String[] { "," }, StringSplitOptions.None);  // parts of result to place into $linkedelements
                     if (debug)
                     {
                        if (result[0] != "")
                        {
                           utl.Log("     Duplicates removed on index " + result[0]);
                        }
                        else
                        {
                           utl.Log("     No duplicates found");
                        }
                     }
                     for (int ppi = 1; ppi < result.Length; ppi++)
                     {
                        newels = newels + result[ppi] + "|";
                     }
                     // Linked elements are pruned only when something was removed, so that they
                     // stay aligned with the deduplicated list.
                     if (linkedelements != null && result[0] != "")
                     {
                        removeduplicatefromlinks(linkedelements, parts);
                     }
                     removeDuplicates = false;
                  }
                  else
                  {
                     newels = Cleanup(element, style, tags);
                  }
                  // With notnull an empty result keeps the old element. With null or anycase the
                  // result is always taken, even when empty.
                  if (condition == "notnull" && newels != "")
                  {
                     element = newels;
                  }
                  if (condition == "null" || condition == "anycase")
                  {
                     element = newels;
                  }
                  break;
               case "calculate":   // Calculate [styles; format and element_operands are parsed in Calculate function]
                  newels = Calculate(element, element_operands, newformat, type, debug, utl);
                  if (condition == "notnull" && newels != "")
                  {
                     element = newels;
                  }
                  if (condition == "null" || condition == "anycase")
                  {
                     element = newels;
                  }
                  break;
               case "substring":   // Splice the element with the substring(format: start,len)  -- Just extracts and does nothing more!!
                  newels = IndicesOperation(element, element_operands, "", type, "extract");
                  if (condition == "notnull" && newels != "")
                  {
                     element = newels;
                  }
                  if (condition == "null" || condition == "anycase")
                  {
                     element = newels;
                  }
                  break;
               case "select":      // select Parameters ARE passed to this proc (element_operands)
                  element = Select(elements, selectele[0]);
                  break;
               case "sort":        // sort element
                  element = Sort(elements, ChannelToUpdate.ScrubStrings, operation[0]);
                  break;
               default:
                  break;
            }
         } // --- if (element_operands != null && element_new != null) ---
         // The full escape word "!??!" must be replaced before anything shorter. Partial matches
         // inside other escape words would otherwise corrupt them.
         element = element.Replace("!??!", "|").Replace("!?single!?", "'").Replace("!?double!?", "\"").Replace("!?curll!?", "{").Replace("!?curlr!?", "}").Replace("!?line!?", "\n").Replace("!?tab!?", "\t");      // replace back final specials -- EXACT match for "!??!" otherwise problems occur!!
         if (element.Contains("|"))//-- removal |'s left on left and right side of the string 
         {
            // Only one level of doubled bars is collapsed. "a|||b" becomes "a||b".
            element = element.Replace("||", "|").TrimStart('|').TrimEnd('|');
         }
         if (splitoption) // cater for the "separator" options - BEFORE return (a bit late but its here with all the options!!)
         {
            // The separator is applied last, after every '|'-based step, so no later code has to
            // split on a user separator.
            element = element.Replace("|", separators);
         }
         if (debug && !this.Silent)
         {
            utl.Log("     Element value after operation:");
            utl.Log(element);
         }
         return element;
      }
   }
}
