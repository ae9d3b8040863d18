/*
 * Describes a whack game as serializable story data and turns it into runtime game parameters.
 * Each entry in ItemsToWhac becomes a WhackItem with its animations, and the clips, score label,
 * scales and score settings are copied onto WhacGameParams defaults. The same data also backs
 * validation and lists the image, audio and text resources the game uses.
 */
using System.Collections.Generic;
using System.Linq;
using StoryPlayer.WhacGame;
using UnityEngine;
using PeldaNor.StoryPlayer;

namespace StoryPlayer {
  [System.Serializable]
  public class StoryWhacGame : IStoryGame, IStoryValidatable {
    /// <summary>
    /// One whackable item: its normal image, plus an optional image for when it is hit and an
    /// optional back layer.
    /// </summary>
    [System.Serializable]
    public class WhacItemResource {
      public StoryImageResource ItemImage;
      public StoryImageResource ItemWhackedImage;
      public StoryImageResource BackImage;

      /// <summary>
      /// ItemImage is always converted, and a null whacked or back image becomes a null animation
      /// instead of being converted.
      /// </summary>
      public WhackItem GetWhackItemInfo () {
        return new WhackItem {
          ItemAnimation = ItemImage.ToAnimatedSprite (),
          WhackedAnim = ItemWhackedImage != null ? ItemWhackedImage.ToAnimatedSprite () : null,
          BackLayerAnim = BackImage != null ? BackImage.ToAnimatedSprite () : null
        };
      }
    }
    public WhacItemResource [] ItemsToWhac;
    public StoryAudioResource WhackItemClip;
    public StoryAudioResource MissItemClip;
    public StoryAudioResource VictoryClip;
    public StoryText ScoreLabel;
    /// <summary>
    /// A Width and Height of 1 is the default scale for items, and BackLayerScale below uses the
    /// same default.
    /// </summary>
    public StoryGameElementSize ItemScale = new StoryGameElementSize { Width = 1f, Height = 1f };
    public StoryGameElementSize BackLayerScale = new StoryGameElementSize { Width = 1f, Height = 1f };
    public int TargetScore = 10;
    public int ItemScorePoints = 1;
    public bool ShowOnBoarding = false;

    #region IStoryGame Properties
    public StoryGameType GameType { get { return StoryGameType.Whac; } }

    public IGameParams GameParams {
      get {
        // The game starts from the defaults, then difficulty is set to Easy, and every other field
        // set here is overwritten from this object on each read.
        var gameParams = WhacGameParams.GetDefault ();
        gameParams.Difficulty = MinigameDifficulty.Easy;
        // Items keep the order of ItemsToWhac, and a new list of WhackItem is built each time the
        // property is read.
        gameParams.ItemsSprites = ItemsToWhac.Select(i => i.GetWhackItemInfo()).ToList();
        gameParams.WhackItemClip = WhackItemClip.ToAudioClip();
        gameParams.MissItemClip = MissItemClip.ToAudioClip();
        gameParams.VictoryClip = VictoryClip.ToAudioClip();
        gameParams.TargetScore = TargetScore;
        gameParams.ItemScorePoints = ItemScorePoints;
        gameParams.ScoreAttributes = ScoreLabel.ToGameTextAttributes();
        gameParams.ItemScale = ItemScale.ToVector2();
        gameParams.BackLayerScale = BackLayerScale.ToVector2();
        gameParams.ShowOnBoarding = ShowOnBoarding;
        return gameParams;
      }
    }
    #endregion

    #region IStoryValidatable Methods
    public StoryValidationResult Validate () {
      StoryValidationResult result = new StoryValidationResult ();
      // A single error is added if the array is empty or if any entry has an empty ItemImage;
      // otherwise the result has no errors.
      if (ItemsToWhac.Length == 0 || ItemsToWhac.Any (image => image.ItemImage.IsEmpty))
        result.AddError (new StoryValidationError ("Whac Game : You must have at least one item and a sprite assigned to ItemImage!"));
      return result;
    }

    public IEnumerable<StoryImageResource> ImageResources {
      get {
        foreach(var itemWhac in ItemsToWhac) {
          yield return itemWhac.ItemImage;
          // Both of these checks test the entry's ItemImage, so the whacked and back images are
          // yielded whenever the item image is set, whatever their own state.
          if(!itemWhac.ItemImage.IsEmpty)
            yield return itemWhac.ItemWhackedImage;
          if(!itemWhac.ItemImage.IsEmpty)
            yield return itemWhac.BackImage;
        }
      }
    }

    public IEnumerable<StoryAudioResource> AudioResources {
      get {
        // The three clips are yielded in a fixed order: whack, miss, then victory.
        yield return WhackItemClip;
        yield return MissItemClip;
        yield return VictoryClip;
      }
    }

    public IEnumerable<StoryTextAttributes> TextsAttributes {
      get {
        yield return ScoreLabel.Attributes;
      }
    }

    public StoryAction OnGameLost {
      get {
        // Losing this game leads to no story action.
        return StoryAction.None;
      }
    }
    #endregion
  }
}
