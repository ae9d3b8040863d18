using System;
using System.Collections;
using System.Linq;
using FluxUnity;
using MKExternal;
using PeldaNor;
using UnityEngine;

namespace Cynero.MK.Planet
{
    /// <summary>
    /// The store of the globe road trip: the UI, game and mascot states, the route, quiz and
    /// country data, and the child's save. Data left unset in the scene is read from
    /// Resources/Planet. One frame after it starts, it opens either the welcome pages or the
    /// saved trip.
    /// </summary>
    [DefaultExecutionOrder(-500)]
    public class PlanetStore : FluxBaseMonoBehaviourStore<PlanetStore>
    {
        private const string SAVE_FOLDER = "Planet";
        private const string DATA_FOLDER = "Planet/";
        /// <summary>
        /// The finish screen waits for the camera's 2 s zoom-out.
        /// </summary>
        private const float FINISH_SCREEN_DELAY = 2f;

        [SerializeField] private PlanetDataContainer m_PlanetRoute;
        [SerializeField] private PlanetQuizDB m_QuizDb;
        [SerializeField] private PlanetCountriesDB m_CountriesDb;
        [SerializeField] private AudioSource m_EffectsSource;

        /// <summary>
        /// Set by a right answer; the next return to the globe then offers to continue the trip.
        /// </summary>
        private bool _StopQuestionAnswered;

        #region Store
        public override int FluxStoreID { get { return 0; } }
        public override IFluxDispatcher Dispatcher
        {
            get
            {
                return PlanetDispatcher.Instance;
            }
        }
        #endregion Store

        public MKAppContextData AppContextData { get; private set; }
        public PlanetDatabase Database { get; private set; }
        public PlanetDataContainer PlanetSaveData { get { return m_PlanetRoute; } }
        public PlanetUIState CurrentUiState { get; private set; }
        public PlanetGameState CurrentGameState { get; private set; }
        public PlanetMascotState CurrentMascotState { get; private set; }
        public QuestionData CurrentQuestion { get; set; }

        protected override void Initialize()
        {
            if (MKExternalInterface.Instance.GetAppContext == null)
            {
                Debug.LogError("Interface is null. Setting up debug bridge!");
                MKInterfaceTester.Instance.Initialize();
                MKInterfaceTester.Instance.SaveFolder = SAVE_FOLDER;
            }

            AppContextData = MKExternalInterface.Instance.GetAppContext();
            // A ChildID of zero or less shares one "Guest" save.
            string childId = AppContextData.ChildID > 0 ? AppContextData.ChildID.ToString() : "Guest";
            Database = PlanetDatabase.Load(AppContextData.ContentSavePath + "PlanetSave" + childId + ".json");

            if (m_PlanetRoute == null) m_PlanetRoute = Resources.Load<PlanetDataContainer>(DATA_FOLDER + "PlanetRoute");
            if (m_QuizDb == null) m_QuizDb = Resources.Load<PlanetQuizDB>(DATA_FOLDER + "PlanetQuizDB");
            if (m_CountriesDb == null) m_CountriesDb = Resources.Load<PlanetCountriesDB>(DATA_FOLDER + "PlanetCountriesDB");
            if (m_EffectsSource == null) m_EffectsSource = gameObject.AddComponent<AudioSource>();

            // A trip not started yet waits at the stop nearest the child's country.
            if (Database.StartWp < 0)
            {
                Database.CurrentWp = FindClosestStop();
            }

            CurrentUiState = PlanetUIState.Branch;
            CurrentGameState = PlanetGameState.None;
            CurrentMascotState = PlanetMascotState.Idle;
            QuestionManager.LoadQuestions(m_QuizDb, Database);
        }

        /// <summary>
        /// Waits one frame so that the scene's renderers have registered. A started, unfinished
        /// trip is resumed; otherwise the welcome pages show.
        /// </summary>
        private IEnumerator Start()
        {
            yield return null;
            EmitChanges(new PlanetInitialize());

            if (Database.StartWp >= 0 && !Database.Finished)
            {
                ChangeState(PlanetUIState.Finish, PlanetGameState.Resume);
                EnterPlanet(PlanetGameState.Resume);
            }
            else
            {
                ChangeState(PlanetUIState.Finish, PlanetGameState.NewGame);
            }
        }

