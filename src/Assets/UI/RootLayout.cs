/*
 * Shows or hides the document's root element as the main controller's uiEnabled value changes, and
 * hooks CreateUI to ReadyForUIDisplay.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class RootLayout : MonoBehaviour
{
	private UIDocument _document;

	private VisualElement _root;
	void Awake()
	{
		_document = GetComponent<UIDocument>();
		_root = _document.rootVisualElement;
	}

	void Start()
	{
		GuidelineManager.GetInstance().ReadyForUIDisplay += CreateUI;

		LORREDOR.UI.Interface.UIMainController.Instance.uiEnabled.OnValueChanged += ToggleDisplay;
	}

	private void ToggleDisplay(bool display)
	{
		// None also removes it from layout.
		_root.style.display = display ? DisplayStyle.Flex : DisplayStyle.None;
	}

	void CreateUI()
	{
	}
}
