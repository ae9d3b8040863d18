/*
 * Defines two serializable story games, a quiz and a sliding puzzle, which each turn their
 * authored fields into a runtime parameter object through GameParams. Validate reports missing or
 * out-of-range settings, and the resource properties list the assets each game refers to, skipping
 * optional audio or images that are empty. Both games report StoryAction.None when lost. The quiz
 * reads its button click sound from Page.Story, so Page has to be assigned before its GameParams
 * is read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
	[Serializable]
	public class StoryQuizGame : IStoryGame, IStoryValidatable
	{
		/// <summary>
		/// Not serialized, so it is empty after deserialization until the owning page sets it;
		/// GameParams dereferences it.
		/// </summary>
		[NonSerialized] public StoryPage Page;

		public StoryImageResource QuestionImage;
		public StoryImageResource AnswerImage;

		public StoryTextAttributes TitleAttributes;
		public StoryTextAttributes QuestionAttributes;
		public StoryTextAttributes AnswerAttributes;

		public StoryAudioResource CorrectAnswerSoundEffect;
		public StoryAudioResource WrongAnswerSoundEffect;
		public StoryAudioResource VictorySoundEffect;

		public StoryString QuizzTitle;
		public StoryString ContinueText;

		public StoryQuizzQuestion[] Questions;

		public StoryColor RightAnswerTintColor = StoryColor.White;
		public StoryColor WrongAnswerTintColor = StoryColor.White;

		public StoryValidationResult Validate()
		{
			var e = new StoryValidationResult();
			// question image optional
			if (AnswerImage.IsEmpty) e.AddError(new StoryValidationError("Quizz : Answer image is required!"));
			if (QuizzTitle.IsEmpty) e.AddError(new StoryValidationError("Quizz : The Quizz title is required!"));
			// no validation for AudioResources, as they are optional
			for (var i = 0; i < Questions.Length; i++)
				e.CombineWith(Questions[i].Validate(), "Question " + i + " : ");
			return e;
		}

		public StoryGameType GameType { get { return StoryGameType.Quizz; } }

		public IGameParams GameParams
		{
			get
			{
				// Starts from the defaults, so any field not overwritten below, such as
				// QuestionBackImage when QuestionImage is empty, keeps its default value.
				var quizParams = QuizGameParams.GetDefault();
				// Called without an emptiness check; Validate treats the answer image as required.
				quizParams.AnswerBackImage = AnswerImage.ToSprite();
				if (!QuestionImage.IsEmpty)
					quizParams.QuestionBackImage = QuestionImage.ToSprite();
				quizParams.AnswerAttributes = AnswerAttributes.ToGameTextAttributes();
				quizParams.TitleAttributes = TitleAttributes.ToGameTextAttributes();
				quizParams.QuestionAttributes = QuestionAttributes.ToGameTextAttributes();
				quizParams.CorrectAnswerClip = CorrectAnswerSoundEffect.ToAudioClip();
				quizParams.VictoryClip = VictorySoundEffect.ToAudioClip();
				quizParams.WrongAnswerClip = WrongAnswerSoundEffect.ToAudioClip();
				// The button click sound comes from the shared story rather than from this quiz.
				quizParams.ButtonClickClip = Page.Story.ButtonClickSound.ToAudioClip();
				quizParams.AnswerCorrectTint = RightAnswerTintColor.Color;
				quizParams.AnswerWrongTint = WrongAnswerTintColor.Color;
				quizParams.QuizTitle = QuizzTitle.ValueForCurrentContext;
				quizParams.FadeDelay = 0.3f;
				quizParams.TransitionDelay = 0.5f;
				// Falls back to the fixed English text when no localized continue text is
				// authored.
				var nextQuestionText = "Continue";
				if (!ContinueText.IsEmpty)
					nextQuestionText = ContinueText.ValueForCurrentContext;
				quizParams.ContinueText = nextQuestionText;

				var quizList = new List<QuizData>();
				for (var i = 0; i < Questions.Length; i++)
				{
					var item = Questions[i];
					var quizData = new QuizData();
					quizData.QuizText = item.Question.ValueForCurrentContext;
					quizData.ExtraInfo = item.ExtraInfo.ValueForCurrentContext;
					var quizAnswers = new List<QuizAnswer>();
					// The correct answer is always added first, so it sits at index 0 of every
					// AnswerList. For example, a question with three other answers gives four
					// answers, and only index 0 has IsValid set to true.
					var quizAnswerCorrect = new QuizAnswer();
					quizAnswerCorrect.Answer = item.CorrectAnswer.ValueForCurrentContext;
					quizAnswerCorrect.IsValid = true;
					quizAnswers.Add(quizAnswerCorrect);
					for (var j = 0; j < item.OtherAnswers.Length; j++)
					{
						var answer = item.OtherAnswers[j].ValueForCurrentContext;
						var quizAnswer = new QuizAnswer();
						quizAnswer.Answer = answer;
						quizAnswer.IsValid = false;
						quizAnswers.Add(quizAnswer);
					}
					quizData.AnswerList = quizAnswers;
					quizList.Add(quizData);
				}
				quizParams.Quiz = quizList;
				return quizParams;
			}
		}

		public IEnumerable<StoryImageResource> ImageResources
		{
			get
			{
				// The question image is optional, so only non-empty images are listed.
				if (!AnswerImage.IsEmpty) yield return AnswerImage;
				if (!QuestionImage.IsEmpty) yield return QuestionImage;
			}
		}

		public IEnumerable<StoryAudioResource> AudioResources
		{
			get
			{
				if (!CorrectAnswerSoundEffect.IsEmpty) yield return CorrectAnswerSoundEffect;
				if (!VictorySoundEffect.IsEmpty) yield return VictorySoundEffect;
				if (!WrongAnswerSoundEffect.IsEmpty) yield return WrongAnswerSoundEffect;
			}
		}

		public IEnumerable<StoryTextAttributes> TextsAttributes
		{
			get
			{
				// All three attribute sets are listed, even when they are unused.
				yield return TitleAttributes;
				yield return AnswerAttributes;
				yield return QuestionAttributes;
			}
		}

		public StoryAction OnGameLost
		{
			get { return StoryAction.None; }
		}
	}

	[Serializable]
	public class StorySlidePuzzleGame : IStoryGame, IStoryValidatable
	{
		public int PuzzleColumns;
		public int PuzzleRows;
		public StoryImageResource PuzzleImage;
		public float BackgroundTransparency = 0.25f;
		public Color PieceBorderColor = Color.gray;

		public StoryAudioResource ChoosePieceSound;
		public StoryAudioResource SlidePieceSound;
		public StoryAudioResource CompletePuzzleSound;
		public StoryAudioResource ScramblePuzzleSound;

		public bool ShowOnBoarding = false;

		public StoryValidationResult Validate()
		{
			var e = new StoryValidationResult();
			if (PuzzleImage.IsEmpty) e.AddError(new StoryValidationError("Slide Puzzle Game: A puzzle image is required!"));
			// Columns and rows must each lie between 2 and 10, inclusive.
			if (PuzzleColumns < 2 || PuzzleColumns > 10 || PuzzleRows < 2 || PuzzleRows > 10) e.AddError(new StoryValidationError("Slide Puzzle Game: Column and Row size must be inside the range [2-8]"));
			// The transparency must lie between 0.0 and 1.0, inclusive.
			if (BackgroundTransparency < 0.0f || BackgroundTransparency > 1.0f) e.AddError(new StoryValidationError("Slide Puzzle Game: Background transparency must be inside the range [0.0 - 1.0]"));
			return e;
		}

		public StoryGameType GameType { get { return StoryGameType.SlidePuzzle; } }

		public IGameParams GameParams
		{
			get
			{
				// The defaults come first; every authored field is then copied over them.
				var gameParams = SlidePuzzle.SlidePuzzleGameParams.GetDefault();

				gameParams.PuzzleColumns = PuzzleColumns;
				gameParams.PuzzleRows = PuzzleRows;
				gameParams.PuzzleImage = PuzzleImage.MainSprite;
				gameParams.BackgroundTransparency = BackgroundTransparency;
				gameParams.PieceBorderColor = PieceBorderColor;
				gameParams.ChoosePieceSound = ChoosePieceSound.ToAudioClip();
				// Each sound is converted even when it is empty. AudioResources, by contrast,
				// lists only the sounds that are not empty.
				gameParams.SlidePieceSound = SlidePieceSound.ToAudioClip();
				gameParams.CompletePuzzleSound = CompletePuzzleSound.ToAudioClip();
				gameParams.ScramblePuzzleSound = ScramblePuzzleSound.ToAudioClip();
				gameParams.ShowOnBoarding = ShowOnBoarding;

				return gameParams;
			}
		}

		public IEnumerable<StoryImageResource> ImageResources
		{
			get
			{
				// Listed unconditionally, because Validate requires a puzzle image.
				yield return PuzzleImage;
			}
		}

		public IEnumerable<StoryAudioResource> AudioResources
		{
			get
			{
				if (!ChoosePieceSound.IsEmpty) yield return ChoosePieceSound;
				if (!SlidePieceSound.IsEmpty) yield return SlidePieceSound;
				if (!CompletePuzzleSound.IsEmpty) yield return CompletePuzzleSound;
				if (!ScramblePuzzleSound.IsEmpty) yield return ScramblePuzzleSound;
			}
		}

		public IEnumerable<StoryTextAttributes> TextsAttributes
		{
			get
			{
				// The puzzle has no text settings, so the sequence is empty.
				yield break;
			}
		}

		public StoryAction OnGameLost
		{
			// The puzzle defines no action for a loss.
			get { return StoryAction.None; }
		}
	}
}
