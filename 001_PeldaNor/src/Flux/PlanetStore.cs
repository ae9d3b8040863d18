/*
 * Keeps the planet catalog, the chosen planet item, the open quiz detail and which screen (planet,
 * detail or quiz) should render, all in one lazily created singleton. Dispatcher actions change
 * that state and call EmitChanges so listeners redraw. GetPlanetInfo first reads the cached
 * catalog JSON for the current user's country from DBManager. It parses that JSON inline or
 * through CoroutineHelper.RunAsync, then sends a server request with the cached timestamp.
 * SetPlanetInfo keeps a non-empty result, writes its JSON back to the database and rebuilds quiz
 * completion. SetPlanetQuizCompletion sorts each item's details into answered and unanswered sets
 * from the current child's completed quiz ids.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PeldaNor;

namespace Flux
{
    public class PlanetStore : FluxBaseStore
    {
        private static PlanetStore m_Instance;

        /// <summary>
        /// When true, the cached catalog is parsed through CoroutineHelper.RunAsync instead of
        /// inline. Initialized then becomes true only once SetPlanetInfo runs with a catalog.
        /// </summary>
        public static bool AsyncInitialize = false;

        override public StoreType StoreType
        {
            get
            {
                return Flux.StoreType.PLANET_STORE;
            }
        }

        public PlanetInfo PlanetInfo { get; private set; }

        public PlanetItem CurrentItem { get; private set; }

        public DetailInfo DetailInfo { get; private set; }

        public bool Initialized { get; private set; }

        public PlanetRenderState RenderState { get; private set; }

        public static PlanetStore Instance
        {
            get
            {
                // The first access runs the private constructor, so simply reading Instance
                // registers the store and starts a database read and a server fetch.
                if (m_Instance == null)
                {
                    m_Instance = new PlanetStore();
                }

                return m_Instance;
            }
        }

        /// <summary>
        /// Registration comes before loading so that actions dispatched from now on reach
        /// OnDispatch.
        /// </summary>
        private PlanetStore() : base()
        {
            // Required!! Register this store within the dispatcher
            FluxDispatcher.Instance.RegisterStore((FluxBaseStore)this);
            RenderState = PlanetRenderState.PLANET;
            GetPlanetInfo();
        }

        public override void OnDispatch(FluxAction action)
        {
            this.Log("PlanetStore => ProcessAction() " + action.ActionType.ToString());
            switch (action.ActionType)
            {
                // The payload must be a PlanetItem, or the cast throws. DetailInfo is cleared so
                // no quiz detail from an earlier item stays selected.
                case FluxActionType.PLANET_OPEN_DETAIL:
                    RenderState = PlanetRenderState.DETAIL;
                    DetailInfo = null;
                    CurrentItem = (PlanetItem)action.Payload;
                    EmitChanges();
                    break;
                // The payload must be a DetailInfo. CurrentItem is kept so that
                // PLANET_COMPLETE_QUIZ can record the answer against it.
                case FluxActionType.PLANET_OPEN_QUIZ:
                    RenderState = PlanetRenderState.QUIZ;
                    DetailInfo = (DetailInfo)action.Payload;
                    EmitChanges();
                    break;
                case FluxActionType.PLANET_OPEN:
                case FluxActionType.OPEN_PLANET:
                    // The catalog is reloaded only if no earlier load has produced one.
                    if (PlanetInfo == null)
                    {
                        GetPlanetInfo();
                    }
                    RenderState = PlanetRenderState.PLANET;
                    DetailInfo = null;
                    CurrentItem = null;
                    EmitChanges();
                    break;
                case FluxActionType.PLANET_COMPLETE_QUIZ:
                    // Both the item and the quiz detail are needed. If either is missing, the
                    // method returns without emitting changes.
                    if (CurrentItem == null || DetailInfo == null)
                    {
                        return;
                    }

                    // A content_id is recorded once. The database write and the move out of
                    // UnAnsweredItems happen only the first time, but EmitChanges runs on every
                    // completion.
                    if (!CurrentItem.AnsweredItems.ContainsKey(DetailInfo.content_id))
                    {
                        CurrentItem.AnsweredItems.Add(DetailInfo.content_id, DetailInfo);
                        DBManager.Instance.AddCompletedQuiz(UserManagerStore.Instance.CurrentChild.ChildID, DetailInfo.content_id);

                        if (CurrentItem.UnAnsweredItems.ContainsKey(DetailInfo.content_id))
                        {
                            CurrentItem.UnAnsweredItems.Remove(DetailInfo.content_id);
                        }
                    }
                    EmitChanges();
                    break;
                case FluxActionType.USR_DO_LOGIN:
                case FluxActionType.USR_DO_LOGOUT:
                case FluxActionType.USR_COUNTRY_CHANGED:
                    // countryChanged drops the current catalog and skips the cached read, so the
                    // server request is sent with timestamp "0".
                    GetPlanetInfo(true);
                    break;
                case FluxActionType.USR_SET_ACTIVE_CHILD:
                    // Rebuilds answered and unanswered sets for the newly active child. No
                    // EmitChanges is sent here.
                    SetPlanetQuizCompletion();
                    break;
                case FluxActionType.INTERNET_AVAILABILITY_CHANGED:
                    if (InternetChecker.Instance.HasInternet)
                    {
                        GetPlanetInfo();
                    }
                    break;
            }
        }

        /// <summary>
        /// countryChanged clears PlanetInfo and skips both the cache and its timestamp.
        /// overrideDownload skips the cache and timestamp but keeps the current PlanetInfo. With
        /// either flag set, ts stays "0".
        /// </summary>
        public void GetPlanetInfo(bool countryChanged = false, bool overrideDownload = false)
        {
            if (countryChanged)
            {
                PlanetInfo = null;
            }

            var ts = "0";

            // The same parser instance serves the inline cache parse and the server fetch below.
            var sParser = new PlanetParser();

            if (!overrideDownload)
            {
                if (PlanetInfo == null && !countryChanged)
                {
                    var dbResult = DBManager.Instance.GetPlanetCatalog(UserManagerStore.Instance.CurrentUser.CountryID);

                    if (dbResult != null)
                    {
                        if (!AsyncInitialize)
                        {
                            PlanetInfo = sParser.Parse(dbResult.Json);

                            SetPlanetQuizCompletion();

                            Initialized = true;
                        }
                        else
                        {
                            // The cached JSON goes into a fresh parser. The callback hands that
                            // parser to SetPlanetInfo, which also writes the JSON back to the
                            // database.
                            CoroutineHelper.RunAsync<string, PlanetParser>(json =>
                                {
                                    var cacheParser = new PlanetParser();
                                    cacheParser.Parse(json);
                                    return cacheParser;
                                },
                                dbResult.Json,
                                cached =>
                                {
                                    // A server catalog that already arrived takes precedence over the cache.
                                    if (PlanetInfo == null)
                                    {
                                        SetPlanetInfo(cached);
                                    }
                                });
                        }
                    }
                }

                // On the async path PlanetInfo may still be null at this point. In that case ts
                // stays "0".
                if (PlanetInfo != null && !countryChanged)
                {
                    ts = PlanetInfo.timestamp;
                }
            }

            var svCatalog = new SvGetPlanetCatalog(UserManagerStore.Instance.CurrentUser.Locale.ToString(), UserManagerStore.Instance.CurrentUser.CountryID, ts);

            new DataFetcher<PlanetInfo>().Fetch(svCatalog, sParser, SetPlanetInfo);
        }

        /// <summary>
        /// A result is accepted only when it is non-null and holds at least one planet item. An
        /// empty result leaves the previous catalog in place. As long as some catalog exists, the
        /// store is still marked initialized, completion is rebuilt and listeners are notified.
        /// </summary>
        private void SetPlanetInfo(IParse<PlanetInfo> pInfo)
        {
            if (pInfo.Result != null && pInfo.Result.planetItems.Count > 0)
            {
                PlanetInfo = pInfo.Result;
                DBManager.Instance.UpdatePlanetCatalog(UserManagerStore.Instance.CurrentUser.CountryID, pInfo.Json);
            }

            if (PlanetInfo != null)
            {
                Initialized = true;
                SetPlanetQuizCompletion();
                EmitChanges();
            }
        }

        /// <summary>
        /// Rebuilds from scratch: both dictionaries of each item are cleared, then every detail is
        /// placed by its content_id. For example, details A, B and C with completed {B} give
        /// Answered {B} and Unanswered {A, C}. A repeated content_id within one item keeps its
        /// first detail.
        /// </summary>
        private void SetPlanetQuizCompletion()
        {
            if (PlanetInfo != null)
            {
                // Needs UserManagerStore.Instance.CurrentChild to be set.
                var completedQuiz = DBManager.Instance.GetCompletedQuiz(UserManagerStore.Instance.CurrentChild.ChildID);

                for (int i = 0; i < PlanetInfo.planetItems.Count; i++)
                {
                    PlanetInfo.planetItems[i].AnsweredItems.Clear();
                    PlanetInfo.planetItems[i].UnAnsweredItems.Clear();
                    for (int j = 0; j < PlanetInfo.planetItems[i].details.Count; j++)
                    {
                        var di = PlanetInfo.planetItems[i].details[j];

                        if (completedQuiz.Contains(di.content_id))
                        {
                            if (!PlanetInfo.planetItems[i].AnsweredItems.ContainsKey(di.content_id))
                            {
                                PlanetInfo.planetItems[i].AnsweredItems.Add(di.content_id, di);
                            }
                        }
                        else
                        {
                            if (!PlanetInfo.planetItems[i].UnAnsweredItems.ContainsKey(di.content_id))
                            {
                                PlanetInfo.planetItems[i].UnAnsweredItems.Add(di.content_id, di);
                            }
                        }
                    }
                }
            }
        }

    }

}
