/*
 * Reads a JSON response into a PlanetInfo. It takes sound_link and timestamp from "result", then
 * builds one PlanetItem for each "planet" entry, with nested details, links and answers. A detail
 * is kept only if it has at least one seeMoreLinks entry and its content_id has not been seen
 * before under any planet. Each kept detail gets an extra type-4 closing link. A planet is kept
 * only if at least one of its details survives and its content_id is new. The last parsed text and
 * result stay on the parser in Json and Result.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using PeldaNor;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// One answer of a link, read as text plus the JSON isValid flag.
    /// </summary>
    public class AnswerInfo
    {
        public string answer { get; set; }

        public bool isValid { get; set; }
    }

    public class LinkInfo
    {
        /// <summary>
        /// The type read from JSON, or 4 for the closing entry that Parse adds.
        /// </summary>
        public int type { get; set; }

        public string link { get; set; }

        public string text { get; set; }

        public string action_text { get; set; }

        public IList<AnswerInfo> answers { get; set; }

        public string thumbnail { get; set; }

    }

    public class DetailInfo
    {
        public int content_id { get; set; }

        public string title { get; set; }

        public string text { get; set; }

        public string detailImage { get; set; }

        public string locationImage { get; set; }

        public string location { get; set; }

        public string circleImage { get; set; }

        /// <summary>
        /// Filled from seeMoreLinks, with the parser's closing entry added last.
        /// </summary>
        public List<LinkInfo> linkList { get; set; }

        /// <summary>
        /// Parse does not fill this.
        /// </summary>
        public List<string> postRoll { get; set; }

        public int age { get; set; }

        public string englishTitle { get; set; }
    }

    public class PlanetItem
    {
        public int age { get; set; }
        public int content_id { get; set; }

        public string thumbnail { get; set; }

        public double latitude { get; set; }

        public double longitude { get; set; }

        /// <summary>
        /// Parse sets this and UnAnsweredItems to empty dictionaries and adds nothing to them.
        /// </summary>
        public Dictionary<int, DetailInfo> AnsweredItems { get; set; }

        public Dictionary<int, DetailInfo> UnAnsweredItems { get; set; }

        public List<DetailInfo> details { get; set; }

    }

    public class PlanetInfo
    {
        public string sound_link { get; set; }

        /// <summary>
        /// Parse does not set this.
        /// </summary>
        public string last_update_sound { get; set; }

        public string timestamp { get; set; }

        public List<PlanetItem> planetItems { get; set; }
    }

    public class PlanetParser:IParse<PlanetInfo>
    {
        public string Json { get; private set; }

        public PlanetInfo Result { get; private set; }

        #region IParse implementation

        public PlanetInfo Parse(string json)
        {
            this.Json = json;
            var jsonNode = JSON.Parse(json);
            var jsonResult = jsonNode["result"];
            this.Log("Result count: " + jsonResult.Count);

            Result = new PlanetInfo();
            Result.planetItems = new List<PlanetItem>();

            Result.sound_link = jsonResult["sound_link"];
            Result.timestamp = jsonResult["timestamp"];
            var planets = jsonResult["planet"];

            // These seen-id lists are shared by all planets, so the first detail with a given id
            // wins, even under another planet.
            List<int> addedContentList = new List<int>();
            List<int> addedDitailInfoList = new List<int>();

            foreach (JSONNode planetint in planets.Children)
            {
                PlanetItem planetItem = new PlanetItem();

                planetItem.age = planetint["age"].AsInt;
                planetItem.content_id = planetint["content_id"].AsInt;                          
                planetItem.thumbnail = planetint["thumbnail"].Value;
                planetItem.latitude = planetint["latitude"].AsDouble;
                planetItem.longitude = planetint["longitude"].AsDouble;


                planetItem.UnAnsweredItems = new Dictionary<int, DetailInfo>();
                planetItem.AnsweredItems = new Dictionary<int, PeldaNor.DetailInfo>();

                planetItem.details = new List<DetailInfo>();

                var details = planetint["details"];
                foreach (JSONNode detailint in details.Children)
                {
                    DetailInfo detailItem = new DetailInfo();
                    detailItem.age = detailint["age"].AsInt;
                    detailItem.content_id = detailint["content_id"].AsInt;
                    detailItem.title = detailint["title"].Value;
                    detailItem.text = detailint["text"].Value;
                    detailItem.detailImage = detailint["detailImage"].Value;
                    detailItem.locationImage = detailint["locationImage"].Value;
                    detailItem.location = detailint["location"].Value;
                    detailItem.circleImage = detailint["circleImage"].Value;
                    detailItem.englishTitle = detailint["englishTitle"].Value;

                    detailItem.linkList = new List<LinkInfo>();

                    var links = detailint["seeMoreLinks"];

                    foreach (JSONNode linkint in links.Children)
                    {
                        LinkInfo linkItem = new LinkInfo();
                        linkItem.type = linkint["type"].AsInt;
                        linkItem.link = linkint["link"].Value;
                        linkItem.text = linkint["text"].Value;
                        linkItem.action_text = linkint["action_text"].Value;

                        linkItem.answers = new List<AnswerInfo>();

                        var answers = linkint["answers"];

                        foreach (JSONNode answerint in answers.Children)
                        {
                            AnswerInfo answerItem = new AnswerInfo();
                            answerItem.answer = answerint["answer"].Value;
                            answerItem.isValid = answerint["isValid"].AsBool;

                            linkItem.answers.Add(answerItem);
                        }

                        detailItem.linkList.Add(linkItem);
                    }




                    // Add end of game content
                    if (links.Count > 0)
                    {
                        LinkInfo endOfGameItem = new LinkInfo();
                        endOfGameItem.type = 4;
                        // The closing entry reuses the first link's URL, with localized finish and
                        // back texts.
                        endOfGameItem.link = links[0]["link"].Value;
                        endOfGameItem.text = Singleton<MKLanguageManager>.Instance.GetTextValue("quiz_finish_message");
                        endOfGameItem.action_text = Singleton<MKLanguageManager>.Instance.GetTextValue("BUTTON_BACK");

                        detailItem.linkList.Add(endOfGameItem);

                        // A repeated detail id is dropped here, after its links were already
                        // parsed.
                        if (!addedDitailInfoList.Contains(detailItem.content_id))
                        {
                            planetItem.details.Add(detailItem);
                            addedDitailInfoList.Add(detailItem.content_id);
                        }
                    }
                }

				// A planet whose details were all dropped is skipped before its id is recorded, so
				// a later planet with the same id can still be added.
				if (planetItem.details.Count > 0)
				{
					if (!addedContentList.Contains(planetItem.content_id))
					{
						Result.planetItems.Add(planetItem);
						addedContentList.Add(planetItem.content_id);
					}
				}
            }
            return Result;
        }

        #endregion






    }
}
