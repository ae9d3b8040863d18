/*
 * Parses surprise catalogue, unlock and daily responses from server JSON, and drives two Unity
 * screens that observe SurpriseryStore. SurpriseParser builds a SurpriseInfo that holds every item
 * in a dictionary by id; families hold references to those same item objects, and each listed item
 * points back to the last family that lists it. The unlocked-list and daily parsers unwrap a
 * top-level "result" object. CollectionRenderer redraws tabs, scroller, item view, backgrounds and
 * progress bar on each store refresh, chosen by RenderState and CollectionState. MachineRenderer
 * shows the surprise to unlock and, on one button press, unlocks it through the server or locally
 * for guests, then opens the Surprisery scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.Tweening;
using FluxUnity;
using JetBrains.Annotations;
using PeldaNor;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using SurpriseRenderState = Flux.SurpriseryRenderState;
using SurpriseryColletionState = Flux.SurpriseryColletionState;

namespace PeldaNor
{
    /// <summary>
    /// A group of surprises with display data; filled by SurpriseParser from one entry of the
    /// "families" array.
    /// </summary>
    public class SurpriseFamily
    {
        public int lastUpdate { get; set; }
        public int id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string logo { get; set; }
        public string color { get; set; }
        /// <summary>
        /// Holds the same SurpriseItem instances stored in SurpriseInfo.AllItemList, so a change to
        /// an item is seen from both.
        /// </summary>
        public List<SurpriseItem> ItemList { get; set; }
        
        /// <summary>
        /// SurpriseParser leaves this at zero. CollectionRenderer compares it with its cached count
        /// to decide whether the scroller must be rebuilt.
        /// </summary>
        public int unlockedCount { get; set; }
        
        public Color GetColor()
        {
            // A null or empty color falls back to black. Otherwise the hex string is converted by
            // the HexToColor extension.
            if (!string.IsNullOrEmpty(color))
            {
                return color.HexToColor();
            }
            return Color.black;
        }
    }

    /// <summary>
    /// The parsed catalogue. groupId is not filled by SurpriseParser.
    /// </summary>
    public class SurpriseInfo
    {
        public string timestamp { get; set; }
        public int groupId { get; set; }
        public List<SurpriseFamily> families { get; set; }
        /// <summary>
        /// Keyed by item id; the single owner of each SurpriseItem that families and link maps
        /// refer to.
        /// </summary>
        public Dictionary<int, SurpriseItem> AllItemList { get; set; }
        
        //Dictionary of all the contents that are linked to a surprise
        [CanBeNull]
        public Dictionary<string, SurpriseContentLink> SurpriseLinkedToCatalogItem { get; set; }
        
        /// <summary>
        /// Keyed by the link's ItemName rather than its ItemId, unlike the catalog map above. A
        /// later link with the same name replaces the earlier one.
        /// </summary>
        [CanBeNull]
        public Dictionary<string, SurpriseContentLink> SurpriseLinkedToInternalDrawing { get; set; }
    }

    /// <summary>
    /// Turns the catalogue response into a SurpriseInfo in two passes. Items are read first so that
    /// families, read second, can look up their members by id.
    /// </summary>
    public class SurpriseParser : IParse<SurpriseInfo>
    {
        public string Json { get; private set; }
        public SurpriseInfo Result { get; private set; }
        
        public SurpriseInfo Parse(string json)
        {
            // Json and Result keep the last input and output, so a caller can read them back after
            // Parse.
            Json = json;
            JSONNode surprisInfo = JSON.Parse(json)["result"];
            this.Log("Result count: " + surprisInfo.Count);
            Result = new SurpriseInfo();
            Result.families = new List<SurpriseFamily>();
            Result.AllItemList = new Dictionary<int, SurpriseItem>();
            Result.timestamp = surprisInfo["timestamp"];
            Result.SurpriseLinkedToCatalogItem = new Dictionary<string, SurpriseContentLink>();
            Result.SurpriseLinkedToInternalDrawing = new Dictionary<string, SurpriseContentLink>();

            JSONNode items = surprisInfo["surprises_detail"];
            if (items == null)
            {
                // Result has already been assigned the partly built info, so the Result property
                // is non-null even when this returns null.
                return null;
            }
            foreach (JSONNode itemNode in items.Children)
            {
                int id = itemNode["id"].AsInt;
                // Duplicate ids keep only the first occurrence; later entries with the same id are
                // skipped entirely, links included.
                if (Result.AllItemList.ContainsKey(id) == false)
                {
                    SurpriseItem item = new SurpriseItem();
                    item.id = id;
                    item.title = itemNode["title"].Value;
                    item.lastUpdate = itemNode["lastUpdate"].AsInt;
                    item.image = itemNode["image"].Value;
                    item.imageDetail = itemNode["imageDetail"].Value;
                    item.description = itemNode["description"].Value;

                    JSONNode contentLinksNode = itemNode["contentLinks"];
                    List<SurpriseContentLink> contentlinks = new List<SurpriseContentLink>();

                    foreach (JSONNode contentlink in contentLinksNode.Children)
                    {
                        SurpriseContentLink surpriseLink = new SurpriseContentLink();
                        surpriseLink.ItemId = contentlink["id"].Value;
                        surpriseLink.ItemName = contentlink["name"].Value;
                        // The integer is cast straight to the enum. Types other than Catalog and
                        // MKInternalDrawing are kept only in the item's own contentLinks list.
                        surpriseLink.Type = (SurpriseContentLink.LinkType) contentlink["type"].AsInt;
                        surpriseLink.SurpriseID = item.id;

                        if (surpriseLink.Type == SurpriseContentLink.LinkType.Catalog)
                        {
                            // Indexer assignment, so when two items link the same catalog id, the
                            // item parsed later wins.
                            Result.SurpriseLinkedToCatalogItem[surpriseLink.ItemId] = surpriseLink;
                        }
                        else if (surpriseLink.Type == SurpriseContentLink.LinkType.MKInternalDrawing)
                        {
                            Result.SurpriseLinkedToInternalDrawing[surpriseLink.ItemName] = surpriseLink;
                        }
                        
                        contentlinks.Add(surpriseLink);
                    }
                    
                    item.contentLinks = contentlinks;
                    // Add cannot throw here because ContainsKey was checked above for this id.
                    Result.AllItemList.Add(item.id, item);
                }

            }

            JSONNode families = surprisInfo["families"];
            foreach (JSONNode familyNode in families.Children)
            {
                SurpriseFamily family = new SurpriseFamily();
                family.id = familyNode["id"].AsInt;
                family.title = familyNode["title"].Value;
                family.lastUpdate = familyNode["lastUpdate"].AsInt;
                family.logo = familyNode["logo"].Value;
                family.color = familyNode["color"].Value;
                family.description = familyNode["description"].Value;
                family.ItemList = new List<SurpriseItem>();
                JSONNode itemSet = familyNode["surprises"];
                // Each child is an item id. Ids with no parsed item are skipped silently.
                foreach (JSONNode item in itemSet.Children)
                {
                    if (Result.AllItemList.ContainsKey(item.AsInt))
                    {
                        family.ItemList.Add(Result.AllItemList[item.AsInt]);
                        // An item listed by several families ends up pointing at the family
                        // processed last.
                        Result.AllItemList[item.AsInt].Family = family;
                    }
                }
                Result.families.Add(family);
            }
            
            return Result;
        }
    }
    
    /// <summary>
    /// Shape expected by JsonUtility after the "result" wrapper is stripped.
    /// </summary>
    [Serializable]
    public class UnlockedSurpriseList
    {
        public List<string> unlockedSurprise;

        /// <summary>
        /// Unwrapped from the "result" object as DailyInfo is; null when the body does not parse.
        /// </summary>
        public static UnlockedSurpriseList CreateFromJSON(string jsonString)
        {
            return new UnlockedSurpriseListParser().Parse(jsonString);
        }
    }
    
    [Serializable]
    public class DailyInfo
    {
        public int lastUpdate;
        public string id;
        public string title;
        public string description;
        public string image;
        public string imageDetail;
        /// <summary>
        /// Not part of the JSON. It is expected to hold the already downloaded image that
        /// MachineRenderer turns into a sprite.
        /// </summary>
        public Texture2D texture;

        /// <summary>
        /// Strips the wrapper by text instead of parsing it. For example, {"result":{"id":"7"}}
        /// loses its prefix, becomes {"id":"7"}}, and Remove drops the last brace. Replace removes
        /// every occurrence of the prefix, not only the leading one, and an empty input makes
        /// Remove throw, since no try block surrounds it here.
        /// </summary>
        public static DailyInfo CreateFromJSON(string jsonString) {
            Debug.LogError("CreateFromJSON");
            jsonString = jsonString.Trim().Replace("{\"result\":", "");
            jsonString = jsonString.Remove(jsonString.Length - 1);
            return JsonUtility.FromJson<DailyInfo>(jsonString);
        }
    }

    public class UnlockedSurpriseListParser : IParse<UnlockedSurpriseList>
    {
        public string Json { get; private set; }
        public UnlockedSurpriseList Result { get; private set; }

        /// <summary>
        /// Uses the same text unwrap as DailyInfo.CreateFromJSON. For example,
        /// {"result":{"unlockedSurprise":["3","5"]}} becomes {"unlockedSurprise":["3","5"]}.
        /// </summary>
        public UnlockedSurpriseList Parse(string jsonString)
        {
            Json = jsonString;
            this.Log(jsonString);
            
            try
            {
                jsonString = jsonString.Trim().Replace("{\"result\":", "");
                jsonString = jsonString.Remove(jsonString.Length - 1);
                Result = JsonUtility.FromJson<UnlockedSurpriseList>(jsonString);
            }
            catch
            {
                Debug.LogError("Unlocked surprise json is invalid: " + jsonString);
                return null;
            }

            return Result;
        }
    }

    public class DailyInfoParser : IParse<DailyInfo>
    {
        public string Json { get; private set; }
        public DailyInfo Result { get; private set; }

        /// <summary>
        /// Reads through SimpleJSON instead of the text unwrap. description is not read here.
        /// </summary>
        public DailyInfo Parse(string json)
        {
            Json = json;
            this.Log(json);

            // Result is created before the try, so a failure part way through still returns an
            // object, with the fields read so far set and the rest at defaults.
            Result = new DailyInfo();
            try
            {
                JSONNode data = JSON.Parse(json)["result"];

                Result.lastUpdate = data["lastUpdate"].AsInt;
                Result.id = data["id"].Value;
                Result.title = data["title"].Value;
                Result.image = data["image"].Value;
                Result.imageDetail = data["imageDetail"].Value;
            }
            catch
            {
                
            }
            return Result;
        }
    }
    
    /// <summary>
    /// Store observer for the collection screen. Every decision in Refresh reads the store's
    /// current state, not the event, except for the SurpriseryDataUpdated shortcut.
    /// </summary>
    public class CollectionRenderer : FluxBaseRenderer
    {
        public TabManager TabManager;
        public SurpriseScroller Scroller;
        public SurpriseItemView SurpriseItemView;
        public SupProgressBar ProgressBar;
        public GameObject CollectionView;
        public GameObject MachineButton;
        public Text Title;
        public GameObject CameraObject;

        private SurpriseryStore m_SurpriseryStore;
        private bool m_Uregistered;
        /// <summary>
        /// The family currently on screen. Compared against the store's CurrentFamily to skip
        /// redundant rebuilds.
        /// </summary>
        private SurpriseFamily m_CurFamily;
        /// <summary>
        /// The item whose detail view is open. Non-null means leaving VIEW_ITEM must fade the title
        /// back and deselect its cell.
        /// </summary>
        private SupSelectedItem m_CurItem;
        /// <summary>
        /// Set whenever the screen is hidden, so the next VIEW_COLLECTION refresh rebuilds even if
        /// the family is unchanged.
        /// </summary>
        private bool m_Reload;
        private DateTime m_LastDailyUpdate;
        public List<GameObject> BackgroundList;

        /// <summary>
        /// The unlockedCount seen when m_CurFamily was last drawn. For example, a cached 3 against
        /// a store value of 4 forces a redraw.
        /// </summary>
        private int m_CurrentUnlockedItems;
        
        private void Start()
        {
            m_SurpriseryStore = FluxBaseStore<SurpriseryStore>.Instance;
            m_SurpriseryStore.RegisterObserver(this);
        }

        private void Update()
        {
            // Escape is ignored while a message box is shown, so the box can take the back key
            // instead.
            if(Input.GetKeyDown(KeyCode.Escape) && !MessageBox.Instance.Active)
            {
                ProcessBackButton();
            }
        }

        private void ToggleBackground(bool toggle)
        {
            // Unlike SetBackgroundColor, this tolerates an unassigned list.
            if (BackgroundList == null)
            {
                return;
            }
            for (int i = 0; i < BackgroundList.Count; i++)
            {
                BackgroundList[i].SetActive(toggle);
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            this.Log("CollectionRenderer => OnRefresh()");
            if (m_SurpriseryStore.RenderState == SurpriseRenderState.Open)
            {
                ToggleBackground(true);
                // A data-only update just rebinds the scroller to the family already on screen and
                // skips the rest. It relies on m_CurFamily having been set by an earlier refresh.
                if (refreshEvent is SurpriseryDataUpdated)
                {
                    Scroller.UpdateData(m_CurFamily.ItemList);
                    return;
                }

                CollectionView.SetActive(true);
                CameraObject.SetActive(true);
                // Without a loaded catalogue the screen cannot be built. The message differs by
                // connectivity, and dismissing it closes the external content.
                if (m_SurpriseryStore.SurpriseInfo != null)
                {
                    TabManager.Initialize(m_SurpriseryStore.SurpriseInfo.families);
                }
                else
                {
                    if (!InternetChecker.Instance.HasInternet)
                        MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"),false, (o => ContentManager.CloseExternalContent()));
                    else
                        MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"),false, (o => ContentManager.CloseExternalContent()));
                    return;
                }

                switch (m_SurpriseryStore.CollectionState)
                {
                    case SurpriseryColletionState.VIEW_UNLOCKED:
                    {
                        // Jumps straight to the family of the store's SupItem and passes the item
                        // to the scroller, using the scroller's default for its third argument.
                        if (m_SurpriseryStore.SupItem != null)
                        {
                            m_Reload = false;
                            m_CurFamily = m_SurpriseryStore.SupItem.Family;
                            m_CurrentUnlockedItems = m_CurFamily.unlockedCount;
                            TabManager.SetFamily(m_CurFamily);
                            Scroller.UpdateData(m_CurFamily.ItemList, m_SurpriseryStore.SupItem);
                            SetBackgroundColor();
                            Camera.main.backgroundColor = m_CurFamily.GetColor();
                        }
                        break;
                    }
                    case SurpriseryColletionState.VIEW_COLLECTION:
                    {                  
                        if (m_SurpriseryStore.SupItem != null)
                        {
                            m_Reload = false;
                            m_CurFamily = m_SurpriseryStore.SupItem.Family;
                            m_CurrentUnlockedItems = m_CurFamily.unlockedCount;
                            TabManager.SetFamily(m_CurFamily);
                            // Same as VIEW_UNLOCKED, but passes false as the scroller's third
                            // argument.
                            Scroller.UpdateData(m_CurFamily.ItemList, m_SurpriseryStore.SupItem, false);
                            SetBackgroundColor();
                            Camera.main.backgroundColor = m_CurFamily.GetColor();
                        }
                        else if (m_SurpriseryStore.CurrentFamily != null && m_SurpriseryStore.CurrentItem == null 
                                 && (m_CurFamily != m_SurpriseryStore.CurrentFamily || m_Reload || m_SurpriseryStore.CurrentFamily.unlockedCount != m_CurrentUnlockedItems))
                        {
                            m_CurrentUnlockedItems = m_SurpriseryStore.CurrentFamily.unlockedCount;
                            m_Reload = false;
                            m_CurFamily = m_SurpriseryStore.CurrentFamily;
                            Scroller.UpdateData(m_CurFamily.ItemList);
                            TabManager.SetFamily(m_CurFamily);
                            SetBackgroundColor();
                            Camera.main.backgroundColor = m_CurFamily.GetColor();
                        }
                        else if (m_SurpriseryStore.CurrentFamily == null && m_CurFamily == null && m_SurpriseryStore.SurpriseInfo != null)
                        {
                            SurpriseFamily firstFamily = m_SurpriseryStore.FamilyWithMostUnlockedItems;
                            m_CurrentUnlockedItems = firstFamily.unlockedCount;
                            m_Reload = false;
                            m_CurFamily = firstFamily;
                            Scroller.UpdateData(firstFamily.ItemList);
                            TabManager.SetFamily(firstFamily);
                            SetBackgroundColor();
                            Camera.main.backgroundColor = m_CurFamily.GetColor();
                        }

                        // Runs after any of the branches above, which closes the state left by a
                        // previous VIEW_ITEM refresh.
                        if (m_CurItem != null)
                        {
                            Title.DOFade(1f, 1f);
                            if(m_CurItem.CellItem != null)
                                m_CurItem.CellItem.Deselect();
                            m_CurItem = null;
                        }
                        
                        break;
                    }
                    case SurpriseryColletionState.VIEW_ITEM:
                    {
                        // Keeps tabs, scroller and colours on the item's family, hides the title,
                        // and remembers the item so VIEW_COLLECTION can undo this later.
                        if (m_SurpriseryStore.CurrentItem != null)
                        {
                            m_CurFamily = m_SurpriseryStore.CurrentItem.Item.Family;
                            m_CurrentUnlockedItems = m_SurpriseryStore.CurrentItem.Item.Family.unlockedCount;
                            TabManager.SetFamily(m_SurpriseryStore.CurrentItem.Item.Family);
                            Scroller.UpdateData(m_SurpriseryStore.CurrentItem.Item.Family.ItemList, m_SurpriseryStore.SupItem, false);
                            SetBackgroundColor();
                            Camera.main.backgroundColor = m_SurpriseryStore.CurrentItem.Item.Family.GetColor();
                            Title.DOFade(0f, 1f);
                            
                            m_CurItem = m_SurpriseryStore.CurrentItem;
                            SurpriseItemView.Open(m_CurItem);
                        }
                        
                        break;
                    }
                }

                // Reached only from the switch path. The data-update and missing-catalogue paths
                // return earlier.
                RefreshProgressBar();
            }
            else
            {
                // Any render state other than Open hides the screen and marks it for a full
                // rebuild on return.
                m_Reload = true;
                CollectionView.SetActive(false);
                CameraObject.SetActive(false);
                ToggleBackground(false);
            } 
        }

        /// <summary>
        /// Tints each background with the family colour mixed toward white by (i+1)*0.1, so the
        /// first is 10% white and the third 30%. From the tenth on, Color.Lerp clamps at pure
        /// white. Every child of each background must have a second child with a SpriteRenderer,
        /// and BackgroundList must be assigned.
        /// </summary>
        private void SetBackgroundColor()
        {
            for (int i = 0; i < BackgroundList.Count; i++)
            {
                Color backgroundColor = Color.Lerp(m_CurFamily.GetColor(), Color.white, (i+1)*.1f);
                for (int j = 0; j < BackgroundList[i].transform.childCount; j++)
                {
                    Transform childTransform = BackgroundList[i].transform.GetChild(j);
                    childTransform.GetChild(1).GetComponent<SpriteRenderer>().color = backgroundColor;
                }
            }
        }
        
        private void OnDestroy()
        {
            // The flag makes sure the observer is removed from the store only once.
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                FluxBaseStore<SurpriseryStore>.Instance.UnregisterObserver(this);
            }
        }

        /// <summary>
        /// Camera scanning is only offered when no item is open, the device is online, and the
        /// catalogue is loaded and marked up to date by SIUpToDate.
        /// </summary>
        public void OpenQRReader()
        {
            if (m_SurpriseryStore.CurrentItem != null)
            {
                return;
            }
            
            if (!InternetChecker.Instance.HasInternet)
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_NETWORK_NOT_AVAILABLE"));
                return;
            }

            if (m_SurpriseryStore.SurpriseInfo != null && m_SurpriseryStore.SIUpToDate)
            {
                // The dispatch runs through RunIfPermitted for the camera permission, with
                // NO_CAMERA_AUTHORIZED passed as the text key.
                PeldaNorPermissions.RunIfPermitted(SendOpenQRReaderAction, DevicePermission.Camera, "NO_CAMERA_AUTHORIZED");
            }
            else
            {
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_MESSAGE_SERVICE_UNAVAILABLE"));
            }
        }
        
        /// <summary>
        /// Counts unlocked items across all families, not just the one on screen. For example, 12
        /// items with 5 unlocked gives SetProgress(12, 5).
        /// </summary>
        private void RefreshProgressBar()
        {
            int unlockedCount = 0;
            foreach (KeyValuePair<int, SurpriseItem> i in m_SurpriseryStore.SurpriseInfo.AllItemList)
            {
                if (i.Value.unlocked)
                {
                    unlockedCount++;
                }
            }

            if (ProgressBar != null)
            {
                ProgressBar.SetProgress(m_SurpriseryStore.SurpriseInfo.AllItemList.Count, unlockedCount);
            }
        }

        /// <summary>
        /// Back is ignored while an item detail is open or the screen is not Open. Otherwise the
        /// external content is closed.
        /// </summary>
        public void ProcessBackButton()
        {
            if (m_SurpriseryStore.CurrentItem != null || m_SurpriseryStore.RenderState != SurpriseRenderState.Open)
            {
                return;
            }
            
            if (m_SurpriseryStore.RenderState == SurpriseRenderState.Open)
            {
                ContentManager.CloseExternalContent();
            }
        }

        private void SendOpenQRReaderAction()
        {
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_OPEN_QRREADER());
        }
    }

    /// <summary>
    /// Store observer for the unlock machine. It shows the surprise image, waits for one button
    /// press, then performs the unlock.
    /// </summary>
    public class MachineRenderer : FluxBaseRenderer
    {
        public GameObject MachineView;
        public GameObject Machine;
        public SpriteRenderer SupSprite;
        public Animator ButtonAnim;
        public Animator MachineAnim;
        public GameObject BackButton;
        
        private SurpriseryStore m_SurpriseryStore;
        private bool m_Uregistered;
        private int m_ID;
        private string m_Code;
        private string m_ImageURL;
        private bool m_Pressed;
        /// <summary>
        /// Set once an image is shown or being loaded, so later store refreshes leave the machine
        /// alone.
        /// </summary>
        private bool alreadLoadedSurpriseSprite;

        private void Start()
        {
            m_SurpriseryStore = FluxBaseStore<SurpriseryStore>.Instance;
            m_SurpriseryStore.RegisterObserver(this);
            m_Pressed = false;
        }
        
        private void Update()
        {
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                ProcessBackButton();
            }
        }

        public override void Refresh(IFluxEvent refreshEvent)
        {
            this.Log("MachineRenderer => OnRefresh()");
            // A daily refresh with no DailyInfo leaves the flag false, so the next refresh tries
            // again.
            if (alreadLoadedSurpriseSprite)
                return;

            if (m_SurpriseryStore.CurrentUnlockSource == SurpriseryStore.SurpriseUnlockSource.Daily)
            {
                if (m_SurpriseryStore.DailyInfo != null)
                {
                    // The daily id is a string in DailyInfo, and int.Parse throws if it is not
                    // numeric. The sprite reuses DailyInfo.texture, which must already be loaded,
                    // centred at 100 pixels per unit.
                    m_ID = int.Parse(m_SurpriseryStore.DailyInfo.id);
                    m_ImageURL = m_SurpriseryStore.DailyInfo.imageDetail;
                    SupSprite.sprite = Sprite.Create(m_SurpriseryStore.DailyInfo.texture,
                        new Rect(0, 0, m_SurpriseryStore.DailyInfo.texture.width,
                            m_SurpriseryStore.DailyInfo.texture.height), new Vector2(0.5f, 0.5f), 100f, 0,
                        SpriteMeshType.FullRect);
                    ButtonAnim.SetTrigger("Surprise_loaded");
                    alreadLoadedSurpriseSprite = true;
                }
            }
            else
            {
                // Set before the asynchronous load, so a refresh arriving while the image
                // downloads does not start a second load.
                alreadLoadedSurpriseSprite = true;
                m_ID = FluxBaseStore<SurpriseryStore>.Instance.ItemToUnlock;
                m_Code = FluxBaseStore<SurpriseryStore>.Instance.CodeToUnlock;
                m_ImageURL = FluxBaseStore<SurpriseryStore>.Instance.ImageToUnlock;

                // On success the button animation is triggered; on failure OnSpriteFailed runs as
                // a coroutine on this component.
                ImageHelper.LoadSprite(SupSprite, m_ImageURL, OnSpriteLoad, () => StartCoroutine(OnSpriteFailed()));
            }
            // The machine is shown on every refresh that passes the guard, even before the image
            // arrives.
            MachineView.SetActive(true);
            Machine.SetActive(true);
        }

        public void ButtonClick()
        {
            // m_Pressed makes the button one-shot and also disables ProcessBackButton from then
            // on.
            if (!m_Pressed)
            {
                m_Pressed = true;
                MachineAnim.SetBool("blStop", true);
                ButtonAnim.SetBool("blStop", true);

                // Only registered users reach the server; guests get a local unlock with no
                // unlocked list.
                if (!FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.IsGuest)
                {
                    StartCoroutine(NotifyServer());
                }
                else
                {//show fake indifinite animation and unlock surprise
                    StartCoroutine(GetGuestSup());
                }
            }
        }

        /// <summary>
        /// After a fixed 5 second delay, asks the server to unlock m_ID. The indexer throws if m_ID
        /// is not in the loaded catalogue.
        /// </summary>
        private IEnumerator NotifyServer()
        {
            yield return new WaitForSeconds(5f);

            SurpriseItem si = FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList[m_ID];
            FluxBaseStore<SurpriseryStore>.Instance.CodeToUnlock = m_Code;
            
            String DeviceUniqueServerId = null;
            // Only QR unlocks send an identifier: a fresh 32-character hex string from a new Guid
            // without hyphens. Other sources pass null.
            if (m_SurpriseryStore.CurrentUnlockSource == SurpriseryStore.SurpriseUnlockSource.QRCode)
            {
                DeviceUniqueServerId = System.Guid.NewGuid().ToString().Replace("-", "");
            }
            
            SvUnlockSurprise unlockSurprise = new SvUnlockSurprise(FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.Locale.ToString(),
                FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentChild.ChildID, m_ID,
                DeviceUniqueServerId, FluxBaseMonoBehaviourStore<UserManagerStore>.Instance.CurrentUser.CountryID);

            Coroutine<IServiceRequest> request = this.StartCoroutine<IServiceRequest>(ServiceManager.Instance.GetService(unlockSurprise));

            yield return request.coroutine;

            // Only status 200 counts as success. The parsed list can still be null if the body
            // does not unwrap, and it is dispatched as is.
            if (request.Value.ResponseCode == 200)
            {
                UnlockedSurpriseListParser parser = new UnlockedSurpriseListParser();
                UnlockedSurpriseList unlockedSurpriseList = parser.Parse(request.Value.Body);
                FluxBaseStore<SurpriseryStore>.Instance.CodeToUnlock = m_Code;
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(
                    new MK_SUP_UNLOCK_ITEM() {SurpriseItem = si, UnlockedSurpriseList = unlockedSurpriseList});
                    
                ContentManager.Instance.OpenScene(MKConstants.SurpriseryScene);
            }
            else
            {
                // Failure is recorded with the scanned code, status and body, then the user is
                // told and the external content is closed when the message is dismissed.
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_ANALYTICS_TRACK_EVENT()
                {
                    AnalyticsTrackEvent = new AnalyticsTrackEvent()
                    {
                        Category = "QR Code server notify failed",
                        Action = "Code -> " + m_Code,
                        Label = request.Value.ResponseCode + " : " + request.Value.Body
                    }
                });
                
                MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"),false, (o => ContentManager.CloseExternalContent()));
            }
        }
        
        /// <summary>
        /// Guest path with the same 5 second delay as NotifyServer. It dispatches the unlock
        /// without an UnlockedSurpriseList and needs m_ID to exist in AllItemList.
        /// </summary>
        private IEnumerator GetGuestSup()
        {
            yield return new WaitForSeconds(5f);

            SurpriseItem si = FluxBaseStore<SurpriseryStore>.Instance.SurpriseInfo.AllItemList[m_ID];
            FluxBaseStore<SurpriseryStore>.Instance.CodeToUnlock = m_Code;
            FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MK_SUP_UNLOCK_ITEM() {SurpriseItem = si});
            ContentManager.Instance.OpenScene(MKConstants.SurpriseryScene);
        }

        private void OnSpriteLoad()
        {
            ButtonAnim.SetTrigger("Surprise_loaded");
        }
        
        /// <summary>
        /// Reports the failed image only when the device is online, so offline failures are not
        /// recorded. After 1.5 seconds it shows an error that returns to the hub on dismiss.
        /// </summary>
        private IEnumerator OnSpriteFailed()
        {
            if (InternetChecker.Instance.HasInternet)
            {
                FailedToUnlockSurpriseBecauseImageDoesntLoad();
            }
            yield return new WaitForSeconds(1.5f);
            
            MessageBox.Instance.ShowMessageAsync("", MKLanguageManager.Instance.GetTextValue("ERROR_GENERIC_NETWORK"),false, (o => FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub())));
        }

        private void FailedToUnlockSurpriseBecauseImageDoesntLoad()
        {
            CrashlyticsThreadSafe.RecordCustomException("Machine Render cant unlock surprise", 
                "Failed to load surprise image: " + m_ImageURL,
                new System.Diagnostics.StackTrace());
        }

        private void OnDestroy()
        {
            if (!m_Uregistered)
            {
                m_Uregistered = true;
                FluxBaseStore<SurpriseryStore>.Instance.UnregisterObserver(this);
            }
        }

        /// <summary>
        /// Back returns to the hub only before the button is pressed. Unlike CollectionRenderer, it
        /// does not check for an open message box.
        /// </summary>
        public void ProcessBackButton()
        {
            if(!m_Pressed)
                FluxDispatcher<MKDispatcher>.Instance.Dispatch(new MKOpenHub());
        }
    }
}
