/*
 * Draws an immediate-mode GUI line by scaling and rotating a 1x1 texture. Every overload forwards
 * to the two-point version with color and width, defaulting to GUI.contentColor and width 1; a
 * Rect runs from its top-left corner to its bottom-right one. The GUI matrix and color are
 * restored afterward.
 */
using UnityEngine;

public class DrawLine
{
    public static Texture2D lineTex;

    public static void Go(Rect rect)
    {
        Go(rect, GUI.contentColor, 1.0f);
    }
    public static void Go(Rect rect, Color color)
    {
        Go(rect, color, 1.0f);
    }
    public static void Go(Rect rect, float width)
    {
        Go(rect, GUI.contentColor, width);
    }
    public static void Go(Rect rect, Color color, float width)
    {
        Go(new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height), color, width);
    }
    public static void Go(Vector2 pointA, Vector2 pointB)
    {
        Go(pointA, pointB, GUI.contentColor, 1.0f);
    }
    public static void Go(Vector2 pointA, Vector2 pointB, Color color)
    {
        Go(pointA, pointB, color, 1.0f);
    }
    public static void Go(Vector2 pointA, Vector2 pointB, float width)
    {
        Go(pointA, pointB, GUI.contentColor, width);
    }
    public static void Go(Vector2 pointA, Vector2 pointB, Color color, float width)
    {
        Matrix4x4 backupMatrix = GUI.matrix;

        if (!lineTex)
        {
            lineTex = new Texture2D(1, 1);
        }

        Color backupColor = GUI.color;

        GUI.color = color;

        // The angle is unsigned, from 0 to 180, and is negated when B has a smaller y than A.
        float angle = Vector3.Angle(pointB - pointA, Vector2.right);
        if (pointA.y > pointB.y)
        {
            angle = -angle;
        }
        // Stretches the quad to line length by width; for example, (0,0) to (3,4) gives 5 by 1.
        GUIUtility.ScaleAroundPivot(new Vector2((pointB - pointA).magnitude, width), new Vector2(pointA.x, pointA.y + 0.5f));
        GUIUtility.RotateAroundPivot(angle, pointA);
        GUI.DrawTexture(new Rect(pointA.x, pointA.y, 1, 1), lineTex);

        GUI.matrix = backupMatrix;
        GUI.color = backupColor;
    }
}
