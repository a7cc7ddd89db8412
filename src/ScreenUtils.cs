using UnityEngine;

public static class ScreenUtils {
	/// <summary>
	/// The rect in screen pixels with y counted from the top of the screen.
	/// </summary>
	public static Rect RectTransformToScreenSpace(RectTransform transform) {
		Vector2 size = transform.sizeDelta;
		return new Rect(transform.position.x - size.x * 0.5f, Screen.height - transform.position.y - size.y * 0.5f, size.x, size.y);
	}
}
