/*
 * The single dispatcher type; EmojiCard and EmojiPhotoHelper send their actions through its
 * Instance.
 */
using FluxUnity;

namespace Emoji {
	public class EMDispatcher : FluxDispatcher<EMDispatcher> {
	}
}