        public override void OnDispatch(IFluxAction action)
        {
            if (action is PlanetChangeStateAct)
            {
                var changeAction = (PlanetChangeStateAct)action;
                ChangeState(changeAction.NewState, changeAction.NewGameState);

                // Back on the globe after a right answer, the trip may go on: the continue button
                // shows.
                if (_StopQuestionAnswered && changeAction.NewState == PlanetUIState.Planet)
                {
                    _StopQuestionAnswered = false;
                    CurrentGameState = PlanetGameState.Resume;
                    EmitChanges(new PlanetPlayerStateUpdated { State = PlanetPlayerState.None });
                }
            }
            else if (action is PlanetShowButtonsAct)
            {
                EmitChanges(new PlanetShowButtonsEvt());
            }
            else if (action is PlanetShowQuestionInfoAct)
            {
                EmitChanges(new PlanetShowQuestionInfoEvt { InfoText = ((PlanetShowQuestionInfoAct)action).InfoText });
            }
            else if (action is PlanetMascotAct)
            {
                CurrentMascotState = ((PlanetMascotAct)action).MascotState;
                EmitChanges(new PlanetMascotEvt());
            }
            else if (action is PlanetChangedContinentAct)
            {
                var continentAction = (PlanetChangedContinentAct)action;
                EmitChanges(new PlanetChangedContinent { Continent = continentAction.Continent, InGame = continentAction.InGame });
            }
            else if (action is PlanetStartNewGame)
            {
                Database.ResetSave();
                Database.CurrentWp = Database.StartWp = FindClosestStop();
                EnterPlanet(PlanetGameState.NewGame);
                HandleProgressSaving();
            }
            else if (action is PlanetResumeGame)
            {
                ChangeState(PlanetUIState.Planet, PlanetGameState.InGame);
            }
            else if (action is PlanetShowQuestion)
            {
                ChangeState(PlanetUIState.Question, PlanetGameState.Question);
            }
            else if (action is PlanetChooseAnswer)
            {
                // An answer counts only while a question is up.
                if (CurrentUiState != PlanetUIState.Question)
                {
                    return;
                }

                bool isCorrect = ((PlanetChooseAnswer)action).IsCorrect;
                if (isCorrect)
                {
                    _StopQuestionAnswered = true;
                }
                EmitChanges(new PlanetChooseAnswerEvt { IsCorrect = isCorrect });
            }
            else if (action is PlanetStopReached)
            {
                EmitChanges(new PlanetStopReachedEvt());
            }
            else if (action is PlanetRestartGame)
            {
                EmitChanges(new PlanetRestartGameEvt());
            }
        }

        private void ChangeState(PlanetUIState uiState, PlanetGameState gameState)
        {
            CurrentUiState = uiState;
            CurrentGameState = gameState;
            EmitChanges(new PlanetChangeStateEvt { NewState = uiState, NewGameState = gameState });
        }

        /// <summary>
        /// The route is drawn from the trip's start, so PlanetInitialize follows the state change.
        /// </summary>
        private void EnterPlanet(PlanetGameState gameState)
        {
            ChangeState(PlanetUIState.Planet, gameState);
            EmitChanges(new PlanetInitialize());
        }

        /// <summary>
        /// Null for an id that is not on the route.
        /// </summary>
        public PlanetRouteSegmentData GetSegmentData(int id)
        {
            return m_PlanetRoute.PlanetRoute.FirstOrDefault(segment => segment.Id == id);
        }

        /// <summary>
        /// Latitude and longitude of the child's country; (0, 0) when the country is not listed.
        /// </summary>
        public Vector2 GetCountryGeoLocation()
        {
            string code = AppContextData.CountryCode;
            var country = m_CountriesDb.Info.FirstOrDefault(info => string.Equals(info.Code, code, StringComparison.OrdinalIgnoreCase));
            if (country == null)
            {
                Debug.LogWarning("Planet has no location for country " + code);
                return Vector2.zero;
            }
            return new Vector2(country.Latitude, country.Longitude);
        }

        /// <summary>
        /// Saves the trip once a stop is reached, so a later launch resumes there.
        /// </summary>
        public void HandleProgressSaving()
        {
            Database.SaveToDisk();
        }

        /// <summary>
        /// The trip is back at its start: it is saved as finished, the finish music plays, and
        /// after the zoom-out the restart screen opens.
        /// </summary>
        public IEnumerator ShowFinish()
        {
            Database.Finished = true;
            Database.SaveToDisk();
            MKExternalInterface.Instance.TrackAnalyticsEvent("Planet", "Finished Game", string.Empty, null);
            EmitChanges(new PlanetCompletedGame());

            yield return new WaitForSeconds(FINISH_SCREEN_DELAY);
            ChangeState(PlanetUIState.Restart, PlanetGameState.None);
        }

        public void PlayAudioEffect(AudioClip clip, float volume)
        {
            if (clip != null)
            {
                m_EffectsSource.PlayOneShot(clip, volume);
            }
        }

        /// <summary>
        /// The same search as CameraController's: the first stop whose PointA is nearest the
        /// child's country.
        /// </summary>
        private int FindClosestStop()
        {
            Vector2 home = GetCountryGeoLocation();
            var closest = m_PlanetRoute.PlanetRoute[0];
            float shortestDistance = float.MaxValue;
            foreach (var segment in m_PlanetRoute.PlanetRoute)
            {
                float distance = Vector2.Distance(home, segment.PointA);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    closest = segment;
                }
            }
            return closest.Id;
        }
    }
}
