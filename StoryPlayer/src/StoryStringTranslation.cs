/*
 * One serializable pairing of a language with its translated text.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace StoryPlayer
{
  [Serializable]
  public class StoryStringTranslation
  {
    public StoryLanguage Language;
    public string Value;
  }
}
