/*
 * Asset type, created from the UIStyler menu, that holds named FontResource styles.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "FontStylesList", menuName = "UIStyler/FontStylesList")]
public class FontStylesList : StylesList<FontResource, FontStyleResource>
{ 
}
