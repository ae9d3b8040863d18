// Stand-in for UnityEngine.UI (Button, face-mask area): the click event is serializable, so an instantiated button gets its own event.
using System;

namespace UnityEngine.UI
{
    public partial class Button
    {
        [Serializable]
        public partial class ButtonClickedEvent { }
    }
}
