/*
 * Effect that fades the listed sprites by setting alpha between From and To while keeping their
 * RGB. Each renderer is disabled once its alpha is at or below MinAlphaToTurnOff.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace PeldaNor.Utils
{
    [ExecuteInEditMode]
    public class SpritesAlphaController : EffectController
    {

        [Serializable]
        public class SpriteObject
        {
            public SpriteRenderer Renderer;
            public float From=0;
            public float To=1;
        }

        public List<SpriteObject> Sprites;
        public float MinAlphaToTurnOff=0.01f;

        public override void ApplyChanges(float interpolation)
        {
            foreach (var spritePair in Sprites)
            {
				
                var color = spritePair.Renderer.color;
                color.a = Mathf.Lerp(spritePair.From, spritePair.To, interpolation);
                spritePair.Renderer.color = color;
                // With the default of 0.01, an alpha of 0.01 turns the renderer off and 0.02 keeps
                // it on.
                spritePair.Renderer.enabled=(color.a>MinAlphaToTurnOff);
                
            }
        }
    }
}
