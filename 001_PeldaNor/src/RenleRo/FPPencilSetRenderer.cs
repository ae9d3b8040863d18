using System.Collections.Generic;
using FluxUnity;
using UnityEngine;
using UnityEngine.UI;

namespace RenleRo
{
    /// <summary>
    /// The colour pencil box of the blank sheet: one pencil per colour; it shows while the store is
    /// in ColorPencilSet and goes away on any other state or once a colour is picked.
    /// MeldeRia's pencil box without the scrolling and sounds.
    /// </summary>
    public class FPPencilSetRenderer : FluxBaseRenderer
    {
        [SerializeField] private GameObject _Container;
        [SerializeField] private FPPencil _PencilPrefab;
        [SerializeField] private List<Color> _ColorSet;
        [SerializeField] private RectTransform _PencilContainer;
        [SerializeField] private Button _CloseButton;

        private bool _Unregistered;
        private FPStore _Store;

        private void Start()
        {
            _Store = FPStore.Instance;
            _Store.RegisterObserver(this);

            foreach (var color in _ColorSet)
            {
                Instantiate(_PencilPrefab, _PencilContainer, false).SetColor(color);
            }

            _CloseButton.onClick.AddListener(() => FPDispatcher.Instance.Dispatch(new FPClosePencilSet()));
        }

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                if (FPStore.InstanceExists)
                    FPStore.Instance.UnregisterObserver(this);

                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is FPUIStateChanged)
            {
                _Container.SetActive(_Store.CurrentUIState == FPUIState.ColorPencilSet);
            }
            else if (transition is FPColorPicked)
            {
                _Container.SetActive(false);
            }
        }
    }
}
