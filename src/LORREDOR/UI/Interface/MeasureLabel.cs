/*
 * Holds the label's settings as plain properties and draws nothing. This class never raises OnEdit
 * or OnDelete, and Hover is never set, so it stays false.
 */
using System;
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// A measure label: keeps what it shows, nothing is drawn.
    /// </summary>
    public class MeasureLabel : IMeasureLabel
    {
        public string Text { get; set; }
        public Color Color { get; set; }
        public Vector3 StartPosition { get; set; }
        public Vector3 EndPosition { get; set; }
        public Vector3 Normal { get; set; }
        public Orientation Orientation { get; set; }
        public bool DrawInFront { get; set; }
        public int PixelSize { get; set; }
        public bool IsEnabled { get; set; }
        public bool EnableEdit { get; set; }
        public bool EnableDelete { get; set; }
        public bool Hover { get; private set; }

        public event Action OnEdit;
        public event Action OnDelete;

        public void Dispose()
        {
            // Dispose only turns the label off; the label can be enabled again through IsEnabled.
            IsEnabled = false;
        }
    }
}
