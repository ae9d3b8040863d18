/*
 * An asset holding the list of emoji definitions. Its lookup returns the first emoji whose qrCode
 * list contains an exact, case-sensitive match of the scanned string, or null when none does.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using StoryPlayer.EnhancedUI.EnhancedScroller;

namespace Emoji {
    [CreateAssetMenu(fileName = "New DataBase", menuName = "Emoji/New Database", order = 1)]

    public class EmojiDatabase : ScriptableObject {

        public List<EmojiScriptable> database = new List<EmojiScriptable>();

        public EmojiScriptable GetEmoji(string QRCode) {
            Debug.LogError("finding qr code: " + QRCode);
            // The search follows list order, so if two emojis share a code the earlier one wins.
            foreach(var emoji in database) {
                foreach(var qrCode in emoji.qrCode) {
                    if (qrCode.Equals(QRCode)) {
                        return emoji;
                    }
                }
            }
            Debug.LogError("No qr code found...");
            return null;
        }
    }
}
