/*
 * Controls one playlist card inside a scroller: each frame Update scales, tilts, pushes back in
 * depth and re-sorts the card from its world x position, using values from
 * PlayListCardElemMacros.instance. SetRenderer must be called before a press, since
 * OnButtonPressed and SnapToMe reach the scroller through mainRenderer. A press on a card near the
 * scroller's first child dispatches EmojiMusic_AlbumPressed with the stored index; otherwise the
 * card is scrolled into place. The Animator's Unlocked flag is set on enable and by
 * SetLockedState.
 */
using UnityEngine;
using UnityEngine.UI;
using TaltaZo;
using FluxUnity;
using TMPro;
using UnityEngine.UI.ScrollSnaps;

namespace EmojiMusic.UI{
public class PlaylistCardElem : MonoBehaviour {
    private EmojiMusic_MainRenderer mainRenderer;
    public bool isEnabled = true;

    public GameObject symerexIndex; 

    public TextMeshProUGUI textSymerexIndex;

    public Image thumbnail;

    public int index;

    public void SetRenderer(EmojiMusic_MainRenderer renderer){
        mainRenderer = renderer;
    }

    public void SetPlaylistIndex(int _index){
        index = _index;
    }

    public void SetCover(Sprite cover){
        thumbnail.overrideSprite = cover;       
    }

    public void SetTextName(string _name){
    }

    public void SetSymerexIndex(int index){
        // For example, 5 shows "5/24".
        textSymerexIndex.text = index + "/24";
    }

    public void SetLockedState(bool isUnlocked){
        GetComponent<Animator>().SetBool("Unlocked", isUnlocked);
        GetComponent<Animator>().SetTrigger("Normal");
        // symerexIndex is shown only while the card is locked.
        symerexIndex?.SetActive(!isUnlocked);
    }

    public void SetButtonState(bool enable){
        // With the Animator disabled the card's animation stops, and Update then only sets its
        // canvas to sorting order -1.
        isEnabled = enable;
        GetComponent<Animator>().enabled = enable;
    }

    public void OnButtonPressed(){
        if(!isEnabled) return;
        RectTransform ourTransform = transform.GetComponent<RectTransform>();
        Vector2 containerPosition = mainRenderer.scroller.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
        mainRenderer.scroller.GetPositionOfChild(ourTransform, out Vector2 ourPosition);
        // Within 20 units the card counts as already in place, so the press opens it; farther away
        // the first press only scrolls to it.
        if(Vector2.Distance(ourPosition, containerPosition) < 20){
            EmojiMusic_Dispatcher.Instance.Dispatch(new EmojiMusic_AlbumPressed{playlistIndex = index});
        }else{
            SnapToMe(ourTransform);
        }
        return;
    }

    private void SnapToMe(RectTransform self){
        if(mainRenderer != null){
            mainRenderer.scroller.ScrollToSnappableChild(self, 1.0f, new Scroller.OvershootInterpolator(1.0f));
        }
    }

    public float GetRelativePosition(){
        // Equals 1.25 - 0.75 * |x|, which is 1.25 at x = 0 and 0.5 at x = 1.
        return 0.5f + (0.75f - (Mathf.Abs(transform.position.x) * 0.75f));
    }

    void Start(){
        GetComponent<Button>().onClick.AddListener(OnButtonPressed);
    }

    void Update(){
        if(isEnabled){
            float scaleFactor = GetRelativePosition() * PlayListCardElemMacros.instance.scale_delta;
            // The product is capped at 1, so a card never scales past one.
            if(scaleFactor > 1){
                scaleFactor = Mathf.Min(scaleFactor, 1.0f);
            }
            transform.localScale = Vector3.one * scaleFactor;
            transform.rotation = Quaternion.Euler(0, transform.position.x * PlayListCardElemMacros.instance.rotation_delta, 0);
            Vector3 newAnchoredPosition3D = GetComponent<RectTransform>().anchoredPosition3D;
            newAnchoredPosition3D.z = Mathf.Abs(PlayListCardElemMacros.instance.z_delta * transform.position.x);
            GetComponent<RectTransform>().anchoredPosition3D = newAnchoredPosition3D;
            // Cards nearer x = 0 draw on top: x = 2.35 gives -23 after truncation, so the order is
            // 77.
            GetComponentInChildren<Canvas>().sortingOrder = (int)-(Mathf.Abs(10 * transform.position.x)) + 100;
        }else{
            GetComponentInChildren<Canvas>().sortingOrder = -1;
        }
    }

    void OnEnable(){
        GetComponent<Animator>().SetBool("Unlocked", true);
    }   
}

}
