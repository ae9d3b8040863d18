/*
 * xUnit tests that run the planet travel quiz inside a Unity host and check what the child sees
 * and what is written to the save file. Each test runs in UnityMain.Run and advances frames with
 * EngineHost.RunUntil, which is given a frame budget. The tests assert that the condition was met
 * inside that budget. Host sets up the tester bridge with a chosen country before any scene or
 * store is built. WriteSave seeds a save file and Saved reads it back, so the tests can check both
 * in-memory and persisted state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cynero.MK.Planet;
using MKExternal;
using PeldaNor;
using PeldaNor.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using PeldaNorPlayer;
using static PeldaNorPlayer.PlanetScenes;

namespace Tests
{
    public class PlanetTests
    {
        /// <summary>
        /// Waypoint indices along the route. The question test expects CurrentWp to reach London +
        /// round for rounds 0 to 4, so the stops after London are consecutive indices.
        /// </summary>
        const int London = 0, Rome = 1, Nairobi = 3, Rio = 9, MexicoCity = 10, NewYork = 11;

        /// <summary>
        /// PointerInput.Tap is handed EngineHost.Step rather than a fixed delay, so the tap goes
        /// through the same frame loop the tests drive.
        /// </summary>
        static void Click(Button button) { PointerInput.Tap(button.gameObject, EngineHost.Step); }

        /// <summary>
        /// Waits up to the given number of frames for the button to be both interactable and active
        /// in the hierarchy. If it never comes up, the assertion fails before any tap is sent.
        /// </summary>
        static void ClickWhenUp(Button button, int frames)
        {
            Assert.True(EngineHost.RunUntil(() => button.interactable && button.gameObject.activeInHierarchy, frames));
            Click(button);
        }

        /// <summary>The host's side: the tester bridge, with the child's country set.</summary>
        static MKAppContextData Host(string country)
        {
            // The folder has to be set before Initialize so the context built afterwards uses it.
            MKInterfaceTester.Instance.SaveFolder = "Planet";
            MKInterfaceTester.Instance.Initialize();
            var context = MKInterfaceTester.Instance.GetAppContext();
            context.CountryCode = country;
            // The app context is changed after it is fetched, so the getter is replaced to return
            // this same object. That way code under test sees the overridden country.
            MKExternalInterface.Instance.GetAppContext = () => context;
            PlanetDispatcher.Instance.Clear();
            return context;
        }

        /// <summary>
        /// ContentSavePath is joined with no separator, so it must already end in one. With ChildID
        /// "7" the file is &lt;ContentSavePath&gt;PlanetSave7.json.
        /// </summary>
        static string SavePath(MKAppContextData context) { return context.ContentSavePath + "PlanetSave" + context.ChildID + ".json"; }

        static PlanetDatabase Saved(MKAppContextData context) { return JsonUtility.FromJson<PlanetDatabase>(File.ReadAllText(SavePath(context))); }

        static void WriteSave(MKAppContextData context, int startWp, int currentWp, bool finished = false)
        {
            // File.WriteAllText throws if the directory is missing, so it is created first.
            Directory.CreateDirectory(context.ContentSavePath);
            // TotalAnsweredQuestions is seeded as 6 so that a reset to 0 after restart is visible.
            File.WriteAllText(SavePath(context), JsonUtility.ToJson(new PlanetDatabase { StartWp = startWp, CurrentWp = currentWp, Finished = finished, TotalAnsweredQuestions = 6 }));
        }

        [Fact]
        public void TheHubOpensTheGlobeWithItsStore()
        {
            UnityMain.Run(() =>
            {
                ContentFromHub.Open(PeldaNor.ContentType.Planet, 5, "planet", PlanetScenes.EntryScene, PeldaNorPlayer.PlanetScenes.Register);
                Assert.True(PlanetStore.InstanceExists);
                var store = PlanetStore.Instance;
                // On a new game the store settles in the Finish UI state within 10 frames while
                // the game state stays NewGame.
                Assert.True(EngineHost.RunUntil(() => store.CurrentUiState == PlanetUIState.Finish, 10));
                Assert.Equal(PlanetGameState.NewGame, store.CurrentGameState);
                // The store's save path must be the directory of the content the hub opened.
                Assert.Equal(PeldaNor.AppNavigationStore.Instance.ActiveContent.DirPath, store.AppContextData.ContentSavePath);
            });
        }

        [Fact]
        public void NewGameShowsThreeWelcomePagesThenTheGlobeAtTheStopNearestTheChildsCountry()
        {
            UnityMain.Run(() =>
            {
                // Country "BR" should pick Rio as the nearest stop.
                Host("BR");
                var scene = new PlanetScene();
                Assert.True(EngineHost.RunUntil(() => scene.Store.CurrentUiState == PlanetUIState.Finish, 10));
                var welcome = Get<Transform>(scene.Intro, "_Root").gameObject;
                Assert.True(welcome.activeSelf);
                Assert.Equal(PlanetGameState.NewGame, scene.Store.CurrentGameState);

                var next = Get<Button>(scene.Intro, "m_NextButton");
                Click(next);
                Click(next);
                // After two taps the intro animator's State parameter is 2 and the welcome root is
                // still shown. Only the third tap hides it.
                Assert.Equal(2f, Get<Animator>(scene.Intro, "m_Animator").GetFloat("State"));
                Assert.True(welcome.activeSelf);
                Click(next);

                Assert.False(welcome.activeSelf);
                Assert.Equal(PlanetUIState.Planet, scene.Store.CurrentUiState);
                Assert.Equal(PlanetGameState.NewGame, scene.Store.CurrentGameState);
                Assert.Equal(Rio, scene.Store.Database.StartWp);
                Assert.Equal(Rio, scene.Store.Database.CurrentWp);

                // The question button becomes interactable only after the camera has moved. The
                // camera then has to sit within 0.01 units of Rio's segment start point projected
                // onto the globe.
                Assert.True(EngineHost.RunUntil(() => Get<Button>(scene.QuestionButton, "m_Button").interactable, 900));
                var stop = scene.Planet.ConvertGeoPositionToWorld(scene.Store.GetSegmentData(Rio).PointA);
                Assert.True(Vector3.Distance(stop, scene.Camera.transform.position) < 0.01f);
                Assert.True(Get<PlanetNavigationScrollRect>(scene.Camera, "m_NavigationRect").gameObject.activeSelf);
            });
        }

        [Fact]
        public void QuestionOfTheCurrentContinentRightAnswerIsRegisteredAndEveryFifthGivesAStar()
        {
            UnityMain.Run(() =>
            {
                Host("UK");
                var stars = new List<int>();
                var scene = new PlanetScene();
                EngineHost.RunUntil(() => scene.Store.CurrentUiState == PlanetUIState.Finish, 10);
                // Every star award is recorded by amount, so the final check can count the awards
                // as well as their size.
                MKExternalInterface.Instance.AddStarsAvatar = (amount, pos, reason, caller, done) => stars.Add(amount);
                // Tapping the intro's touch button leaves the welcome and starts the game from
                // London.
                UserInput.Tap("Planet/Intro/_Root/m_TouchButton");
                var questionButton = Get<Button>(scene.QuestionButton, "m_Button");

                for (int round = 0; round < 5; round++)
                {
                    // From the second round on, the trip goes on to the next stop and its question.
                    if (round > 0) Click(Get<Button>(scene.Continue, "_Root"));
                    Assert.True(EngineHost.RunUntil(() => scene.Store.Database.CurrentWp == London + round, 1500));
                    ClickWhenUp(questionButton, 900);
                    Assert.Equal(PlanetUIState.Question, scene.Store.CurrentUiState);
                    var question = scene.Store.CurrentQuestion;
                    if (round == 0) Assert.Equal(Continents.EU, question.Question.ContinentType);
                    Assert.True(EngineHost.RunUntil(() => scene.Answers.All(a => a.GetComponent<Button>().interactable), 900));

                    // The list is taken before the right answer is clicked. The Contains check
                    // below therefore only passes if the store adds the id to this same list
                    // object.
                    var answered = question.Remote ? scene.Store.Database.AnsweredRemoteQuestionsIds : scene.Store.Database.AnsweredLocalQuestionsIds;
                    if (round == 0)
                    {
                        // In the first round a wrong answer is tried first. It must disable only
                        // that button, keep the question open and register nothing.
                        var wrong = scene.Answers.First(a => !a.m_Answer.IsValid).GetComponent<Button>();
                        Click(wrong);
                        Assert.False(wrong.interactable);
                        Assert.Equal(PlanetUIState.Question, scene.Store.CurrentUiState);
                        Assert.DoesNotContain(question.Question.Id, answered);
                    }
                    Click(scene.Answers.First(a => a.m_Answer.IsValid).GetComponent<Button>());
                    Assert.Contains(question.Question.Id, answered);
                    Assert.Equal(round + 1, scene.Store.Database.TotalAnsweredQuestions);
                    // Forty draws for Europe must never repeat the question just answered, so
                    // answered questions are excluded from the pool.
                    for (int i = 0; i < 40; i++)
                        Assert.NotEqual(question.Question.Id, QuestionManager.GetQuestion(Continents.EU).Question.Id);

                    // After a right answer the store returns to Resume within 300 frames, with the
                    // globe showing and the continue button visible.
                    Assert.True(EngineHost.RunUntil(() => scene.Store.CurrentGameState == PlanetGameState.Resume, 300));
                    Assert.Equal(PlanetUIState.Planet, scene.Store.CurrentUiState);
                    Assert.True(Get<Button>(scene.Continue, "_Root").gameObject.activeSelf);
                }
                // Five right answers give exactly one award of one star.
                Assert.Equal(new[] { 1 }, stars);
                // The answer count is also persisted, not only held in memory.
                Assert.Equal(5, Saved(MKExternalInterface.Instance.GetAppContext()).TotalAnsweredQuestions);
            });
        }

        [Fact]
        public void TravelSavesEachStopFinishesBackAtTheStartAndRestartResetsTheSave()
        {
            UnityMain.Run(() =>
            {
                var context = Host("UK");
                // The save starts at London and is currently at Mexico City, so continue goes one
                // stop on to New York.
                WriteSave(context, London, MexicoCity);
                var scene = new PlanetScene();
                var continueButton = Get<Button>(scene.Continue, "_Root");
                Assert.True(EngineHost.RunUntil(() => scene.Store.CurrentGameState == PlanetGameState.Resume, 10));
                Assert.True(continueButton.gameObject.activeSelf);
                Assert.Equal(MexicoCity, scene.Store.Database.CurrentWp);

                var engine = Get<AudioSource>(scene.Vehicle, "m_AudioSource");
                var sounds = new HashSet<AudioClip>();
                // The set keeps each distinct clip the engine source plays, checked once per frame
                // before update.
                EngineHost.BeforeUpdate += () => { if (engine.isPlaying) sounds.Add(engine.clip); };
                Click(continueButton);
                Assert.Equal(PlanetGameState.InGame, scene.Store.CurrentGameState);
                Assert.True(EngineHost.RunUntil(() => scene.Store.Database.CurrentWp == NewYork, 1500));
                Assert.Equal(NewYork, Saved(context).CurrentWp);
                // Mexico City to New York is driven by car only.
                Assert.Equal(new[] { Get<AudioClip>(scene.Vehicle, "m_CarAudioClip") }, sounds);

                // At New York the right answer brings the continue button back.
                ClickWhenUp(Get<Button>(scene.QuestionButton, "m_Button"), 300);
                Assert.True(EngineHost.RunUntil(() => scene.Answers.All(a => a.GetComponent<Button>().interactable), 900));
                Click(scene.Answers.First(a => a.m_Answer.IsValid).GetComponent<Button>());
                Assert.True(EngineHost.RunUntil(() => continueButton.gameObject.activeSelf, 300));
                // Clearing the set first means the next check only covers the last leg back to the
                // start.
                sounds.Clear();
                Click(continueButton);
                // Leaving the final stop returns to the start waypoint by plane and ends in the
                // Restart UI state. The save is marked finished.
                Assert.True(EngineHost.RunUntil(() => scene.Store.CurrentUiState == PlanetUIState.Restart, 1500));
                Assert.Equal(new[] { Get<AudioClip>(scene.Vehicle, "m_AirPlaneAudioClip") }, sounds);
                Assert.Equal(London, scene.Store.Database.CurrentWp);
                Assert.True(Saved(context).Finished);
                Assert.True(Get<Animator>(scene.Finish, "m_Animator").GetBool("Finish"));

                // Restart rewrites the save at once. Finished is cleared, the trip is back at
                // London and the answer count drops from the seeded 6 to 0.
                Click(Get<Button>(scene.Finish, "m_RestartButton"));
                var save = Saved(context);
                Assert.False(save.Finished);
                Assert.Equal(London, save.CurrentWp);
                Assert.Equal(0, save.TotalAnsweredQuestions);
                Assert.Equal(PlanetUIState.Planet, scene.Store.CurrentUiState);
                Assert.Equal(PlanetGameState.NewGame, scene.Store.CurrentGameState);
            });
        }

        [Fact]
        public void AResumedTripLabelsTheContinueButtonWithAStringLoadedAfterItsStart()
        {
            UnityMain.Run(() =>
            {
                var context = Host("UK");
                WriteSave(context, London, MexicoCity);
                // The host's strings are there only after the button's first look-up, at its Start.
                bool loaded = false;
                // Every key returns an empty string until loaded is set, and only the continue key
                // gets text after that.
                MKExternalInterface.Instance.GetLocalizedString = (key, language) => loaded && key == "PLANET_BTN_CONTINUE" ? "Continue" : "";
                var scene = new PlanetScene();
                // One frame is stepped with strings unavailable, so the button's first look-up
                // gets an empty string. The test passes only if the label is looked up again after
                // loading.
                EngineHost.Step();
                loaded = true;
                Assert.True(EngineHost.RunUntil(() => scene.Store.CurrentGameState == PlanetGameState.Resume, 10));
                Assert.True(Get<Button>(scene.Continue, "_Root").gameObject.activeSelf);
                // The visible text and its shadow copy must both carry the string.
                Assert.Equal("Continue", Get<TMPro.TextMeshProUGUI>(scene.Continue, "_ButtonText").text);
                Assert.Equal("Continue", Get<TMPro.TextMeshProUGUI>(scene.Continue, "_ShadowText").text);
            });
        }

        [Fact]
        public void VehicleDrivesOnLandAndTurnsIntoABoatAtSea()
        {
            UnityMain.Run(() =>
            {
                var context = Host("UK");
                WriteSave(context, London, Rome);
                var scene = new PlanetScene();
                EngineHost.RunUntil(() => scene.Store.CurrentGameState == PlanetGameState.Resume, 10);
                var engine = Get<AudioSource>(scene.Vehicle, "m_AudioSource");
                var sounds = new List<AudioClip>();
                // A clip is appended only when it differs from the last one recorded, so the list
                // holds the order of vehicle changes, not one entry per frame.
                EngineHost.BeforeUpdate += () => { if (engine.isPlaying && (sounds.Count == 0 || sounds.Last() != engine.clip)) sounds.Add(engine.clip); };
                UserInput.Tap("Planet/Continue/_Root");
                Assert.True(EngineHost.RunUntil(() => scene.Store.Database.CurrentWp == Rome + 1, 1500));
                var car = Get<AudioClip>(scene.Vehicle, "m_CarAudioClip");
                // The leg from Rome to the next stop goes car, boat, car, so the vehicle changes
                // at sea and changes back on land.
                Assert.Equal(new[] { car, Get<AudioClip>(scene.Vehicle, "m_BoatAudioClip"), car }, sounds);
            });
        }

        [Fact]
        public void QuestionPoolsAlternateRemoteAndFlagQuestionsAndStartOverOnceAllAreAnswered()
        {
            UnityMain.Run(() =>
            {
                var quiz = Resources.Load<PlanetQuizDB>("Planet/PlanetQuizDB");
                var path = Path.Combine(Application.persistentDataPath, "save.json");
                var db = PlanetDatabase.Load(path);
                QuestionManager.LoadQuestions(quiz, db);
                // Thirty draws for Africa. All of them must belong to Africa.
                var drawn = Enumerable.Range(0, 30).Select(i => QuestionManager.GetQuestion(Continents.AF)).ToList();
                Assert.All(drawn, q => Assert.Equal(Continents.AF, q.Question.ContinentType));
                // Two remote questions, then one flag question.
                for (int i = 3; i < drawn.Count; i++)
                    Assert.Equal(drawn[i - 3].Remote, drawn[i].Remote);
                // The remote flag repeats every three draws, and each group of three holds two
                // remote questions and one flag question.
                Assert.Equal(2, drawn.Take(3).Count(q => q.Remote));

                var flags = drawn.Where(q => !q.Remote).ToList();
                foreach (var q in flags)
                {
                    // Each flag question's image matches exactly one entry in quiz.Answers. That
                    // entry's country must be the valid answer's text.
                    var country = quiz.Answers.Single(a => a.Flag == q.Question.Image).Country;
                    // Flag questions reuse the text of the quiz's first question and offer three
                    // different answer texts.
                    Assert.Equal(quiz.Questions[0].Question, q.Question.Text);
                    Assert.Equal(3, q.Question.Answers.Select(a => a.Text).Distinct().Count());
                    var right = q.Question.Answers.Single(a => a.IsValid);
                    Assert.Equal(country, right.Text);
                    Assert.EndsWith("0", right.Id);
                }
                var remote = drawn.First(q => q.Remote && !string.IsNullOrEmpty(q.Question.InfoId));
                // A remote question with an info id carries the info text stored under that id in
                // the quiz.
                Assert.Equal(quiz.Infos.Single(i => i.Id == remote.Question.InfoId).Info, remote.Info.Info);

                // Every remote and local question is marked as answered. Local ids are built as
                // prefix + "0" + answer id.
                db.AnsweredRemoteQuestionsIds.AddRange(quiz.Regions.SelectMany(r => r.Questions).Select(q => q.Id));
                db.AnsweredLocalQuestionsIds.AddRange(quiz.Answers.Select(a => quiz.CustomPrefixId + "0" + a.Id));
                QuestionManager.LoadQuestions(quiz, db);
                // Reloading with every remote question answered empties the remote answered list
                // in the save file. Drawing afterwards still returns a question.
                Assert.Empty(PlanetDatabase.Load(path).AnsweredRemoteQuestionsIds);
                Assert.NotNull(QuestionManager.GetQuestion(Continents.OC));
            });
        }

        [Fact]
        public void AFinishedTripOpensTheWelcomeAgainAndANewGameStartsAFreshSave()
        {
            UnityMain.Run(() =>
            {
                var context = Host("MX");
                // The save is finished and sits at London.
                WriteSave(context, London, London, true);
                var scene = new PlanetScene();
                Assert.True(EngineHost.RunUntil(() => scene.Store.CurrentUiState == PlanetUIState.Finish, 10));
                // Opening a finished save shows the welcome again as a new game instead of
                // resuming.
                Assert.Equal(PlanetGameState.NewGame, scene.Store.CurrentGameState);
                Assert.True(Get<Transform>(scene.Intro, "_Root").gameObject.activeSelf);

                // Leaving the welcome replaces the finished save. It starts from Mexico City, the
                // stop chosen for "MX", with nothing answered.
                UserInput.Tap("Planet/Intro/_Root/m_TouchButton");
                var save = Saved(context);
                Assert.False(save.Finished);
                Assert.Equal(0, save.TotalAnsweredQuestions);
                Assert.Equal(MexicoCity, save.StartWp);
                Assert.Equal(MexicoCity, save.CurrentWp);
            });
        }

        [Fact]
        public void UnknownCountryAndUnreadableSaveStartAFreshTripFromLatitudeAndLongitudeZero()
        {
            UnityMain.Run(() =>
            {
                var context = Host("ZZ");
                Directory.CreateDirectory(context.ContentSavePath);
                // No scene is created here. The store instance reads this unreadable save and the
                // unknown country directly.
                File.WriteAllText(SavePath(context), "not json");
                var store = PlanetStore.Instance;
                // An unknown country gives the geo location (0, 0).
                Assert.Equal(Vector2.zero, store.GetCountryGeoLocation());
                Assert.Equal(-1, store.Database.StartWp);
                // The unreadable save is replaced by a fresh one at Nairobi, with StartWp at -1
                // and Finished false.
                Assert.Equal(Nairobi, store.Database.CurrentWp);
                Assert.False(store.Database.Finished);
            });
        }
    }
}
