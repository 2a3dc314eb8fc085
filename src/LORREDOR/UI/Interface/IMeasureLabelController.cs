/*
 * Factory creating measure labels, also exposing a NoZTextMaterial material.
 */
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public interface IMeasureLabelController
    {
        IMeasureLabel Create();
        Material NoZTextMaterial { get; }
    }
}
