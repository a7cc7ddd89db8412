/*
 * Turns left-mouse input on this element's rectangle into seek events. A press inside starts a
 * drag, each held frame raises OnDragged, and release raises OnSeeked, each with the pointer's
 * horizontal position as a clamped 0–100 percent.
 */
using UnityEngine;

public class SeekBar : MonoBehaviour
{
    public delegate void DragAction(float percent);
    public delegate void SeekAction(float percent);

    public event DragAction OnDragged;
    public event SeekAction OnSeeked;

    private bool mouseDown = false;

    public bool Seekable = true;
    public bool BeingSeeked
    {
        get
        {
            return mouseDown;
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Seekable)
        {
            if (Input.GetMouseButtonDown(0))
            {
                var rect = ScreenUtils.RectTransformToScreenSpace(GetComponent<RectTransform>());
                // Widens the hit area by half its height above and below; a 10-pixel bar accepts
                // presses in a 20-pixel band.
                rect.yMin -= rect.height * 0.5f;
                rect.yMax += rect.height * 0.5f;
                if (rect.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                {
                    mouseDown = true;
                }
            }
            if (mouseDown && Input.GetMouseButton(0))
            {
                var rect = ScreenUtils.RectTransformToScreenSpace(GetComponent<RectTransform>());
                if (null != OnDragged)
                {
                    // Example: a bar spanning x=100 to x=300 with the mouse at x=150 gives
                    // 50*100/200 = 25.
                    var percent = (Input.mousePosition.x - rect.xMin) * 100 / (rect.xMax - rect.xMin);
                    OnDragged(Mathf.Clamp(percent, 0, 100));
                }
            }
            if (Input.GetMouseButtonUp(0))
            {
                if (BeingSeeked)
                {
                    var rect = ScreenUtils.RectTransformToScreenSpace(GetComponent<RectTransform>());
                    if (null != OnSeeked)
                    {
                        var percent = (Input.mousePosition.x - rect.xMin) * 100 / (rect.xMax - rect.xMin);
                        OnSeeked(Mathf.Clamp(percent, 0, 100));
                    }
                }
                // Cleared on every release, so the next drag needs a fresh press inside the bar.
                mouseDown = false;
            }
        }
    }
}
