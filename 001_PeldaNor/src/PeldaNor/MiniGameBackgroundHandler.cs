/*
 * Tints groups of background sprites and the main camera from one base colour. InitColorScheme
 * blends the base towards each group's own target colour by that group's weight. It writes the
 * resulting colour to every renderer in the group. The camera background is blended the same way
 * with CamColor and CamColorPerc.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PeldaNor
{
    public class MiniGameBackgroundHandler : MonoBehaviour
    {
        /// <summary>
        /// Each ColorN list pairs with weight PN and target ColorPN. A weight of 0 keeps the base
        /// colour and a weight of 1 gives the target outright.
        /// </summary>
        public List<SpriteRenderer>    Color1List;
        public float                   P1 = 0.2f;
        public Color                   ColorP1 = Color.white;

        public List<SpriteRenderer>    Color2List;
        public float                   P2 = 0.1f;
        public Color                   ColorP2 = Color.white;

        public List<SpriteRenderer>    Color3List;
        public float                   P3 = 0.05f;
        public Color                   ColorP3 = Color.white;

        public List<SpriteRenderer>    Color4List;
        public float                   P4 = 0.2f;
        public Color                   ColorP4 = Color.white;

        public List<SpriteRenderer>    Color5List;
        public float                   P5 = 0.1f;
        public Color                   ColorP5 = Color.white;

        public List<SpriteRenderer>    Color6List;
        public float                   P6 = 0.8f;
        public Color                   ColorP6 = Color.white;

        public List<SpriteRenderer>    Color7List;
        public float                   P7 = 0.5f;
        public Color                   ColorP7 = Color.white;

        public List<SpriteRenderer>    Color8List;
        public float                   P8 = 0.5f;
        public Color                   ColorP8 = Color.white;

        public Color                   CamColor = Color.white;
        /// <summary>
        /// Defaults to 0, so unless it is set the camera background takes the base colour
        /// unchanged.
        /// </summary>
        public float                   CamColorPerc;

        void Start()
        {
            
        }

        void Update()
        {
            
        }

        public void InitColorScheme(Color baseColor)
        {
            // Color.Lerp clamps the weight to 0..1. With a blue base (0,0,1) and a white target at
            // 0.2, the result is (0.2,0.2,1).
            Color thisColor = Color.Lerp(baseColor, ColorP1, P1);
            SetColor(Color1List, thisColor);

            thisColor = Color.Lerp(baseColor, ColorP2, P2);
            SetColor(Color2List, thisColor);

            thisColor = Color.Lerp(baseColor, ColorP3, P3);
            SetColor(Color3List, thisColor);

            thisColor = Color.Lerp(baseColor, ColorP4, P4);
            SetColor(Color4List, thisColor);

            thisColor = Color.Lerp(baseColor, ColorP5, P5);
            SetColor(Color5List, thisColor);

            thisColor = Color.Lerp(baseColor, ColorP6, P6);
            SetColor(Color6List, thisColor);

            thisColor = Color.Lerp(baseColor, ColorP7, P7);
            SetColor(Color7List, thisColor);

            thisColor = Color.Lerp(baseColor, ColorP8, P8);
            SetColor(Color8List, thisColor);

            thisColor = Color.Lerp(baseColor, CamColor, CamColorPerc);
            // Needs a camera tagged MainCamera, because Camera.main is null otherwise.
            Camera.main.backgroundColor = thisColor;
        }

        /// <summary>
        /// Writes the same colour to every renderer in the list. An empty list changes nothing, but
        /// each list must be assigned.
        /// </summary>
        private void SetColor(List<SpriteRenderer> srList, Color color)
        {
            for (int i = 0; i < srList.Count; i++)
            {
                srList[i].color = color;
            }
        }
    }
}
