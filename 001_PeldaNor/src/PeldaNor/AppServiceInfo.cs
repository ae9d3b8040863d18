/*
 * Defines the Unity assets that describe the app's services. A database asset maps each
 * AppServiceType to an AppServiceInfo asset, which holds that service's bundle, scene,
 * orientation, permission and view settings. AppServiceManager looks up the info by type, stores
 * the caller's context on it and dispatches the info as the service to open.
 */
using System;

namespace PeldaNor
{
    using System.Collections.Generic;
    using UnityEngine;
    using JetBrains.Annotations;
    
    //------------------------------
    /// <summary>
    /// Serializable Dictionary
    /// </summary>
    [System.Serializable]
    public class AppServiceDictionary : SDictionary<AppServiceType, AppServiceInfo>
    {
    }
    
    //------------------------------
    /// <summary>
    /// ScriptableObject class that stores information about each service.(Scene name,devicepermission, etc)
    /// </summary>
    [System.Serializable]
    [UnityEngine.CreateAssetMenu(fileName = "AppServiceDB", menuName = "Magic Lanrezo/AppService/New Service Database", order = 2)]
    public class AppServiceDatabase : UnityEngine.ScriptableObject
    {
        /// <summary>
        /// Filled in through the Unity inspector. The manager throws when a requested service type
        /// has no entry here.
        /// </summary>
        [SerializeField] private AppServiceDictionary _Database;
        public AppServiceDictionary Database => _Database;
    }

    [System.Serializable]
    [UnityEngine.CreateAssetMenu(fileName = "New App Service", menuName = "Magic Lanrezo/AppService/New Service", order = 2)]
    public class AppServiceInfo : UnityEngine.ScriptableObject
    {
        [SerializeField] private AppServiceType _ServiceType;
        public AppServiceType ServiceType {get { return _ServiceType;} }

        /// <summary>
        /// Unlike the other backing fields, the bundle and scene fields are public. An empty scene
        /// name makes the manager throw when it opens the service.
        /// </summary>
        [SerializeField] public string _BundleName;
        public string BundleName {get { return _BundleName;} }
        [SerializeField] public string _SceneName;
        public string SceneName {get { return _SceneName; } }
        [SerializeField] private ScreenOrientation _ScreenOrientation;
        public ScreenOrientation ScreenOrientation { get { return _ScreenOrientation; } }
        [SerializeField] private bool _RequiresPermission;
        public bool RequiresPermission { get { return _RequiresPermission; } }
        [SerializeField] private DevicePermission _DevicePermission;
        public DevicePermission DevicePermission { get { return _DevicePermission; } }
        [SerializeField] private string _ViewName;
        public string ViewName { get { return _ViewName; } }
        
        /// <summary>
        /// Unity does not serialize auto-properties, so this is runtime-only state. It is
        /// overwritten each time the service opens, and the QR screen reads it back through the
        /// navigation store's active service.
        /// </summary>
        [CanBeNull] public IAppServiceContext ServiceContext { get; set; }
    }
}
