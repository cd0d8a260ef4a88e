/*
 * Each frame adds scroll times scrollSpeed times frame time to an accumulated offset and applies
 * it as the backdrop material's main texture offset.
 */
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.UI;

namespace ObveRio.LinkedMask.Test
{
	public class TestCanvasScrollingBackground : SGMonoBehaviour {

		[SerializeField]
		private Image scrollingBackdrop;

		[SerializeField]
		private Vector2 scroll;

		[SerializeField]
		private float scrollSpeed;
		
		private Vector2 offset;

		private void Update() {
			// The offset keeps growing: scroll (1,0) at speed 0.5 and 60 fps adds about 0.0083 to
			// x each frame.
			offset += new Vector2(scroll.x, scroll.y) * scrollSpeed * Time.deltaTime;
			ScrollImage();
		}

		private void ScrollImage() {
			scrollingBackdrop.material.SetTextureOffset("_MainTex", offset);
			L.Method(offset);
		}
	}
}
