/*
 * Rebuilds one programme element of the guide from the templates of a rex config. Update calls
 * EpgElements on the programme, copies the movie-database values into fields when a scrub result
 * is given, and then calls Rewrite once per element kind. Each Rewrite removes the old elements of
 * that kind and inserts new ones whose text Fill builds by passing each quoted template piece to
 * Expand. The captures therefore happen before any element is removed, and the fixed order of the
 * Rewrite calls decides where newly created elements land.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace LorveTro
{
    partial class PostProcess
    {
        private partial class UpdateXmltv
        {
            /// <summary>
            /// Rewrites the programme node in place: every element that the templates name is
            /// built anew from its templates, with the values of the programme itself and, where
            /// mdbscrub is given, the values found on the movie-database site. Elements without a
            /// template stay as they are.
            /// </summary>
            public void Update(XmlNode xn, MdbScrub mdbscrub, RexConfig rex)
            {
                EpgElements(xn);
                // When mdbscrub is null these fields are not assigned here and keep whatever
                // values they already hold.
                if (mdbscrub != null)
                {
                    mdbshowid = mdbscrub.ShowId;
                    mdbepisodeid = mdbscrub.MdbEpisodeId;
                    mdbepisodenum = mdbscrub.MdbEpisode;
                    mdbtitle = mdbscrub.MdbTitle;
                    mdbsubtitle = mdbscrub.MdbSubTitle;
                    // The rating is stored already scaled and in "value/max" form.
                    mdbstarrating = StarRating(mdbscrub.MdbStarrating);
                    mdbcommentsummary = mdbscrub.MdbCommentSummary;
                    mdbreview = mdbscrub.MdbReview;
                    mdbplot = mdbscrub.MdbPlot;
                    mdbdescription = mdbscrub.MdbDescription;
                    mdbshowicon = mdbscrub.MdbShowicon;
                    mdbdirector = mdbscrub.MdbDirector;
                    mdbactor = mdbscrub.MdbActor;
                    mdbproductiondate = mdbscrub.MdbProductionDate;
                }
                // Without rex the values are captured but xn is left unchanged.
                if (rex == null) { return; }
                Rewrite(xn, null, "title", rex.xTitle, "lang");
                Rewrite(xn, null, "sub-title", rex.xSubTitle, "lang");
                Rewrite(xn, null, "desc", rex.xDescription, "lang");
                Rewrite(xn, null, "credits", rex.xCredits, null);
                // Child elements are rewritten inside the first credits or video element, which
                // Rewrite creates when missing and removes again if it ends up empty.
                Rewrite(xn, "credits", "director", rex.xDirector, null);
                Rewrite(xn, "credits", "actor", rex.xActor, null);
                Rewrite(xn, "credits", "writer", rex.xWriter, null);
                Rewrite(xn, "credits", "producer", rex.xProducer, null);
                Rewrite(xn, "credits", "composer", rex.xComposer, null);
                Rewrite(xn, "credits", "presenter", rex.xPresenter, null);
                Rewrite(xn, "credits", "commentator", rex.xCommentator, null);
                Rewrite(xn, null, "date", rex.xProductionDate, null);
                Rewrite(xn, null, "category", rex.xCategory, "lang");
                Rewrite(xn, null, "episode-num", rex.xEpisode, null);
                Rewrite(xn, "video", "aspect", rex.xAspect, null);
                Rewrite(xn, "video", "quality", rex.xQuality, null);
                Rewrite(xn, null, "rating", rex.xRating, null);
                Rewrite(xn, null, "star-rating", rex.xStarRating, "system");
                Rewrite(xn, null, "review", rex.xReview, "type");
            }

            /// <summary>
            /// The site's rating scaled by the MDB config: value * multiply - subtract, at most
            /// max, written as "value/max".
            /// </summary>
            private string StarRating(string rating)
            {
                float value;
                // A missing MDB config or a rating that is not an invariant-culture number, such
                // as "7,5", returns the rating unchanged.
                if (mdbconfig == null || !float.TryParse(rating, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) { return rating; }
                // For example rating "3.5" with multiply 2, subtract 1 and max 10 gives 6, written
                // "6/10"; multiply 4 would give min(13, 10), written "10/10".
                value = Math.Min(value * mdbconfig.StarRatingMultiply - mdbconfig.StarRatingSubtract, mdbconfig.StarRatingMax);
                return value.ToString("0.#", CultureInfo.InvariantCulture) + "/" + mdbconfig.StarRatingMax.ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Joins the expanded pieces of a template. Pieces in quotes are placeholders, the
            /// others literal text; a template whose placeholders are all empty gives "".
            /// </summary>
            public string Fill(string[] template)
            {
                string text = "";
                bool placeholder = false;
                bool value = false;
                // template[0] is the attribute value, such as a language, and is never expanded;
                // the pieces start at index 1.
                for (int i = 1; i < template.Length; i++)
                {
                    // A piece containing a single quote is a placeholder and is trimmed before
                    // expansion; literal pieces are kept untrimmed so their spaces survive.
                    if (template[i].Contains("'"))
                    {
                        string piece = Expand(template[i].Trim());
                        placeholder = true;
                        if (piece != "") { value = true; }
                        text += piece;
                    }
                    else { text += template[i]; }
                }
                // If a template's placeholders all expand to "", its literal text is dropped too;
                // if only the first of two expands, to "Abc", with literal " - " between them, the
                // result is "Abc -" after the trim.
                if (placeholder && !value) { return ""; }
                // The markers are replaced only after expansion, so literal text can carry a quote
                // or braces without the quote marking it as a placeholder.
                return text.Replace("sreal", "'").Replace("lreal", "{").Replace("rreal", "}").Trim();
            }

            private void Rewrite(XmlNode xn, string parentname, string name, Dictionary<int, string[]> templates, string attribute)
            {
                // A kind without templates keeps its existing elements untouched.
                if (templates == null || templates.Count == 0) { return; }
                XmlNode parent = xn;
                if (parentname != null)
                {
                    parent = xn.SelectSingleNode(parentname);
                    if (parent == null) { parent = xn.AppendChild(xn.OwnerDocument.CreateElement(parentname)); }
                }
                XmlNodeList old = parent.SelectNodes(name);
                // New elements go where the first old one stood, or at the end of parent; a null
                // anchor, when the first old element was the first child or parent is empty, makes
                // them prepend.
                XmlNode after = old.Count > 0 ? old[0].PreviousSibling : parent.LastChild;
                foreach (XmlNode o in new Utils.Isolator(old)) { parent.RemoveChild(o); }
                foreach (string[] template in templates.Values)
                {
                    // Values joined by '|', such as several actors, become one element each.
                    foreach (string text in Fill(template).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        XmlElement element = xn.OwnerDocument.CreateElement(name);
                        // The attribute is written only for kinds that name one and templates
                        // whose first entry is not empty.
                        if (attribute != null && template[0] != "") { element.SetAttribute(attribute, template[0]); }
                        // These two kinds carry their text in a value child element rather than
                        // directly.
                        if (name == "rating" || name == "star-rating")
                        { element.AppendChild(xn.OwnerDocument.CreateElement("value")).InnerText = text.Trim(); }
                        else { element.InnerText = text.Trim(); }
                        // Each new element becomes the next anchor, so elements keep template
                        // order and split order.
                        after = after == null ? parent.PrependChild(element) : parent.InsertAfter(element, after);
                    }
                }
                // A credits or video parent left with no children is removed; xn itself is never
                // removed.
                if (!parent.HasChildNodes && parent != xn) { xn.RemoveChild(parent); }
            }
        }
    }
}
