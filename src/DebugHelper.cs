/*
 * Draws a debug square turned 45 degrees, with corners size units above, right, below and left of
 * position; a zero duration uses the overload without a duration.
 */
using UnityEngine;

public static class DebugHelper
{
	public static void DrawRectangle(Vector3 position, float size, Color color, float duration = 0)
	{
		var previousPoint = Vector3.zero;
		
		for (int i = 0; i < 5; i++)
		{
			Vector3 point = position + size * new Vector3(Mathf.Sin(i / 2f * Mathf.PI), Mathf.Cos(i / 2f * Mathf.PI));
			
			if (i > 0)
			{
				if (duration == 0)
					Debug.DrawLine(point, previousPoint, color);
				else 
					Debug.DrawLine(point, previousPoint, color, duration);
			}

			previousPoint = point;
		}
	}
}
