using FluxUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RenleRo
{
    /// <summary>
    /// One pencil of the colour box: shows its colour and, when tapped, picks it.
    /// </summary>
    public class FPPencil : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image _Image;

        public Color Color { get; private set; }

        public void SetColor(Color color)
        {
            Color = color;
            if (_Image != null)
                _Image.color = color;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            FluxDispatcher<FPDispatcher>.Instance.Dispatch(new FPColorPicked { Color = Color });
        }
    }
}
