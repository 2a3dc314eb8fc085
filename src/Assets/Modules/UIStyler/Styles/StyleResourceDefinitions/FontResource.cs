/*
 * Serializable font and size pair with read-only access; the size defaults to zero.
 */
using System;
using UnityEngine;

[Serializable]
public class FontResource
{
    [SerializeField] private Font _font = null;
    [SerializeField] private int _size = 0;

    public Font Font => _font;
    public int Size => _size;
}
