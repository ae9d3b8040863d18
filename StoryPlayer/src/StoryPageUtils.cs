/*
 * Gathers the resources a story page depends on, as lazy sequences built by extension methods on
 * StoryPage. Each sequence reads the page's own field first, then each element in array order,
 * then the game's collections only when the page is a game, and drops entries that report empty or
 * invalid. GetAllResources chains only images and audio, so fonts and text attributes must be
 * gathered separately.
 */
using System.Collections.Generic;
using PeldaNor.StoryPlayer;

namespace StoryPlayer
{
    public static class StoryPageUtils
    {
        /// <summary>
        /// All images come before any audio. Both calls are iterators, so nothing is read from the
        /// page until the result is enumerated, and each new enumeration walks the page again.
        /// </summary>
        public static IEnumerable<StoryResource> GetAllResources(
            this StoryPage page)
        {
            foreach(var r in page.GetImageResources())
            {
                yield return r;
            }

            foreach(var r in page.GetAudioResources())
            {
                yield return r;
            }
        }

        public static IEnumerable<StoryImageResource> GetImageResources(
            this StoryPage page)
        {
            if(!page.BackgroundImage.IsEmpty)
            {
                yield return page.BackgroundImage;
            }

            var elements = page.Elements;

            for(int i = 0, length = elements.Length; i < length; i++)
            {
                var e = elements[i];

                // Element results are filtered by IsEmpty here as well, so empty entries an
                // element returns never reach the caller.
                foreach(var r in e.GetImageResources())
                {
                    if(!r.IsEmpty)
                    {
                        yield return r;
                    }
                }
            }

            // The game is read only when IsGame is true, so a non-game page never touches its Game
            // value.
            if(page.IsGame)
            {
                foreach(var r in page.Game.ImageResources)
                {
                    if(!r.IsEmpty)
                    {
                        yield return r;
                    }
                }
            }
        }

        public static IEnumerable<StoryAudioResource> GetAudioResources(
            this StoryPage page)
        {
            if(!page.BackgroundMusic.IsEmpty)
            {
                yield return page.BackgroundMusic;
            }

            var elements = page.Elements;

            for(int i = 0, length = elements.Length; i < length; i++)
            {
                var e = elements[i];

                foreach(var r in e.GetAudioResources())
                {
                    if(!r.IsEmpty)
                    {
                        yield return r;
                    }
                }
            }

            if(page.IsGame)
            {
                foreach(var r in page.Game.AudioResources)
                {
                    if(!r.IsEmpty)
                    {
                        yield return r;
                    }
                }
            }
        }

        /// <summary>
        /// There is no page-level font, so a page with no elements and no game yields nothing.
        /// Fonts are filtered by IsValid rather than IsEmpty.
        /// </summary>
        public static IEnumerable<StoryFontResource> GetFontResources(
            this StoryPage page)
        {
            var elements = page.Elements;

            for(int i = 0, length = elements.Length; i < length; i++)
            {
                var e = elements[i];

                foreach(var r in e.GetFontResources())
                {
                    if(r.IsValid)
                    {
                        yield return r;
                    }
                }
            }

            if(page.IsGame)
            {
                // Game fonts come from the game's text attributes, one per attribute, so a font
                // shared by several attributes is yielded once for each of them.
                foreach(var r in page.Game.TextsAttributes)
                {
                    if(r.Font.IsValid)
                    {
                        yield return r.Font;
                    }
                }
            }
        }

        public static IEnumerable<StoryTextAttributes> GetTextsAttributes(
            this StoryPage page)
        {
            var elements = page.Elements;

            for(int i = 0, length = elements.Length; i < length; i++)
            {
                var e = elements[i];

                // Element attributes are taken only when the element's text is not empty, while
                // the game's attributes below are yielded without any check.
                if(!e.Text.IsEmpty)
                {
                    yield return e.Text.Attributes;
                }
            }

            if(page.IsGame)
            {
                foreach(var r in page.Game.TextsAttributes)
                {
                    yield return r;
                }
            }
        }
    }
}
