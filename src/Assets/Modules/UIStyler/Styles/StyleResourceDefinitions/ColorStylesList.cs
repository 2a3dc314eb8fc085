/*
 * Asset type, created from the UIStyler menu, that holds named Color styles.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ColorStylesList", menuName = "UIStyler/ColorStylesList")]
public class ColorStylesList : StylesList<Color, ColorStyleResource>
{
	
}
