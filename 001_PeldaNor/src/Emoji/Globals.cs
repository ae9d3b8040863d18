/*
 * Shared string and number constants, grouped by use: animation IDs, a popup panel tag,
 * blend-shape name parts, face-tracker action-unit names and config strings, file names, and the
 * iOS video size.
 */
using UnityEngine;

namespace Emoji {
    public class Globals {
        public static class AnimationID {
            public static readonly string In = "in";
            public static readonly string Middle = "middle";
            public static readonly string Out = "out";
        }
        public static class Tags {
            public static readonly string popupPanelTag = "popUpPanel";
        } // class Tags

        /// <summary>
        /// Four face parts; the tracker names and configs below are grouped by the same parts.
        /// </summary>
        public static class BlendShapeNames {
            public static readonly string mouthString = "mouth";
            public static readonly string eyeString = "eye";
            public static readonly string eyebrowString = "eyebrow";
            public static readonly string cheekString = "cheek";
        }
        /// <summary>
        /// Mouth has one unit, and eyes, eyebrows and cheeks each have a left and a right unit.
        /// </summary>
        public static class VisageAuNames {
            public static readonly string mouthString = "au_lower_lip_drop";
            public static readonly string eyeLeftString = "au_leye_closed";
            public static readonly string eyeRightString = "au_reye_closed";
            public static readonly string eyebrowLeftString = "au_left_outer_brow_raiser";
            public static readonly string eyebrowRightString = "au_right_outer_brow_raiser";
            public static readonly string cheekLeftString = "au_lip_stretcher_left";
            public static readonly string cheekRightString = "au_lip_stretcher_right";
        }

        public static class VisageAuConfigs {
            /// <summary>
            /// Each config is a string of six numbers, each ending in a semicolon, with one config
            /// per face part.
            /// </summary>
            public static readonly string mouthString = "0.1; 0.6; 1; 1.2; 2; 0;";
            public static readonly string eyeString = "0.2; 0.6; 0; 1.0; 2; 0;";
            public static readonly string eyebrowString = "0.1; 0.6; 0; 0.9; 2; 0;";
            public static readonly string cheekString = "0.1; 0.8; 0; 1.6; 2; 0;";
            public static readonly float thresholdAnimationMouth = 5.0f;
        }

        public static class FileNames {
            public static string savedVideoFullPath {
                get { return ""; }
            }
            public static readonly string savedVideoFileName = "EmojiRecordingVideo";
            /// <summary>
            /// The screenshot name includes its .png extension; the video name has none.
            /// </summary>
            public static readonly string savedScreenShotFileName = "EmojiScreenshot.png";
            public static readonly string faceBindNewFile = "face.bind.2.txt";
        } // class FileNames

        public static class VideoRecConfigIos {
            /// <summary>
            /// 1080 by 1440 gives a 3:4 portrait frame.
            /// </summary>
            public static readonly int vidWidth = 1080;
            public static readonly int vidHeight = 1440;
        }
    }
}
