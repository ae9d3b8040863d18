/*
 * Picks quiz questions for a continent from two pools that persist across calls in static fields,
 * so LoadQuestions must run before any other call. Remote questions are ids taken from the quiz
 * DB's regions. Local questions are generated flag quizzes, one for each question template and
 * answer entry pair. In both pools, ids the planet database already records as answered are
 * dropped. GetQuestion alternates two remote picks with one local pick and falls back across
 * pools. When nothing is left, it regenerates everything and clears the saved answers.
 * RegisterAnsweredQuestion removes a question from its pool and records it in the database.
 */
using Cynero.Utilities;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cynero.MK.Planet
{
    public static class QuestionManager
    {
        private static PlanetQuizDB s_QuizDb;
        private static PlanetDatabase s_PlanetDb;
        /// <summary>
        /// Unanswered remote question ids keyed by continent; built in LoadQuestions and
        /// ResetQuestions, shrunk by RegisterAnsweredQuestion.
        /// </summary>
        private static Dictionary<Continents, List<string>> s_AvailableRemoteQuestions;
        /// <summary>
        /// Unanswered generated local questions; entries are removed one at a time as they are
        /// answered.
        /// </summary>
        private static List<Question> s_AvailableLocalQuestions;
        /// <summary>
        /// With s_RemoteCounter, this drives the remote, remote, local rhythm in GetQuestion; the
        /// flag starts true so the first pick prefers remote.
        /// </summary>
        private static bool s_NextIsRemote = true;
        private static int s_RemoteCounter;

        public static void LoadQuestions(PlanetQuizDB quizDb, PlanetDatabase planetDb)
        {
            s_QuizDb = quizDb;
            s_PlanetDb = planetDb;
            // These are all remote ids regardless of answer history; the filtering happens in the
            // loop below.
            var allQuestions = GenerateRemoteQuestions();
            var answeredQuestions = s_PlanetDb.AnsweredRemoteQuestionsIds;
            s_AvailableLocalQuestions = GenerateLocalQuestions();

            s_AvailableRemoteQuestions = new Dictionary<Continents, List<string>>();
            foreach (var continentKey in allQuestions)
            {
                s_AvailableRemoteQuestions.Add(continentKey.Key, new List<string>());
                foreach (var question in continentKey.Value)
                {
                    if (!answeredQuestions.Contains(question))
                        s_AvailableRemoteQuestions[continentKey.Key].Add(question);
                }
            }
            // When every question has been answered, everything is regenerated and the saved
            // answer history is wiped, so play can continue.
            if (s_AvailableRemoteQuestions.Sum(question => question.Value.Count) == 0 && s_AvailableLocalQuestions.Count == 0)
                ResetQuestions();
        }

        private static Dictionary<Continents, List<string>> GenerateRemoteQuestions()
        {
            var returnValue = new Dictionary<Continents, List<string>>();

            // Dictionary.Add throws if two regions share a ContinentType.
            foreach (var region in s_QuizDb.Regions) // By continent
            {
                returnValue.Add(region.ContinentType, new List<string>());
                // Each id goes under the question's own ContinentType, which must already be a key
                // added by some region.
                foreach (var q in region.Questions) // All questions and choices now in the continent
                    returnValue[q.ContinentType].Add(q.Id);
            }

            return returnValue;
        }
        
        private static List<Question> GenerateLocalQuestions(bool includeAll = false)
        {
            // Local answers are tracked separately from remote ones in the planet database.
            var localAnsweredQuestions = s_PlanetDb.AnsweredLocalQuestionsIds;
            
            // Get ALL available questions from the database
            var returnValue = new List<Question>();
            foreach (var questionEntry in s_QuizDb.Questions)
            {
                // Every question template is paired with every answer entry, so T templates and A
                // entries yield up to T times A questions.
                for (int i = 0; i < s_QuizDb.Answers.Count; i++)
                {
                    var answerEntry = s_QuizDb.Answers[i];

                    // With prefix "P", template "0" and entry "7", the id is "P07"; this id is
                    // what the database stores as answered.
                    var questionId = $"{s_QuizDb.CustomPrefixId}{questionEntry.Id}{answerEntry.Id}";

                    // Passing includeAll skips the history filter, which ResetQuestions relies on.
                    if (includeAll || !localAnsweredQuestions.Contains(questionId))
                    {
                        // this question has NOT been answered yet.

                        var localQuestion = new Question
                        {
                            Id = questionId,
                            Image = answerEntry.Flag,
                            Answers = new List<Answer>(),
                            ContinentType = answerEntry.GeoZone,
                            InfoId = string.Empty,
                        };
                        // Only template "0" gets a text and answers; any other template id leaves
                        // Text unset and Answers empty.
                        switch (questionEntry.Id)
                        {
                            case "0": //Country / Flag
                                localQuestion.Text = questionEntry.Question;
                                // Shuffle an answer among the possible countries for right, and only get 2 wrong options
                                var usedAnswers = new HashSet<int> { i };
                                // The two wrong countries come from distinct entries other than i.
                                // This needs at least three answer entries, otherwise
                                // GetRandomNumberExcluding has no element to return.
                                var firstWrongAnswerId = GetRandomNumberExcluding(usedAnswers, 0, s_QuizDb.Answers.Count);
                                usedAnswers = new HashSet<int> { i, firstWrongAnswerId };
                                var secondWrongAnswerId = GetRandomNumberExcluding(usedAnswers, 0, s_QuizDb.Answers.Count);

                                localQuestion.Answers = new List<Answer>
                                {
                                    new Answer
                                    {
                                        // Answer ids append 0, 1 and 2 before shuffling, so the id
                                        // ending in 0 always marks the correct country.
                                        Id = $"{questionId}0",
                                        Text = answerEntry.Country,
                                        IsValid = true
                                    },
                                    new Answer
                                    {
                                        Id = $"{questionId}1",
                                        Text = s_QuizDb.Answers[firstWrongAnswerId].Country,
                                        IsValid = false
                                    },
                                    new Answer
                                    {
                                        Id = $"{questionId}2",
                                        Text = s_QuizDb.Answers[secondWrongAnswerId].Country,
                                        IsValid = false
                                    }
                                };
                                break;
                        }
                        // The shuffle randomizes display order; correctness stays in IsValid.
                        localQuestion.Answers.Shuffle();
                        returnValue.Add(localQuestion);
                    }
                }
            }
            return returnValue;
        }

        public static void RegisterAnsweredQuestion(QuestionData data)
        {
            if (data.Remote)
            {
                // The id is removed from the list of the question's own continent; a missing
                // continent just skips the removal, but the answer is still recorded.
                if (s_AvailableRemoteQuestions.TryGetValue(data.Question.ContinentType, out var questions))
                    questions.Remove(data.Question.Id);
                s_PlanetDb.RegisterAnsweredRemoteQuestion(data.Question.Id);
            }
            else
            {
                var questionCount = s_AvailableLocalQuestions.Count(x => x.Id == data.Question.Id);
                #region Workaround
                // Finds the last entry with a matching id and removes only that one entry.
                var indexToRemove = -1;
                for (int i = 0; i < s_AvailableLocalQuestions.Count; i++)
                {
                    if (s_AvailableLocalQuestions[i].Id == data.Question.Id)
                        indexToRemove = i;
                }

                if (indexToRemove > -1)
                    s_AvailableLocalQuestions.RemoveAt(indexToRemove);
                #endregion

                // Recording the id means a later LoadQuestions excludes it from the local pool.
                s_PlanetDb.RegisterAnsweredLocalQuestion(data.Question.Id);
            }
        }

        public static QuestionData GetQuestion(Continents continents)
        {
            // If no pool has anything left, the pools are rebuilt and the search runs once more.
            var availableQuestion = FindAvailableQuestion(continents);
            if (availableQuestion == null)
            {
                ResetQuestions();
                availableQuestion = FindAvailableQuestion(continents);
            }

            // From a fresh start: a remote pick sets the counter to 1 and keeps remote next; a
            // second remote pick reaches 2, switches to local and resets the counter; a local pick
            // switches back to remote. This gives the pattern R, R, L.
            if (availableQuestion.Remote)
            {
                s_RemoteCounter++;
                if (s_RemoteCounter >= 2)
                {
                    s_NextIsRemote = false;
                    s_RemoteCounter = 0;
                }
                else
                    s_NextIsRemote = true;
            }
            else
            {
                s_NextIsRemote = true;
            }

            return availableQuestion;
        }

        private static QuestionData FindAvailableQuestion(Continents continent)
        {
            QuestionData result;

            // Remote vs Local
            if (s_NextIsRemote)
            {
                // The preferred kind is tried on this continent, then on any continent, and only
                // then is the other kind tried the same way.
                result = GetRemoteQuestionContinent(continent);
                if (result == null)
                    result = GetRemoteQuestionGlobal();

                if (result == null)
                    result = GetLocalQuestionContinent(continent);

                if (result == null)
                    result = GetLocalQuestionGlobal();
            }
            else
            {
                // The local-first order mirrors the remote-first branch, with the two kinds
                // swapped.
                result = GetLocalQuestionContinent(continent);
                if (result == null)
                    result = GetLocalQuestionGlobal();

                if (result == null)
                    result = GetRemoteQuestionContinent(continent);
                if (result == null)
                    result = GetRemoteQuestionGlobal();
            }

            return result;
        }

        private static QuestionData GetRemoteQuestionContinent(Continents continent)
        {
            // Scans for this continent's entry and picks a random remaining id from it.
            foreach (var question in s_AvailableRemoteQuestions)
            {
                if (question.Key == continent && question.Value.Count > 0)
                {
                    var rand = Random.Range(0, question.Value.Count);
                    var qId = question.Value[rand];
                    // The question object is looked up in the region whose ContinentType matches;
                    // without such a region the result is null and the caller falls back.
                    var region = s_QuizDb.Regions.FirstOrDefault(r => r.ContinentType == continent);
                    if (region == null)
                        return null;
                    foreach (var returnQuestion in region.Questions)
                    {
                        if (string.Equals(qId, returnQuestion.Id))
                        {
                            // Starts loading the remote image as soon as the question is chosen,
                            // before it is shown.
                            PlanetFlagLoader.LoadRemoteImage(returnQuestion.Image);
                            return new QuestionData
                            {
                                Info = GetQuestionInfo(returnQuestion.InfoId),
                                Question = returnQuestion,
                                Remote = true
                            };
                        }
                    }
                }
            }

            return null;
        }
        
        private static QuestionData GetRemoteQuestionGlobal()
        {
            // Returns null at once when every continent's list is empty.
            if (s_AvailableRemoteQuestions.Sum(continent => continent.Value.Count) > 0)
            {
                var rand = 0;
                var availableContinents = new List<Continents>();
                // Only the continents cast from 0 to 5 are checked; each one must be a key in the
                // pool, or the indexer throws.
                for (int i = 0; i < 6; i++)
                {
                    if (s_AvailableRemoteQuestions[(Continents) i].Count > 0)
                        availableContinents.Add((Continents) i);
                }

                // First a continent with remaining questions is picked at random, then an id
                // within it, so each continent has an equal chance regardless of how many
                // questions it has left.
                rand = Random.Range(0, availableContinents.Count);
                var continent = availableContinents[rand];
                
                rand = Random.Range(0, s_AvailableRemoteQuestions[continent].Count);
                var qId = s_AvailableRemoteQuestions[continent][rand];
                var region = s_QuizDb.Regions.FirstOrDefault(r => r.ContinentType == continent);
                if (region != null)
                {
                    foreach (var returnQuestion in region.Questions)
                    {
                        if (string.Equals(qId, returnQuestion.Id))
                        {
                            PlanetFlagLoader.LoadRemoteImage(returnQuestion.Image);
                            return new QuestionData
                            {
                                Info = GetQuestionInfo(returnQuestion.InfoId),
                                Question = returnQuestion,
                                Remote = true
                            };
                        }
                    }
                }

                return null;
            }

            return null;
        }

        private static QuestionData GetLocalQuestionContinent(Continents continent)
        {
            // Local questions carry no Info, unlike remote ones.
            var list = s_AvailableLocalQuestions.Where(x => x.ContinentType == continent).ToList();
            int count = list.Count;
            if (count > 0)
            {
                return new QuestionData
                {
                    Question = list[UnityEngine.Random.Range(0, count)],
                    Info = null,
                    Remote = false
                };
            }

            return null;
        }

        private static QuestionData GetLocalQuestionGlobal()
        {
            int count = s_AvailableLocalQuestions.Count;
            if (count > 0)
            {
                return new QuestionData
                {
                    Question = s_AvailableLocalQuestions[Random.Range(0, count)],
                    Info = null,
                    Remote = false
                };
            }

            return null;
        }

        private static void ResetQuestions()
        {
            // The old pools are cleared before being replaced by fresh ones.
            s_AvailableRemoteQuestions.Clear();
            s_AvailableLocalQuestions.Clear();

            s_AvailableRemoteQuestions = GenerateRemoteQuestions();
            s_AvailableLocalQuestions = GenerateLocalQuestions(true);
            // Wipes the saved answer history and persists the change immediately, so the reset
            // survives a restart.
            s_PlanetDb.ResetQuestions();
            s_PlanetDb.SaveToDisk();
        }

        private static int GetRandomNumberExcluding(HashSet<int> exclude, int min, int max)
        {
            // With min 0 this yields 0 through max-1 minus the excluded values. For example, max 5
            // and exclude {2} give 0, 1, 3, 4; an index from 0 to 3 is then drawn and mapped into
            // that list.
            var list = Enumerable.Range(min, max).Where(i => !exclude.Contains(i));
            // This uses System.Random rather than UnityEngine.Random, and the index range assumes
            // that every excluded value lies inside the range.
            var rndNum = new System.Random().Next(0, max - exclude.Count);
            return list.ElementAt(rndNum);
        }

        private static QuestionInfo GetQuestionInfo(string infoId)
        {
            // An empty or null id means no info; a non-empty id with no match also gives null.
            if (!string.IsNullOrEmpty(infoId))
            {
                return s_QuizDb.Infos.FirstOrDefault(info =>
                    info.Id == infoId);
            }
            return null;
        }
    }
}
