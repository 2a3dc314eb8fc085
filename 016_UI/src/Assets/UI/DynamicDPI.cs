using UnityEngine;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public class DynamicDPI : MonoBehaviour
{




	private PanelSettings _panelSettings;


	void Awake()
	{
		UIDocument _doc = GetComponent<UIDocument>();
		_panelSettings = _doc.panelSettings;
	}

	void Update()
	{
		float dpi = Screen.dpi;
		float dpiOutput = dpi == 0 ? _panelSettings.fallbackDpi :dpi;
		_panelSettings.referenceDpi = dpiOutput;
	}
}
