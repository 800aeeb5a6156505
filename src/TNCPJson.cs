using System;
using UnityEngine;

/// <summary>
/// Serializable containers for a parsed reply with a result flag and ad data. Their public field
/// names, bundeId included, must match the JSON keys exactly, or Unity serialization leaves those
/// fields at their defaults.
/// </summary>
[Serializable]
public class TNCPParsedJson
{
	public bool result;

	public TNCPAdData data;
}

[Serializable]
public class TNCPAdData
{
	public string bundeId;
	
	public string appleId;
	
	public int appId;

	public int adAppId;

	public int verticalOrientation;

	public int horizontalOrientation;

	public int offsetX;

	public int offsetY;

	public int relativeScreenSizeX;

	public int relativeScreenSizeY;

	public int adSizeX;

	public int adSizeY;

	public string buttonVisualLink;

	public int cooldown;

	public int lifeTime;

	public float scaleAnimationMinScale;
	
	public float scaleAnimationMaxScale;
	
	public float scaleAnimationSpeed;
}
