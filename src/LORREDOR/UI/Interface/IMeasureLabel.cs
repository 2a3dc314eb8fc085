/*
 * Measure label whose settings are write-only: text, color, start and end positions, normal,
 * orientation, pixel size and enable flags; only Hover can be read, OnEdit and OnDelete events
 * fire for edit and delete, and Dispose ends it.
 */
using System;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public interface IMeasureLabel
    {
        string Text { set; }
        Color Color { set; }
        Vector3 StartPosition { set; }
        Vector3 EndPosition { set; }
        Vector3 Normal { set; }
        Orientation Orientation { set; }
        bool DrawInFront { set; }
        int PixelSize { set; }
        bool IsEnabled { set; }
        bool EnableEdit { set; }
        bool EnableDelete { set; }
        bool Hover { get; }
        event Action OnEdit;
        event Action OnDelete;

        void Dispose();
    }
}
