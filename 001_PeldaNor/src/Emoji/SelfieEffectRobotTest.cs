/*
 * A mask type with no members; EmojiBaseMask supplies all behavior.
 */
using PeldaNor;
using UnityEngine;

namespace Emoji {
    public class SelfieEffectRobotTest : EmojiBaseMask {
    }
}
