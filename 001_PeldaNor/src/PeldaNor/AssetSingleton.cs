using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace PeldaNor
{
    /// <summary>
    /// AssetSingleton is a generic Singleton that instantiates a prefab on demand.  
    /// Instead of attaching the PeldaNorGameManager script to a Unity object that is in the base scene, you just have to call: PeldaNorGameManager.Instance., which will load a prefab and make it only one instance.
    /// Follow these instructions: 
    /// 1. Implement the PrefabSettings attribute, using the folder and file name meant to instance.
    /// 2. Create a prefab with the exact same naem as in PrefabSettings
    /// 3. Attach the script that extends the AssetSingleton to that prefab and make sure it is a SINGLETON (has a private constructor)
    /// 4. Set the script that was just attached as an AssetBundle
    /// 5. Set the Prefab as an AssetBundle, will have the exact same name.
    /// 6. Copy the Prefab to the StreamingAssets folder.
    /// 
    /// IMPORTANT: Prefab must be a Prefab with only a script containing the AssetSingleton logic.
    /// 
    /// </summary>
    /// <typeparam name="T">The type of the script that the singleton will return</typeparam>
    public class AssetSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// Prefab to spawn in the instance, set from Assets, or loaded from files.
        /// </summary>
        public static GameObject Prefab;

        /// <summary>
        /// The true instance of the AssetSingleton
        /// </summary>
        public static T m_Instance = null;

        /// <summary>
        /// Bool to see if instancing has been completed
        /// </summary>
        static bool m_Instanciated = false;

        /// <summary>
        /// Bool to determine to don't destroy on load
        /// </summary>
        static bool m_DontDestroyOnLoad = false;

        /// <summary>
        /// Prefab name to be loaded from file or from assets
        /// </summary>
        static string _PrefabName = string.Empty;

        /// <summary>
        /// Is instancing currently taking place?  To prevent several calls producing more than one instance.
        /// </summary>
        static bool _Instancating = false;

        /// <summary>
        /// Get the instance for the AssetSingleton. It stays null until WaitForInstance has spawned it.
        /// </summary>
        public static T Instance => m_Instance;

        /// <summary>
        /// Is the instance finished? Use this if you need to wait for it to instantiate using Coroutines.
        /// Example: if (PeldaNorGameManager.Instance.IsInstanciated == false) yield return new WaitUntil(() => PeldaNorGameManager.Instance.IsInstanciated);
        /// </summary>
        public static bool IsInstanciated => m_Instanciated;

        public static IEnumerator WaitForInstance()
        {
            //Verify if instancing is taking place, to prevent two calls producing more than one instance.
            if (_Instancating)
            {
                // A second caller waits here until the first load ends, then finds the instance
                // already made and does not spawn another.
                yield return new WaitUntil(() => _Instancating == false);
            }

            // Set before any yield so callers arriving during the bundle load take the wait above.
            _Instancating = true; //So no other instance will be created.

            if (m_Instanciated == false) //If instance is not created
            {

                if (Prefab == null) //Try to get the instance from the loaded assetbundles
                {
                    Type t = typeof(T);
                    PrefabSettings prefabSettings = Attribute.GetCustomAttribute(t, typeof(PrefabSettings)) as PrefabSettings;
                    if (prefabSettings == null)  //Then there is no prefab attribute here.
                    {
                        DebugAG.LogError("There is no Prefab Atrribute for AssetSingleton of type \"" + t + "\".");
                        // Every early exit clears the flag, or later callers would wait forever.
                        _Instancating = false;
                        yield break;
                    }

                    _PrefabName = prefabSettings.Name;
                    m_DontDestroyOnLoad = prefabSettings.Persist;

                    // The bundle file is named like the prefab and sits under the platform folder,
                    // e.g. "<streamingAssets>/Asset_Bundles/<platform>/<Name>".
                    var path = Path.Combine(Application.streamingAssetsPath + "/" + MKConstants.AssetBundlesFolder + "/" + AssetBundles.Utility.GetPlatformName() + "/", _PrefabName);

                    Debug.LogError("Trying to load resource '" + _PrefabName + "' from: " + path);

                    var bRequest = AssetBundle.LoadFromFileAsync(path);

                    yield return bRequest;

                    if (bRequest.assetBundle == null)
                    {
                        Debug.LogError("Failed to load asset bundle file for: " + _PrefabName);
                        _Instancating = false;
                        yield break;
                    }

                    // Reading .asset waits for the load to finish; the bundle is then unloaded
                    // with false so the loaded prefab stays usable.
                    Prefab = bRequest.assetBundle.LoadAssetAsync(_PrefabName).asset as GameObject;
                    bRequest.assetBundle.Unload(false);
                }

                // Throws if the prefab lacks a T component or failed to load as a GameObject.
                m_Instance = Instantiate(Prefab).GetComponent<T>();
                m_Instanciated = true; //Now it is instantiated
                _Instancating = false; //So another instance can be created
                // Callers that read the yielded value get the instance; the lines below run only
                // if the enumerator is driven further.
                yield return m_Instance;
            }

            _Instancating = false; //So another instance can be created
            yield return m_Instance;
        }

        /// <summary>
        /// Unload this object
        /// </summary>
        public void Unload()
        {
            // Clearing the prefab makes the next WaitForInstance reload it from its bundle.
            Prefab = null;
            Destroy(gameObject);
        }

        protected virtual void Awake()
        {
            // A copy placed in a scene or spawned later removes itself while an instance exists.
            if (m_Instanciated) //If instance exists, don't awake
            {
                Destroy(gameObject);
                return;
            }

            // Persist is read from the attribute only on the path that loads the bundle, so it
            // applies to instances from that load.
            if (m_DontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }

            this.Initialize();
        }

        protected virtual void OnDestroy()
        {
            // Only the registered instance resets the static state; destroyed duplicates leave it
            // as is.
            if(m_Instance == this)
            {
                this.Log("Destroying AssetSingleton of type " + typeof(T));
                m_Instanciated = false;
                m_Instance = default(T);
            }
        }

        /// <summary>
        /// In this function, you should manage every aspect about initializing this object.  For instance, load from files or web or anything else.
        /// Override this if you need to initialize anything.
        /// </summary>
        protected virtual void Initialize()
        {   
        }
    }

    /// <summary>
    /// Inherited, so subclasses of an attributed singleton reuse its prefab name and persist flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class PrefabSettings : Attribute
    {
        public readonly string Name;
        /// <summary>
        /// If the instantiated prefab survives after a load
        /// </summary>
        public readonly bool Persist;

        /// <summary>
        /// Settings of the prefab that the AssetSingleton loads from its asset bundle
        /// </summary>
        /// <param name="name">Name of the prefab</param>
        public PrefabSettings(string name, bool persist = false)
        {
            Name = name;
            Persist = persist;
        }
    }
}
