/*
 * Serializable manipulation modes numbered by position; the explicit PutToScale = 11 equals the
 * value it would get implicitly.
 */
using System;

[Serializable]
public enum ManipMode { Select, Move, Rotate, Scale, PushPull, Ruler, Note, Align, Spacing, MoveRuler, ModifyItem, PutToScale = 11 }
