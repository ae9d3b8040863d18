/*
 * Base for components that refresh one sibling component from a localization key: Awake caches the
 * sibling, Start subscribes to language changes and can refresh at once, and OnDestroy
 * unsubscribes. Each service access is skipped when the service is not instantiated.
 */
using UnityEngine;

namespace Forge.Unity.IxraDor.Widget
{
    public abstract class LocalizedComponent<T> : MonoBehaviour where T : Component
    {
        [Header("Localization Key")]
        [SerializeField]
        protected string m_LocalizationKey;
        /// <summary>
        /// Despite the name, the first refresh it controls happens in Start.
        /// </summary>
        [Header("Settings")]
        [SerializeField]
        protected bool m_LocalizeOnAwake = true;

        protected T m_Component;

        private void Awake()
        {
            m_Component = GetComponent<T>();
        }

        /// <summary>
        /// CustomAwake runs after the subscription and first refresh, and runs even when the
        /// service is absent.
        /// </summary>
        private void Start()
        {
            if (Service.IsInstantiated())
            {
                Service.Instance.OnLanguageChanged += UpdateLocalizedComponent;
                if (m_LocalizeOnAwake)
                    UpdateLocalizedComponent();
            }
            CustomAwake();
        }

        private void OnDestroy()
        {
            if (Service.IsInstantiated())
            {
                Service.Instance.OnLanguageChanged -= UpdateLocalizedComponent;
            }
            CustomOnDestroy();
        }

        protected virtual void CustomAwake()
        {

        }

        protected virtual void CustomOnDestroy()
        {

        }

        public abstract void UpdateLocalizedComponent();
    }
}
