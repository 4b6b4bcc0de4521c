/*
 * Places an arrow on an ellipse around its parent and turns it to point along the given angle. The
 * horizontal radius is stretched by the screen's width-to-height ratio, capped at 1.5 and computed
 * once for all instances.
 */
using System;

using UnityEngine;
using Galvaro.Tools;

public class ArrowAngleDistancer : MonoBehaviour
{
    static float screenProportion = 0;
    public UI2DSprite sprArrowSmall;
    public UI2DSprite sprArrowBig;
    public float arrowVerticalDistance;

    public void SetAngle(float angle)
    {
        if (screenProportion == 0)
        {
            screenProportion = GalvaroComonTool.screenWidth / (float)GalvaroComonTool.screenHeight;
            if (screenProportion > 1.5f)
                screenProportion = 1.5f;
        }
        // Angle 0 on a 16:9 screen gives a ratio of 1.78, capped to 1.5, so the arrow sits 1.5 ×
        // arrowVerticalDistance to the right; angle 90 puts it arrowVerticalDistance straight up.
        transform.localPosition = (Vector3.right * Mathf.Cos(AngleToRad(angle)) * arrowVerticalDistance * screenProportion) + (Vector3.up * Mathf.Sin(AngleToRad(angle)) * arrowVerticalDistance);
        transform.localEulerAngles = Vector3.forward * angle;
    }

    float AngleToRad(float angle)
    {
        return (angle / 180) * (float)Math.PI;
    }
}
