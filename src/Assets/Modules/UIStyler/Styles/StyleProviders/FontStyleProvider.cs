/*
 * Serializable provider that binds a FontResource style list and a name.
 */
using System;
using UnityEngine;

[Serializable]
public class FontStyleProvider : StyleProvider<FontResource, FontStylesList, FontStyleResource>
{

}
