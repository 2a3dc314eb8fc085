/*
 * Each frame, copies the screen's DPI into the attached UI document's panel reference DPI.
 */
using UnityEngine;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public class DynamicDPI : MonoBehaviour
{
	private PanelSettings _panelSettings;

	void Awake()
	{
		_panelSettings = GetComponent<UIDocument>().panelSettings;
	}

	void Update()
	{
		float dpi = Screen.dpi;
		// Zero means the DPI is unknown, so the fallback DPI is used.
		_panelSettings.referenceDpi = dpi == 0 ? _panelSettings.fallbackDpi : dpi;
	}
}
