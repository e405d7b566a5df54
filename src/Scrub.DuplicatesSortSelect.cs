/*
 * Works on multi-value fields held as strings whose entries are joined by '|'. It drops chosen
 * positions from a named set of fields at once, orders entries by a key that configured sort_by
 * operations derive from each entry, and keeps entries that match a text under a chosen operator.
 * It can also extract, drop or overwrite entries by start position, length and stride.
 * removeduplicatefromlinks hands one index list to RemoveElements for every named field, so fields
 * whose entries correspond by position stay aligned. Sort and Select read ElementName, the
 * ChannelToUpdate settings and the sort state kept elsewhere in the class, and
 * ArrayToStringGeneric joins any list with a delimiter.
 */
using System;
using System.Xml.XPath;
using System.Collections;
using System.Web;
using System.Globalization;
using System.Collections.Generic;

namespace LorveTro
{
    partial class Scrub
    {
        #region remove duplicates

        /// <summary>
        /// Takes 0-based positions as strings and a list of field names, and removes those
        /// positions from each named field through RemoveElements. Every field gets the same
        /// positions, so entries that belong together by position across fields stay paired after
        /// the removal. A name that matches no case below leaves every field untouched. Each field
        /// must already be a '|'-joined string for the positions to mean the same entries in all of
        /// them.
        /// </summary>
        private void removeduplicatefromlinks(string[] linkedelements, string[] str_indices)
        {
            // The positions are parsed once before any field is touched, so a bad entry throws
            // before a single field has changed.
            int[] indices = new int[str_indices.Length];
            int i = 0;

            for (i = 0; i < str_indices.Length; i++)
            {
                // Int16.Parse throws FormatException on text that is not a whole number and
                // OverflowException outside -32768 to 32767. A negative position parses but
                // matches no entry in RemoveElements, so it removes nothing.
                indices[i] = Int16.Parse(str_indices[i]);	// convert to int
            }

            // This instance only writes the debug log lines.
            Utils u = new Utils(config, true);
            // Names are handled in the order given, and a repeated name makes a second pass over
            // an already shortened field. For example, "a|b|c|d" with position 0 listed twice
            // becomes "b|c|d" and then "c|d".
            foreach (string marker in linkedelements)
            {
                if (debug)
                {
                    u.Log("  Linked element: " + marker);
                }

                // The match is exact and case-sensitive. Most index_ names update an m_index
                // field, while index_urlshow, index_urlsubdetail, index_urlchannellogo,
                // index_date, index_start, index_stop and index_duration update the fields without
                // that prefix.
                switch (marker)
                {
                    case "index_showsplit":
                        {
                            m_indexshowsplit = RemoveElements(m_indexshowsplit, indices);
                            break;
                        }
                    case "index_urlshow":
                        {
                            m_urlshow = RemoveElements(m_urlshow, indices);
                            break;
                        }
                    // The plain urlsubdetail case further down writes the same m_urlsubdetail
                    // field.
                    case "index_urlsubdetail":
                        {
                            m_urlsubdetail = RemoveElements(m_urlsubdetail, indices);
                            break;
                        }
                    case "index_urlchannellogo":
                        {
                            m_urlchannellogo = RemoveElements(m_urlchannellogo, indices);
                            break;
                        }
                    case "index_date":
                        {
                            m_date = RemoveElements(m_date, indices);
                            break;
                        }
                    case "index_start":
                        {
                            m_start = RemoveElements(m_start, indices);
                            break;
                        }
                    // index_stop and the plain stop case below both write m_stop, as
                    // index_duration and duration both write m_duration.
                    case "index_stop":
                        {
                            m_stop = RemoveElements(m_stop, indices);
                            break;
                        }
                    case "index_duration":
                        {
                            m_duration = RemoveElements(m_duration, indices);
                            break;
                        }
                    case "index_title":
                        {
                            m_indextitle = RemoveElements(m_indextitle, indices);
                            break;
                        }

                    case "index_titleoriginal":
                        {
                            m_indextitleoriginal = RemoveElements(m_indextitleoriginal, indices);
                            break;
                        }

                    case "index_subtitle":
                        {
                            m_indexsubtitle = RemoveElements(m_indexsubtitle, indices);
                            break;
                        }

                    case "index_description":
                        {
                            m_indexdescription = RemoveElements(m_indexdescription, indices);
                            break;
                        }

                    case "index_director":
                        {
                            m_indexdirector = RemoveElements(m_indexdirector, indices);
                            break;
                        }

                    case "index_actor":
                        {
                            m_indexactor = RemoveElements(m_indexactor, indices);
                            break;
                        }

                    case "index_presenter":
                        {
                            m_indexpresenter = RemoveElements(m_indexpresenter, indices);
                            break;
                        }
                    case "index_writer":
                        {
                            m_indexwriter = RemoveElements(m_indexwriter, indices);
                            break;
                        }
                    case "index_composer":
                        {
                            m_indexcomposer = RemoveElements(m_indexcomposer, indices);
                            break;
                        }
                    case "index_commentator":
                        {
                            m_indexcommentator = RemoveElements(m_indexcommentator, indices);
                            break;
                        }
                    case "index_producer":
                        {
                            m_indexproducer = RemoveElements(m_indexproducer, indices);
                            break;
                        }
                    case "index_rating":
                        {
                            m_indexrating = RemoveElements(m_indexrating, indices);
                            break;
                        }
                    case "index_ratingicon":
                        {
                            m_indexratingicon = RemoveElements(m_indexratingicon, indices);
                            break;
                        }
                    case "index_category":
                        {
                            m_indexcategory = RemoveElements(m_indexcategory, indices);
                            break;
                        }
                    case "index_productiondate":
                        {
                            m_indexproductiondate = RemoveElements(m_indexproductiondate, indices);
                            break;
                        }

                    case "index_starrating":
                        {
                            m_indexstarrating = RemoveElements(m_indexstarrating, indices);
                            break;
                        }

                    // Both index_episode and the plain episode case write fields ending in
                    // episodenum rather than episode.
                    case "index_episode":
                        {
                            m_indexepisodenum = RemoveElements(m_indexepisodenum, indices);
                            break;
                        }
                    case "index_showicon":
                        {
                            m_indexshowicon = RemoveElements(m_indexshowicon, indices);
                            break;
                        }
                    case "index_videoaspect":
                        {
                            m_indexvideoaspect = RemoveElements(m_indexvideoaspect, indices);
                            break;
                        }
                    case "index_videoquality":
                        {
                            m_indexvideoquality = RemoveElements(m_indexvideoquality, indices);
                            break;
                        }

                    case "index_subtitles":
                        {
                            m_indexsubtitles = RemoveElements(m_indexsubtitles, indices);
                            break;
                        }

                    case "index_premiere":
                        {
                            m_indexpremiere = RemoveElements(m_indexpremiere, indices);
                            break;
                        }

                    case "index_previousshown":
                        {
                            m_indexpreviousshown = RemoveElements(m_indexpreviousshown, indices);
                            break;
                        }
                    case "index_temp_1":
                        {
                            m_indextemp_1 = RemoveElements(m_indextemp_1, indices);
                            break;
                        }
                    case "index_temp_2":
                        {
                            m_indextemp_2 = RemoveElements(m_indextemp_2, indices);
                            break;
                        }
                    case "index_temp_3":
                        {
                            m_indextemp_3 = RemoveElements(m_indextemp_3, indices);
                            break;
                        }
                    case "index_temp_4":
                        {
                            m_indextemp_4 = RemoveElements(m_indextemp_4, indices);
                            break;
                        }
                    case "index_temp_5":
                        {
                            m_indextemp_5 = RemoveElements(m_indextemp_5, indices);
                            break;
                        }
                    case "index_temp_6":
                        {
                            m_indextemp_6 = RemoveElements(m_indextemp_6, indices);
                            break;
                        }

                    case "index_site_id":
                        {
                            m_indexsiteid = RemoveElements(m_indexsiteid, indices);
                            break;
                        }
                    case "index_site_channel":
                        {
                            m_indexsitechannel = RemoveElements(m_indexsitechannel, indices);
                            break;
                        }
                    case "index_variable_element":
                        {
                            m_indexvariableelement = RemoveElements(m_indexvariableelement, indices);
                            break;
                        }
                    // url_index has its own field, m_urlindex, apart from the index_url names
                    // above.
                    case "url_index":
                        {
                            m_urlindex = RemoveElements(m_urlindex, indices);
                            break;
                        }
                    case "stop":
                        {
                            m_stop = RemoveElements(m_stop, indices);
                            break;
                        }
                    case "duration":
                        {
                            m_duration = RemoveElements(m_duration, indices);
                            break;
                        }
                    case "urlsubdetail":
                        {
                            m_urlsubdetail = RemoveElements(m_urlsubdetail, indices);
                            break;
                        }

                    case "title":
                        {
                            m_title = RemoveElements(m_title, indices);
                            break;
                        }

                    case "titleoriginal":
                        {
                            m_titleoriginal = RemoveElements(m_titleoriginal, indices);
                            break;
                        }

                    case "description":
                        {
                            m_description = RemoveElements(m_description, indices);
                            break;
                        }

                    case "director":
                        {
                            m_director = RemoveElements(m_director, indices);
                            break;
                        }

                    case "actor":
                        {
                            m_actor = RemoveElements(m_actor, indices);
                            break;
                        }

                    case "presenter":
                        {
                            m_presenter = RemoveElements(m_presenter, indices);
                            break;
                        }
                    case "writer":
                        {
                            m_writer = RemoveElements(m_writer, indices);
                            break;
                        }
                    case "composer":
                        {
                            m_composer = RemoveElements(m_composer, indices);
                            break;
                        }
                    case "commentator":
                        {
                            m_commentator = RemoveElements(m_commentator, indices);
                            break;
                        }
                    case "producer":
                        {
                            m_producer = RemoveElements(m_producer, indices);
                            break;
                        }
                    case "rating":
                        {
                            m_rating = RemoveElements(m_rating, indices);
                            break;
                        }
                    case "ratingicon":
                        {
                            m_ratingicon = RemoveElements(m_ratingicon, indices);
                            break;
                        }
                    case "category":
                        {
                            m_category = RemoveElements(m_category, indices);
                            break;
                        }
                    case "productiondate":
                        {
                            m_productiondate = RemoveElements(m_productiondate, indices);
                            break;
                        }

                    case "starrating":
                        {
                            m_starrating = RemoveElements(m_starrating, indices);
                            break;
                        }

                    case "episode":
                        {
                            m_episodenum = RemoveElements(m_episodenum, indices);
                            break;
                        }
                    case "showicon":
                        {
                            m_showicon = RemoveElements(m_showicon, indices);
                            break;
                        }
                    case "videoaspect":
                        {
                            m_videoaspect = RemoveElements(m_videoaspect, indices);
                            break;
                        }
                    case "videoquality":
                        {
                            m_videoquality = RemoveElements(m_videoquality, indices);
                            break;
                        }

                    case "subtitles":
                        {
                            m_subtitles = RemoveElements(m_subtitles, indices);
                            break;
                        }

                    case "premiere":
                        {
                            m_premiere = RemoveElements(m_premiere, indices);
                            break;
                        }

                    case "previousshown":
                        {
                            m_previousshown = RemoveElements(m_previousshown, indices);
                            break;
                        }
                    case "temp_1":
                        {
                            m_temp_1 = RemoveElements(m_temp_1, indices);
                            break;
                        }
                    case "temp_2":
                        {
                            m_temp_2 = RemoveElements(m_temp_2, indices);
                            break;
                        }
                    case "temp_3":
                        {
                            m_temp_3 = RemoveElements(m_temp_3, indices);
                            break;
                        }
                    case "temp_4":
                        {
                            m_temp_4 = RemoveElements(m_temp_4, indices);
                            break;
                        }
                    case "temp_5":
                        {
                            m_temp_5 = RemoveElements(m_temp_5, indices);
                            break;
                        }
                    case "temp_6":
                        {
                            m_temp_6 = RemoveElements(m_temp_6, indices);
                            break;
                        }
                    // The subdetail_ names mirror the plain names one for one, each writing its
                    // m_subdetail field.
                    case "subdetail_title":
                        {
                            m_subdetailtitle = RemoveElements(m_subdetailtitle, indices);
                            break;
                        }
                    case "subdetail_subtitle":
                        {
                            m_subdetailsubtitle = RemoveElements(m_subdetailsubtitle, indices);
                            break;
                        }

                    case "subdetail_description":
                        {
                            m_subdetaildescription = RemoveElements(m_subdetaildescription, indices);
                            break;
                        }

                    case "subdetail_director":
                        {
                            m_subdetaildirector = RemoveElements(m_subdetaildirector, indices);
                            break;
                        }

                    case "subdetail_actor":
                        {
                            m_subdetailactor = RemoveElements(m_subdetailactor, indices);
                            break;
                        }

                    case "subdetail_presenter":
                        {
                            m_subdetailpresenter = RemoveElements(m_subdetailpresenter, indices);
                            break;
                        }
                    case "subdetail_writer":
                        {
                            m_subdetailwriter = RemoveElements(m_subdetailwriter, indices);
                            break;
                        }
                    case "subdetail_composer":
                        {
                            m_subdetailcomposer = RemoveElements(m_subdetailcomposer, indices);
                            break;
                        }
                    case "subdetail_commentator":
                        {
                            m_subdetailcommentator = RemoveElements(m_subdetailcommentator, indices);
                            break;
                        }
                    case "subdetail_producer":
                        {
                            m_subdetailproducer = RemoveElements(m_subdetailproducer, indices);
                            break;
                        }
                    case "subdetail_rating":
                        {
                            m_subdetailrating = RemoveElements(m_subdetailrating, indices);
                            break;
                        }
                    case "subdetail_ratingicon":
                        {
                            m_subdetailratingicon = RemoveElements(m_subdetailratingicon, indices);
                            break;
                        }
                    case "subdetail_category":
                        {
                            m_subdetailcategory = RemoveElements(m_subdetailcategory, indices);
                            break;
                        }
                    case "subdetail_productiondate":
                        {
                            m_subdetailproductiondate = RemoveElements(m_subdetailproductiondate, indices);
                            break;
                        }

                    case "subdetail_starrating":
                        {
                            m_subdetailstarrating = RemoveElements(m_subdetailstarrating, indices);
                            break;
                        }

                    case "subdetail_episode":
                        {
                            m_subdetailepisodenum = RemoveElements(m_subdetailepisodenum, indices);
                            break;
                        }
                    case "subdetail_showicon":
                        {
                            m_subdetailshowicon = RemoveElements(m_subdetailshowicon, indices);
                            break;
                        }
                    case "subdetail_videoaspect":
                        {
                            m_subdetailvideoaspect = RemoveElements(m_subdetailvideoaspect, indices);
                            break;
                        }
                    case "subdetail_videoquality":
                        {
                            m_subdetailvideoquality = RemoveElements(m_subdetailvideoquality, indices);
                            break;
                        }

                    case "subdetail_subtitles":
                        {
                            m_subdetailsubtitles = RemoveElements(m_subdetailsubtitles, indices);
                            break;
                        }

                    case "subdetail_premiere":
                        {
                            m_subdetailpremiere = RemoveElements(m_subdetailpremiere, indices);
                            break;
                        }

                    case "subdetail_previousshown":
                        {
                            m_subdetailpreviousshown = RemoveElements(m_subdetailpreviousshown, indices);
                            break;
                        }
                    case "subdetail_temp_1":
                        {
                            m_subdetailtemp_1 = RemoveElements(m_subdetailtemp_1, indices);
                            break;
                        }
                    case "subdetail_temp_2":
                        {
                            m_subdetailtemp_2 = RemoveElements(m_subdetailtemp_2, indices);
                            break;
                        }
                    case "subdetail_temp_3":
                        {
                            m_subdetailtemp_3 = RemoveElements(m_subdetailtemp_3, indices);
                            break;
                        }
                    case "subdetail_temp_4":
                        {
                            m_subdetailtemp_4 = RemoveElements(m_subdetailtemp_4, indices);
                            break;
                        }
                    case "subdetail_temp_5":
                        {
                            m_subdetailtemp_5 = RemoveElements(m_subdetailtemp_5, indices);
                            break;
                        }
                    case "subdetail_temp_6":
                        {
                            m_subdetailtemp_6 = RemoveElements(m_subdetailtemp_6, indices);
                            break;
                        }
                    // From x_title on, each case reads a property of PostProcess.mdbscrub, passes
                    // it through RemoveElements and assigns the result back to that property,
                    // rather than to a field of this class.
                    case "x_title":
                        {
                            PostProcess.mdbscrub.XTitle = RemoveElements(PostProcess.mdbscrub.XTitle, indices);
                            break;
                        }

                    case "x_subtitle":
                        {
                            PostProcess.mdbscrub.XSubTitle = RemoveElements(PostProcess.mdbscrub.XSubTitle, indices);
                            break;
                        }

                    case "x_productiondate":
                        {
                            PostProcess.mdbscrub.XProductionDate = RemoveElements(PostProcess.mdbscrub.XProductionDate, indices);
                            break;
                        }

                    case "x_actor":
                        {
                            PostProcess.mdbscrub.XActor = RemoveElements(PostProcess.mdbscrub.XActor, indices);
                            break;
                        }

                    case "x_director":
                        {
                            PostProcess.mdbscrub.XDirector = RemoveElements(PostProcess.mdbscrub.XDirector, indices);
                            break;
                        }
                    // url_primarysearch writes UrlPrimary, and url_mdb_p1 to url_mdb_p6 write
                    // UrlP1 to UrlP6 in the same way.
                    case "url_primarysearch":
                        {
                            PostProcess.mdbscrub.UrlPrimary = RemoveElements(PostProcess.mdbscrub.UrlPrimary, indices);
                            break;
                        }

                    case "url_mdb_p1":
                        {
                            PostProcess.mdbscrub.UrlP1 = RemoveElements(PostProcess.mdbscrub.UrlP1, indices);
                            break;
                        }

                    case "url_mdb_p2":
                        {
                            PostProcess.mdbscrub.UrlP2 = RemoveElements(PostProcess.mdbscrub.UrlP2, indices);
                            break;
                        }
                    case "url_mdb_p3":
                        {
                            PostProcess.mdbscrub.UrlP3 = RemoveElements(PostProcess.mdbscrub.UrlP3, indices);
                            break;
                        }
                    case "url_mdb_p4":
                        {
                            PostProcess.mdbscrub.UrlP4 = RemoveElements(PostProcess.mdbscrub.UrlP4, indices);
                            break;
                        }
                    case "url_mdb_p5":
                        {
                            PostProcess.mdbscrub.UrlP5 = RemoveElements(PostProcess.mdbscrub.UrlP5, indices);
                            break;
                        }
                    case "url_mdb_p6":
                        {
                            PostProcess.mdbscrub.UrlP6 = RemoveElements(PostProcess.mdbscrub.UrlP6, indices);
                            break;
                        }

                    case "show_id":
                        {
                            PostProcess.mdbscrub.ShowId = RemoveElements(PostProcess.mdbscrub.ShowId, indices);
                            break;
                        }

                    case "mdb_variable_element":
                        {
                            PostProcess.mdbscrub.MdbVariableElement = RemoveElements(PostProcess.mdbscrub.MdbVariableElement, indices);
                            break;
                        }
                    case "mdb_title":
                        {
                            PostProcess.mdbscrub.MdbTitle = RemoveElements(PostProcess.mdbscrub.MdbTitle, indices);
                            break;
                        }

                    case "mdb_subtitle":
                        {
                            PostProcess.mdbscrub.MdbSubTitle = RemoveElements(PostProcess.mdbscrub.MdbSubTitle, indices);
                            break;
                        }

                    case "mdb_productiondate":
                        {
                            PostProcess.mdbscrub.MdbProductionDate = RemoveElements(PostProcess.mdbscrub.MdbProductionDate, indices);
                            break;
                        }

                    case "mdb_actor":
                        {
                            PostProcess.mdbscrub.MdbActor = RemoveElements(PostProcess.mdbscrub.MdbActor, indices);
                            break;
                        }
                    case "mdb_director":
                        {
                            PostProcess.mdbscrub.MdbDirector = RemoveElements(PostProcess.mdbscrub.MdbDirector, indices);
                            break;
                        }
                        
                        
                    case "mdb_starrating":
                        {
                            PostProcess.mdbscrub.MdbStarrating = RemoveElements(PostProcess.mdbscrub.MdbStarrating, indices);
                            break;
                        }
                    case "mdb_starratingvotes":
                        {
                            PostProcess.mdbscrub.MdbStarratingVotes = RemoveElements(PostProcess.mdbscrub.MdbStarratingVotes, indices);
                            break;
                        }
                    case "mdb_commentsummary":
                        {
                            PostProcess.mdbscrub.MdbCommentSummary = RemoveElements(PostProcess.mdbscrub.MdbCommentSummary, indices);
                            break;
                        }

                    case "mdb_review":
                        {
                            PostProcess.mdbscrub.MdbReview = RemoveElements(PostProcess.mdbscrub.MdbReview, indices);
                            break;
                        }

                    case "mdb_plot":
                        {
                            PostProcess.mdbscrub.MdbPlot = RemoveElements(PostProcess.mdbscrub.MdbPlot, indices);
                            break;
                        }

                    case "mdb_description":
                        {
                            PostProcess.mdbscrub.MdbDescription = RemoveElements(PostProcess.mdbscrub.MdbDescription, indices);
                            break;
                        }

                    case "mdb_showicon":
                        {
                            PostProcess.mdbscrub.MdbShowicon = RemoveElements(PostProcess.mdbscrub.MdbShowicon, indices);
                            break;
                        }
                    case "mdb_temp_1":
                        {
                            PostProcess.mdbscrub.MdbTemp_1 = RemoveElements(PostProcess.mdbscrub.MdbTemp_1, indices);
                            break;
                        }
                    case "mdb_temp_2":
                        {
                            PostProcess.mdbscrub.MdbTemp_2 = RemoveElements(PostProcess.mdbscrub.MdbTemp_2, indices);
                            break;
                        }
                    case "mdb_temp_3":
                        {
                            PostProcess.mdbscrub.MdbTemp_3 = RemoveElements(PostProcess.mdbscrub.MdbTemp_3, indices);
                            break;
                        }
                    case "mdb_temp_4":
                        {
                            PostProcess.mdbscrub.MdbTemp_4 = RemoveElements(PostProcess.mdbscrub.MdbTemp_4, indices);
                            break;
                        }
                    case "mdb_temp_5":
                        {
                            PostProcess.mdbscrub.MdbTemp_5 = RemoveElements(PostProcess.mdbscrub.MdbTemp_5, indices);
                            break;
                        }
                    case "mdb_temp_6":
                        {
                            PostProcess.mdbscrub.MdbTemp_6 = RemoveElements(PostProcess.mdbscrub.MdbTemp_6, indices);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Splits the '|'-joined string, keeps each entry whose 0-based position is not in indices,
        /// and joins the kept entries with '|' in their original order. For example, "a|b|c|d" with
        /// indices {1, 3} gives "a|c". Positions past the end, negative positions and repeated
        /// positions have no effect. Removing every entry gives "". Unlike Sort, Select and
        /// ArrayToStringGeneric's callers, the result carries no trailing '|'.
        /// </summary>
        public string RemoveElements(string multielement, int[] indices)
        {
            // This instance only serves the debug log lines around the operation.
            Utils u = new Utils(config, true);
            if (debug)
            {
                u.Log("     Element before the operation:");
                u.Log(multielement);
            }

            // An empty string skips the split and is returned unchanged. A null string passes this
            // test and throws NullReferenceException at Split.
            if (multielement != "")
            {
                string[] elements = multielement.Split('|');
                multielement = "";
                for (int index = 0; index < elements.Length; index++)
                {
                    bool duplicate = false;
                    // The whole index list is scanned for every entry, so the work grows with the
                    // number of entries times the number of indices.
                    foreach (int i in indices)
                    {
                        if (i == index)
                        {
                            duplicate = true;
                        }
                    }
                    if (!duplicate)
                    {
                        // Each kept entry is followed by '|', empty entries included. So "a||b"
                        // with indices {0} first becomes "|b|" and is then trimmed to "|b".
                        multielement = multielement + elements[index] + '|';
                    }
                }
                // Drops the separator added after the last kept entry, if any entry is kept.
                if (multielement != "") { multielement = multielement.Substring(0, multielement.Length - 1); }
            }
            if (debug)
            {
                u.Log("     Element after the operation:");
                u.Log(multielement);
            }
            return multielement;
        }

        #endregion

        #region Sort

        /// <summary>
        /// Orders the entries of unsorted by a key computed from each entry and returns them with
        /// '|' after each one, so a non-empty result ends in '|' and an empty input gives "". The
        /// how text is tested by substring: containing "descending" reverses the order, containing
        /// "string" compares keys as text, and otherwise keys are parsed as long integers. The key
        /// settings are the sort_by entries in scrubstrings that name ElementName as their target,
        /// so ElementName must be set before the call.
        /// </summary>
        private string Sort(string[] unsorted, SiteIni scrubstrings, string how)
        {
            Utils myUtils = new Utils();
            string res = "";
            string mode = "ascending";
            if (how.Contains("descending"))
            {
                mode = "descending";
            }

            string type = "int";
            if (how.Contains("string"))
            {
                type = "string";
            }

            // Stays null when no Sort_By entry targets this element, and is then passed to
            // GetElements as it is.
            string[] sort_by_params = null;
            Dictionary<int, string> sortoperations = new Dictionary<int, string> { };
            int i = 0;
            // The loop does not stop at a match, so when several Sort_By entries target the same
            // element, the last one enumerated wins. The closing quote in the search text means
            // target="title" does not match an entry targeting titleoriginal.
            foreach (KeyValuePair<int, string[]> operation in scrubstrings.Sort_By)
            {
                if (operation.Value[0].Contains("target=\"" + ElementName + "\""))  // is it our sort_by operdator
                {
                    sort_by_params = operation.Value;
                }
            }
            // Every sort_by operation in Operations that targets this element is copied under new
            // keys 0, 1, 2 and so on, in the order they are enumerated.
            foreach (KeyValuePair<int, string> operation in scrubstrings.Operations)
            {
                if (operation.Value.StartsWith("sort_by"))
                {
                    if (operation.Value.Contains("target=\"" + ElementName + "\""))    // find our operation 
                    {
                        sortoperations.Add(i, operation.Value);
                        i++;
                    }
                }
            }

            switch (type)
            {
                case "int":
                    {
                        SortedDictionary<long, string> values = new SortedDictionary<long, string>();
                        foreach (string element in unsorted)
                        {
                            // The three steps must run in this order for each entry. GetElements
                            // stores its result for this entry in m_sort_by, ScrubOperations then
                            // runs the collected sort_by operations, and only then is the key read
                            // back through Sort_By. m_sort_by is overwritten for each entry.
                            m_sort_by = GetElements(element, sort_by_params, false);
                            ScrubOperations(sortoperations, "sort", false, false);
                            // long.TryParse uses the current culture. An entry whose key is not an
                            // integer is logged and left out of the result, so the output can hold
                            // fewer entries than unsorted.
                            if (!long.TryParse(Sort_By, out long sortvalue))
                            {
                                myUtils.Log("Error while sorting " + ElementName + " !");
                                myUtils.Log("cannot convert " + Sort_By + " to integer");
                                myUtils.Log("Try sorting strings instead");
                                myUtils.Log("value skipped!!");
                            }
                            else
                            {
                                try  // under mono, duplicates are thrown here..:(
                                {
                                    values.Add(sortvalue, element);
                                }
                                catch
                                {
                                    // SortedDictionary.Add throws on an existing key. An element
                                    // with an equal key follows the one seen first.
                                    values[sortvalue] = values[sortvalue] + '|' + element;
                                }
                            }
                        }
                        // Ascending appends the groups from the smallest key up. Descending
                        // prepends each group, so the largest key comes first. Entries sharing a
                        // key stay in arrival order either way. For x, y, z with keys 3, 1, 3, the
                        // result is "y|x|z|" ascending and "x|z|y|" descending.
                        if (mode == "ascending")
                        {
                            foreach (KeyValuePair<long, string> element in values)
                            {
                                res += element.Value + '|';
                            }
                        }
                        else if (mode == "descending")
                        {
                            foreach (KeyValuePair<long, string> element in values)
                            {
                                // Each group is prepended as one piece, which reverses the order
                                // of the groups but not the order of the entries inside a group.
                                res = element.Value + '|' + res;
                            }
                        }
                        else
                        {
                            foreach (string element in unsorted)
                            {
                                res += element + '|';
                            }
                        }
                        break;
                    }
                case "string":
                    {
                        // With no comparer given, SortedDictionary uses Comparer<string>.Default.
                        // That is a culture-sensitive comparison under the current culture, not
                        // ScrubStrings.CultureInfo. Numbers held as text sort by character, so
                        // "10" comes before "9".
                        SortedDictionary<string, string> values = new SortedDictionary<string, string>();
                        foreach (string element in unsorted)
                        {
                            // The key steps are the same as in the integer branch, but no entry is
                            // dropped here, since any text, an empty key included, is a valid
                            // string key.
                            m_sort_by = GetElements(element, sort_by_params, false);
                            ScrubOperations(sortoperations, "sort", false, false);
                            // A null key sorts as an empty one.
                            string key = Sort_By ?? "";
                            try   // under mono, duplicates are thrown here..:(
                            {
                                values.Add(key, element);
                            }
                            catch
                            {
                                // An element with an equal key follows the one seen first.
                                values[key] = values[key] + '|' + element;
                            }
                        }
                        // Direction and tie handling work as in the integer branch above.
                        if (mode == "ascending")
                        {
                            foreach (KeyValuePair<string, string> element in values)
                            {
                                res += element.Value + '|';
                            }
                        }
                        else if (mode == "descending")
                        {
                            foreach (KeyValuePair<string, string> element in values)
                            {
                                res = element.Value + '|' + res;
                            }
                        }
                        else
                        {
                            foreach (string element in unsorted)
                            {
                                res += element + '|';
                            }
                        }
                        break;
                    }
            }
            return res;
        }
        #endregion

        #region Select

        /// <summary>
        /// Returns the entries of from that pass one test against a text, each followed by '|', in
        /// their original order. If no entry passes, or the operator is unknown, the result is "".
        /// whathow holds the text and then the operator as its last whitespace-separated word, as
        /// in "The Show" ~. The single-character case-insensitive forms lower both sides with
        /// ScrubStrings.CultureInfo, while the doubled forms compare the text exactly as written.
        /// </summary>
        private string Select(string[] from, string whathow)
        {
            Utils myUtils = new Utils();
            string res = "";

            string[] match = null;
            // Split() with no arguments splits on any whitespace.
            string[] whattodo = whathow.Split();
            // Trailing whitespace makes the last word empty. "abc = " splits into abc, = and an
            // empty word, so how is "" and no case below matches.
            string how = whattodo[whattodo.Length - 1];
            // Everything before the final op and its separator is the text to match, so it may
            // contain spaces itself.
            string what = whathow.Substring(0, Math.Max(0, whathow.Length - how.Length - 1));

            // One quote is stripped at each end independently, so the quotes are optional and
            // inner quotes survive. "The Show" = leaves the text The Show. With no whitespace at
            // all, as in ==, the whole string is the operator and the text is "".
            if (what.StartsWith("\""))
            {
                what = what.Substring(1);
            }
            if (what.EndsWith("\""))
            {
                what = what.Substring(0, what.Length - 1);
            }


            switch (how)
            {
                case "title?":
                    {
                        // title? and name? keep every entry whose score from TitleMatch or
                        // NameMatchLev is strictly above ScrubStrings.TitleMatch. Both use that
                        // same threshold, and all entries above it are kept, not just the
                        // highest-scoring one.
                        match = Array.FindAll(from, part => myUtils.TitleMatch(part, what) > ChannelToUpdate.ScrubStrings.TitleMatch);  // extract best title match  based on what
                        break;
                    }
                case "name?":
                    {
                        match = Array.FindAll(from, part => myUtils.NameMatchLev(part, what) > ChannelToUpdate.ScrubStrings.TitleMatch);  // extract best name match  based on what
                        break;
                    }

                // = lowers both sides with the channel culture and then compares with ==, which is
                // ordinal, so "ABC" matches "abc".
                case "=":
                    {
                        match = Array.FindAll(from, part => part.ToLower(ChannelToUpdate.ScrubStrings.CultureInfo) == what.ToLower(ChannelToUpdate.ScrubStrings.CultureInfo));  // extract equals
                        break;
                    }

                // == is an exact ordinal comparison, so case and accents must match.
                case "==":
                    {
                        match = Array.FindAll(from, part => part == what);  // extract match
                        break;
                    }

                // ~ lowers both sides and then uses Contains, which is ordinal. Every entry
                // contains an empty text, so ~ with nothing before it keeps all entries.
                case "~":
                    {
                        match = Array.FindAll(from, part => part.ToLower(ChannelToUpdate.ScrubStrings.CultureInfo).Contains(what.ToLower(ChannelToUpdate.ScrubStrings.CultureInfo)));  // extract contains
                        break;
                    }

                case "~~":
                    {
                        match = Array.FindAll(from, part => part.Contains(what));  // extract contains
                        break;
                    }

                // StartsWith(string) compares with the current culture after both sides are
                // lowered with the channel culture. An empty text matches every entry here too.
                case "/=":
                    {
                        match = Array.FindAll(from, part => part.ToLower(ChannelToUpdate.ScrubStrings.CultureInfo).StartsWith(what.ToLower(ChannelToUpdate.ScrubStrings.CultureInfo)));   // extract startswith
                        break;
                    }

                // /== tests the start of each entry with case kept, also through a current-culture
                // comparison.
                case "/==":
                    {
                        match = Array.FindAll(from, part => part.StartsWith(what));   // extract startswith
                        break;
                    }
                case "=/":
                    break;
                // ==/ tests the end of each entry with case kept, through a current-culture
                // comparison.
                case "==/":                                  // endswith
                    {
                        match = Array.FindAll(from, part => part.EndsWith(what));   // extract endswith
                        break;
                    }
            }
            // match is still null when how names none of the operators above, and the result is
            // then "".
            if (match != null)
            {
                foreach (String part in match)
                {
                    res = res + part + '|';
                }
            }

            return res;
        }
        #endregion

        #region ArrayToStringGeneric

        /// <summary>
        /// Joins the items of array with delimeter between them and none after the last. Each item
        /// is turned into text by string concatenation, where a null item adds nothing. An item
        /// that is itself an IList&lt;T&gt; is flattened in place by recursion, as when T is object
        /// and an item is an object[]. For example, {1, {2, 3}, 4} with "," gives "1,2,3,4". An
        /// empty list gives "".
        /// </summary>
        public static string ArrayToStringGeneric<T>(IList<T> array, string delimeter)
        {
            string result = "";
            for (int i = 0; i < array.Count; i++)
            {
                if (array[i] is IList<T>)
                {
                    result += ArrayToStringGeneric((IList<T>)array[i], delimeter);
                }
                else
                {
                    result += array[i];
                }

                if (i != array.Count - 1)
                {
                    result += delimeter;
                }
            }

            return result;
        }

        #endregion   // ArrayToStringGeneric
        #region Result

        /// <summary>
        /// Picks entries of sourceels by position. Mode extract returns only the picked entries,
        /// subtract returns all the others, and replace returns every entry with the picked ones
        /// set to newstring. The entries are joined by '|' with no trailing '|'. operators holds
        /// comma-separated start positions, then optionally a length, or length/slice to repeat the
        /// pick every slice entries. Any mode other than these three returns "".
        /// </summary>
        private string Result(string[] sourceels, string mode, string operators, string newstring)
        {
            string res = "";
            int i = 0;
            int number = sourceels.Length;
            int[] startpositions = null;
            int length = 0;
            // slice stays 0 unless a length/slice word sets it, and 0 means no stride.
            int slice = 0;

            // The split is on single spaces, so two spaces in a row add an empty word. "1  2"
            // gives three words and is treated as if no length were given.
            string[] expression = operators.Split(' ');

            // There is one slot per comma-separated start, so "1,3" gives starts 1 and 3. A start
            // that is not an integer, including an empty first word, counts as 0.
            startpositions = new int[expression[0].Split(',').Length]; ;
            for (int j = 0; j < expression[0].Split(',').Length; j++)
            {
                if (!int.TryParse(expression[0].Split(',')[j], out startpositions[j]))
                {
                    startpositions[j] = 0;
                }
            }

            // Only exactly two words carry a length. With one word, or three or more, length
            // becomes the entry count, so each start picks through to the end of the list.
            if (expression.Length == 2)  // length parameter given
            {
                // With a slash, the part before it is the length and the part after it is the
                // stride. Either part that is not an integer becomes 0. The length is then cut
                // down to the stride, so "5/3" picks 3 entries per group.
                if (expression[1].Contains("/"))
                {
                    if (!int.TryParse(expression[1].Split('/')[1], out slice))
                    {
                        slice = 0;
                    }
                    if (!int.TryParse(expression[1].Split('/')[0], out length))
                    {
                        length = 0;
                    }
                    if (length > slice)
                    {
                        length = slice;
                    }
                }
                else
                {
                    // Without a slash, a length that is not an integer becomes 0, which picks
                    // nothing.
                    if (!int.TryParse(expression[1], out length))
                    {
                        length = 0;
                    }
                }
            }
            else
            {
                length = number;
            }

            int max_position = 0;
            int temp = 0;
            // For a positive stride, the loop leaves max_position equal to the entry count modulo
            // the stride. With 10 entries and stride 3 it steps through 10, 7, 4, 1 and -2, and
            // adding 3 back gives 1. With 9 entries it gives 0.
            if (slice != 0)
            {
                do
                {
                    max_position = number - temp * slice;
                    temp++;
                }
                while (max_position >= 0);
                max_position += slice;
            }
            else
            {
                max_position = number;
            }

            // keepindexes collects every picked position, possibly more than once. extractvalues
            // and subtractindexes then hold the picked and unpicked positions once each, in
            // ascending order, under keys 0, 1, 2 and so on.
            Dictionary<int, int> keepindexes = new Dictionary<int, int> { };
            Dictionary<int, int> extractvalues = new Dictionary<int, int> { };
            Dictionary<int, int> subtractindexes = new Dictionary<int, int> { };

            int sub_i = 0;


            // Without a stride, the stride becomes the entry count, so the loop below steps by the
            // whole list. With no entries it stays 0, and nothing is picked.
            if (slice == 0)
            {
                slice = number;
            }

            if (slice != 0)
            {
                foreach (int pos in startpositions)
                {
                    if (pos < 0)
                    {
                        // A negative start is added to max_position. With no stride that is the
                        // entry count, so -2 over 5 entries starts at 3. With 10 entries and
                        // stride 3 it is 1, so -1 starts at 0.
                        i = max_position + pos;
                    }
                    else
                    {
                        i = pos;
                    }
                    // Each pass picks up to length positions from i and then moves i on by the
                    // stride, for as long as sl times the stride stays within the entry count. For
                    // example, 10 entries with "0 1/3" visit i = 0, 3, 6 and 9, so positions 0, 3,
                    // 6 and 9 are picked.
                    for (int sl = 0; sl * slice <= number; sl++)
                    {
                        if (i <= number)
                        {
                            for (int j = 0; j < length; j++)
                            {
                                // Positions past the end, and starts still below 0, are skipped,
                                // so a pick near the end of the list can come out shorter than
                                // length.
                                if ((i + j < number) && (i >= 0))
                                {
                                    // sub_i yields a new key on every Add, so two starts that pick
                                    // the same position do not clash here.
                                    keepindexes.Add(sub_i++, i + j);
                                }
                            }
                        }
                        i += slice;
                    }
                }
            }

            int notextract_index = 0;
            int extract_index = 0;

            // Walking from 0 to number-1 sorts each position into picked or unpicked. The output
            // therefore follows list order whatever order the starts were given in, and a position
            // picked twice appears once. For example, "3,0 1" over a to e extracts "a|d".
            for (i = 0; i < number; i++)
            {
                if (!keepindexes.ContainsValue(i))
                {
                    subtractindexes.Add(notextract_index++, i);
                }
                else
                {
                    extractvalues.Add(extract_index++, i);
                }
            }

            // With entries a to e and operators "1 2", extract gives "b|c", subtract gives
            // "a|d|e", and replace with X gives "a|X|X|d|e".
            switch (mode)
            {
                case "extract":
                    {
                        foreach (KeyValuePair<int, int> element in extractvalues)
                        {
                            res = res + sourceels[element.Value] + '|';
                        }
                        break;
                    }
                case "subtract":
                    {
                        foreach (KeyValuePair<int, int> element in subtractindexes)
                        {
                            res = res + sourceels[element.Value] + '|';
                        }
                        break;
                    }
                case "replace":
                    {
                        foreach (KeyValuePair<int, int> element in extractvalues)
                        {
                            // replace writes into the caller's array itself, so sourceels still
                            // holds newstring at the picked positions after the call returns.
                            sourceels[element.Value] = newstring;
                        }
                        foreach (string element in sourceels)
                        {
                            res = res + element + '|';
                        }
                        break;
                    }
            }

            // Only one final '|' is removed. When the last output entry is itself empty, the
            // separator before it stays, so a followed by an empty entry gives "a|".
            if (res.EndsWith("|"))
            {
                res = res.Substring(0, res.Length - 1);
            }

            return res;
        }
        #endregion
    }
}
