/*
 * Attaches a click listener to this object's Button. The listener dispatches StartGame with the
 * inspector-set level parameters, then OpenGame, in that order.
 */
using UnityEngine;
using UnityEngine.UI;
using FluxUnity;

namespace FlyAngry
{
    public class StartLevelHandler : MonoBehaviour
    {
        public LevelParameters Parameters;

        // Use this for initialization
        void Start()
        {
            GetComponent<Button>().onClick.AddListener(() =>
            {
                ABDispatcher.Instance.Dispatch(new StartGame() { Parameters = Parameters });
                ABDispatcher.Instance.Dispatch(new OpenGame());
            });
        }
    }
}
