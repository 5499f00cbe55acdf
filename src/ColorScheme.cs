/*
 * Holds the sub colour that DataManager picks for each level.
 */
using UnityEngine;

[System.Serializable]
public class ColorScheme
{
	public Color subColor;
}
