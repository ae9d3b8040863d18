/*
 * Data shapes for the planet quiz. PlanetQuizDB is an asset created from the editor's create menu
 * that holds regions, info texts and flat question and answer entries, while PlanetQuizDBJSON
 * carries only the regions and infos. Question is an assembled question with its answers, and
 * QuestionData pairs it with its info and a Remote flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cynero.MK.Planet {
  [CreateAssetMenu(fileName = "New Planet Quiz DB", menuName = "PeldaNor/Planet/Quiz DB", order = 1)]
  public class PlanetQuizDB : ScriptableObject {
    public List<Region> Regions = new List<Region>();
    public List<QuestionInfo> Infos = new List<QuestionInfo>();

    public List<QuestionEntry> Questions = new List<QuestionEntry>();
    public List<AnswerEntry> Answers = new List<AnswerEntry>();
    public string CustomPrefixId = "999999999";
  }

  [Serializable]
  public class PlanetQuizDBJSON {
    public List<Region> Regions = new List<Region>();
    public List<QuestionInfo> Infos = new List<QuestionInfo>();
  }

  [Serializable]
  public class QuestionEntry {
    public string Id;
    public string Question;
  }

  [Serializable]
  public class AnswerEntry {
    public string Id;
    public string Country;
    public string Capital;
    public string Flag;
    /// <summary>
    /// GeoZone uses the same Continents enum as Question.ContinentType and the music renderer's
    /// switch.
    /// </summary>
    public Continents GeoZone;
  }

  [Serializable]
  public class Question {
    public string Id;
    public string InfoId;
    public Continents ContinentType;
    public string Image;

    public string Text;
    public List<Answer> Answers = new List<Answer>();
  }

  public class QuestionData {
    public Question Question;
    public QuestionInfo Info;
    public bool Remote;
  }


  [Serializable]
  public class QuestionInfo {
    public string Id;
    public string Info;
  }
}
