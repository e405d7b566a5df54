/*
 * Plain data holder for one programme. Strings default to "" so that XmlTarget.Insert can leave
 * out an element by comparing with "", while Subtitles, Premiere and PreviousShown default to
 * null, and Insert uses only whether they are null to decide if their element is written.
 */
using System;
using System.Collections.Generic;

namespace LorveTro
{
    /// <summary>
    /// One programme as Program.UpdateChannel builds it for XmlTarget.Insert. The numbered fields
    /// hold one value per number, counted from 0.
    /// </summary>
    class Show
    {
        /// <summary>
        /// Start and Stop are copied as given into the programme attributes, which XmlTarget later
        /// matches by exact string.
        /// </summary>
        public string Start = "";
        public string Stop = "";
        public string Channel = "";
        public string Type = "";
        public string Title = "";
        public string TitleOriginal = "";
        public string TitleLanguage = "";
        public string Lang = "";
        public string SubTitle = "";
        public string Description = "";
        public string ProductionDate = "";
        public string EpisodeNum = "";
        public string EpisodeNumSystem = "";
        public string ShowIcon = "";
        public string VideoAspect = "";
        public string VideoQuality = "";
        public string Subtitles;
        public string SubtitlesType = "";
        public string Premiere;
        public string PreviousShown;
        /// <summary>
        /// One rating system shared by every entry of RatingValue.
        /// </summary>
        public string RatingSystem = "";

        public Dictionary<int, string> Replaces = new Dictionary<int, string>();
        /// <summary>
        /// Insert writes each collection's values in the dictionary's enumeration order and skips
        /// empty strings for categories, credits and star ratings.
        /// </summary>
        public Dictionary<int, string> Category = new Dictionary<int, string>();
        public Dictionary<int, string> Directors = new Dictionary<int, string>();
        public Dictionary<int, string> Actors = new Dictionary<int, string>();
        public Dictionary<int, string> Presenters = new Dictionary<int, string>();
        public Dictionary<int, string> Producers = new Dictionary<int, string>();
        public Dictionary<int, string> Writers = new Dictionary<int, string>();
        public Dictionary<int, string> Composers = new Dictionary<int, string>();
        public Dictionary<int, string> Commentators = new Dictionary<int, string>();
        /// <summary>
        /// RatingIcon and StarRatingSystem are looked up by the same key as the entry in
        /// RatingValue or StarRating that they belong to.
        /// </summary>
        public Dictionary<int, string> RatingValue = new Dictionary<int, string>();
        public Dictionary<int, string> RatingIcon = new Dictionary<int, string>();
        public Dictionary<int, string> StarRating = new Dictionary<int, string>();
        public Dictionary<int, string> StarRatingSystem = new Dictionary<int, string>();
    }
}
