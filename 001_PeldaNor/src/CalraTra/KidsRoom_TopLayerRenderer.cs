using FluxUnity;
using MKExternal;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTra
{
    /// <summary>
    /// The room's top layer: its close button leaves the room, and a selected spot opens its activity through the host
    /// with a new drawing (no drawing name), as the room's drawings open theirs.
    /// </summary>
    public class KidsRoom_TopLayerRenderer : FluxBaseRenderer
    {
        [SerializeField] private Button _CloseBtn;

        private bool _Unregistered;

        private void Start()
        {
            KidsRoom_Store.Instance.RegisterObserver(this);
            _CloseBtn.onClick.AddListener(OnCloseClicked);
        }

        private void OnDestroy()
        {
            if (!_Unregistered)
            {
                if (KidsRoom_Store.InstanceExists)
                    KidsRoom_Store.Instance.UnregisterObserver(this);

                _Unregistered = true;
            }
        }

        public override void Refresh(IFluxEvent transition)
        {
            if (transition is KidsRoom_ObjectSelected selected)
            {
                switch (selected.Area)
                {
                    case KidsRoom_Area.MagicPaint:
                        MKExternalInterface.Instance.OpenDrawingMode.Invoke(DrawingCategory.Magic, null);
                        break;
                    case KidsRoom_Area.FreeDraw:
                        MKExternalInterface.Instance.OpenDrawingMode.Invoke(DrawingCategory.FreeDraw, null);
                        break;
                    case KidsRoom_Area.CameraDraw:
                        MKExternalInterface.Instance.OpenDrawingMode.Invoke(DrawingCategory.Camera, null);
                        break;
                }
            }
        }

        private void OnCloseClicked()
        {
            KidsRoom_Dispatcher.Instance.Dispatch(new KidsRoom_CloseContent());
        }
    }
}
