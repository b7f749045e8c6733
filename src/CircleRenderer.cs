/*
 * Builds a circle as a looping LineRenderer on a new GameObject, sharing one Sprites/Default
 * material across all circles. INIT creates that material on first use. Each call spaces
 * resolution points evenly around the local XZ plane at the given radius.
 */
using UnityEngine;

public class CircleRenderer
{
    private static bool init;
    
    private static void INIT()
    {
        if (init)
            return;
        init = true;
        spriteDefaultMaterial = new Material(Shader.Find("Sprites/Default"));
    }

    private static Material spriteDefaultMaterial = null;

    public static GameObject GetCircleObject(float radius, int resolution, float thickness, Color color)
    {
        INIT();

        GameObject circleObj = new GameObject("Circle");
        LineRenderer rend = circleObj.AddComponent<LineRenderer>();
        rend.startWidth = thickness;
        rend.endWidth = thickness;
        rend.sharedMaterial = spriteDefaultMaterial;
        rend.useWorldSpace = false;
        // Loop joins the last point back to the first, so no duplicate closing point is needed.
        rend.loop = true;
        rend.alignment = LineAlignment.View;
        Gradient gradient = new Gradient();
        gradient.colorKeys = new GradientColorKey[] { new GradientColorKey(color, 0), new GradientColorKey(color, 1) };
        rend.colorGradient = gradient;
        rend.positionCount = resolution;

        // Example: resolution 4 gives 90 degree steps with points at (r,0,0), (0,0,r), (-r,0,0)
        // and (0,0,-r).
        float angleIncrement = 360f / resolution;
        float nextAngle = 0;
        for (int i = 0; i < resolution; i++)
        {
            rend.SetPosition(i, new Vector3(radius * Mathf.Cos(nextAngle * Mathf.Deg2Rad), 0, radius * Mathf.Sin(nextAngle * Mathf.Deg2Rad)));
            nextAngle += angleIncrement;
        }

        return circleObj;
    }
}
