/*
 * Binds a UI Toggle to a GameObject. The toggle mirrors and sets the object's active state, except
 * for objects tagged MaskComponent, where it enables or disables their Mask component instead.
 */
using UnityEngine;
using System;

using PeldaNor;
using UnityEngine.UI;

public class ToggleObject : MonoBehaviour {
  public GameObject ObjectRef;
  public Text Name;
  public Toggle ObjToggle;

  void Start () {    
    ObjToggle = gameObject.GetComponent<Toggle>();

    if (ObjectRef != null) {
      ObjToggle.isOn = ObjectRef.activeSelf;
    }
  }

  public void Initialize(GameObject obj) {
    Name.text = obj.name;
    ObjectRef = obj;

    // Initialize can run before Start assigns ObjToggle; in that case Start syncs the toggle state
    // instead.
    if (ObjToggle != null) {
      ObjToggle.isOn = ObjectRef.activeSelf;
    }
  }

  public void Toggle() {
    if (ObjectRef == null) {
      return;
    }

    if (ObjectRef.tag.Equals("MaskComponent")) {
      Mask mask = ObjectRef.GetComponent<Mask>();
      if(mask != null) {
        mask.enabled = ObjToggle.isOn;
      }
    } else {
      ObjectRef.SetActive(ObjToggle.isOn);
    }
  }
}
