using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

using LORREDOR.CustomInput;

/// <summary>
/// LORREDOR custom input manager <c>InputController</c> handles input modes.
/// An input mode listen to input events and broadcast them.
/// </summary>
[AddComponentMenu("LORREDOR/Input/Input controller")]
public class InputController : MonoBehaviour
{
	// =======================================================================
	// Static data
	
	// Static instances
	private static Dictionary<string, InputController> m_inputControllers = new Dictionary<string, InputController>();
	
	// =======================================================================
	// Public data
	
	// Name binding
	public string m_name = "main";
	/// <summary>
	/// Used only when saving. Configure always loads Config/InputConfig from Resources.
	/// </summary>
	public string m_xmlConfigName = "InputConfig.xml";
	
	// =======================================================================
	// Private data
	
	// Input modes
	private Dictionary<string, InputMode> m_inputModes;
	private InputMode m_activeInputMode;
	private string m_activeInputModeName = string.Empty;
	
	// Input mode enabling
	private bool m_enableInputModeOnNextFrame;
	/// <summary>
	/// Frame on which the pending mode is enabled; Update compares it with the current frame.
	/// </summary>
	private int m_enableInputModeFrame;
	
	// Input mode order
	private Stack<string> m_inputModesStack;
	
	// =======================================================================
	// Access
	// Return the main input controller (with the name "main")
	public static InputController Main
	{
		get { return GetInputController("main"); }
	}
	
	// Return true if main input controller exist
	public static bool Exists()
	{
		return m_inputControllers.ContainsKey("main");
	}
	
	// Return active input mode name
	public string GetActiveInputModeName()
	{
		return m_activeInputModeName;
	}
	
	// Return an input controller by its name
	public static InputController GetInputController(string inputControllerName)
	{
		InputController inputController = null;
		// Logs and returns null when no controller has that name. Main therefore yields null until
		// a controller named "main" has woken.
		if (!m_inputControllers.TryGetValue(inputControllerName, out inputController)) {
			Logger.LogError("Unable to find input controller : " + inputControllerName + "\n");
		}
		return inputController;
	}
	
	/// <summary>
	/// Unity callback on awake.
	/// </summary>
	private void Awake()
	{
		m_inputModesStack = new Stack<string>();

		// Register the input controller by name
		m_inputControllers[m_name] = this;
		
		// Configure the controller
		Configure();
	}
	
	/// <summary>
	/// Configure the input controller according to the xml config file.
	/// </summary>
	public void Configure()
	{
		// Load xml config
		TextAsset data = (TextAsset) Resources.Load("Config/InputConfig");
		// With no resource, m_inputModes stays null and every GetInputMode call logs and returns
		// null.
		if (data == null) {
			Logger.LogError("Cannot load InputConfig from resources!");
			return;
		}
		StringReader schemaData = new StringReader(data.text);
		XmlSerializer serializer = new XmlSerializer(typeof(InputConfig));
		// Any failure, including a bad boolean or a duplicate mode name in ApplyConfig, is logged
		// with the raw text. Modes added before the failure stay on the object.
		try {
			InputConfig inputConfig = serializer.Deserialize(schemaData) as InputConfig;
			ApplyConfig(inputConfig);
		} catch (Exception e) {
			Logger.LogError("Exception while deserializing InputConfig : " + e.Message);
			Logger.LogError("Text : " + data.text);
		}
	}

    /// <summary>
    /// Set the input controller according to the given config. 
    /// </summary>
    /// <param name="inputConfig">config</param>
    private void ApplyConfig(InputConfig inputConfig)
	{
		// Parse input modes
		m_inputModes = new Dictionary<string, InputMode>();
		// Each mode becomes an InputMode component on this object. Configuring again adds a
		// further set, and m_inputModes holds only the newest.
		for (int i = 0; i < inputConfig.inputModeConfigs.Length; ++i) {
			InputMode newInputMode = gameObject.AddComponent<InputMode>();
			InputModeConfig inputModeConfig = inputConfig.inputModeConfigs[i];
			newInputMode.m_name = inputModeConfig.name;
			newInputMode.m_listenedEvents = new InputEvent[inputModeConfig.inputEventConfigs.Length];
			
			// Register input mode by name
			m_inputModes.Add(newInputMode.m_name, newInputMode);
			
			// Initialize first input mode as active
			if (i == 0) {
				newInputMode.IsEnabled = true;
				m_activeInputMode = newInputMode;
				m_activeInputModeName = newInputMode.m_name;
			} else {
				newInputMode.IsEnabled = false;
			}
			
			// Parse input events
			for (int j = 0; j < newInputMode.m_listenedEvents.Length; ++j) {
				InputEvent newInputEvent = new InputEvent();
				newInputMode.m_listenedEvents[j] = newInputEvent;
				InputEventConfig inputEventConfig = inputModeConfig.inputEventConfigs[j];
				newInputEvent.name = inputEventConfig.name;
				newInputEvent.eventType = inputEventConfig.eventType;
				newInputEvent.mouseButton = inputEventConfig.mouseButton;
				// Boolean.Parse accepts "true" or "false" in any case and throws on other text. A
				// missing or empty value gives false.
				if (!String.IsNullOrEmpty(inputEventConfig.enableOverUI)) {
					newInputEvent.enableOverUI = Boolean.Parse(inputEventConfig.enableOverUI);
				} else {
					newInputEvent.enableOverUI = false;
				}
				
				if (!String.IsNullOrEmpty(inputEventConfig.requireRWAccess)) {
					newInputEvent.requireRWAccess = Boolean.Parse(inputEventConfig.requireRWAccess);
				} else {
					newInputEvent.requireRWAccess = false;
				}
				
				// Unlike the two flags above, a missing value here defaults to true.
				if (!String.IsNullOrEmpty(inputEventConfig.activeInCompositeMode)) {
					newInputEvent.activeInCompositeMode = Boolean.Parse(inputEventConfig.activeInCompositeMode);
				} else {
					newInputEvent.activeInCompositeMode = true;
				}
				
				// Parse key combo
				newInputEvent.keyComboChain = null;
				string keyComboString = inputEventConfig.keyComboChain;
				RuntimePlatform platform = Application.platform;
				// In the editor only the editor override applies, even on a Mac. A null override
				// keeps the default chain.
				if (Application.isEditor) {
					if (inputEventConfig.keyComboChainInEditor != null) {
						keyComboString = inputEventConfig.keyComboChainInEditor;
					}
				} else if (platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.OSXEditor) {
					if (inputEventConfig.keyComboChainOnMac != null) {
						keyComboString = inputEventConfig.keyComboChainOnMac;
					}
				}
				
				// A missing chain or "None" leaves both keyComboChain and key at their defaults.
				if (keyComboString != null && !keyComboString.Equals("None")) {
					newInputEvent.keyComboChain = KeyComboChain.Parse(keyComboString);
					if (newInputEvent.keyComboChain != null) {
						// A chain of one combo with one key is stored as a plain key and the chain
						// is dropped. For example, "A" gives key A and a null chain. Longer chains
						// keep the chain and set key to None.
						if (newInputEvent.keyComboChain.keyCombos.Length == 1 &&
							newInputEvent.keyComboChain.keyCombos[0].keys.Length == 1) {
							newInputEvent.key = newInputEvent.keyComboChain.keyCombos[0].keys[0];
							newInputEvent.keyComboChain = null;
						} else {
							newInputEvent.key = KeyCode.None;
						}
					} else {
						Logger.LogError("Invalid key combo chain : " + inputEventConfig.keyComboChain + "\n");
					}
				}
				
				newInputEvent.keyString = inputEventConfig.keyString;
			}
		}
	}

	/// <summary>
	/// Save controller config to xml file.
	/// </summary>
	private void SaveConfig()
	{
		// Get all input modes
		InputMode[] inputModes = GetComponents<InputMode>();
		if (inputModes != null) {
			// Fill input modes configs
			InputConfig inputConfig = new InputConfig();
			inputConfig.inputModeConfigs = new InputModeConfig[inputModes.Length];
			for (int i = 0; i < inputConfig.inputModeConfigs.Length; ++i) {
				InputMode inputMode = inputModes[i];
				InputModeConfig inputModeConfig = new InputModeConfig();
				inputConfig.inputModeConfigs[i] = inputModeConfig;
				inputModeConfig.inputEventConfigs = new InputEventConfig[inputMode.m_listenedEvents.Length];
				inputModeConfig.name = inputMode.m_name;
				for (int j = 0; j < inputModeConfig.inputEventConfigs.Length; ++j) {
					InputEvent inputEvent = inputMode.m_listenedEvents[j];
					InputEventConfig inputEventConfig = new InputEventConfig();
					inputModeConfig.inputEventConfigs[j] = inputEventConfig;
					inputEventConfig.name = inputEvent.name;
					inputEventConfig.eventType = inputEvent.eventType;
					inputEventConfig.mouseButton = inputEvent.mouseButton;
					// Single keys are written back as the key name, the same form ApplyConfig
					// collapses them to.
					inputEventConfig.keyComboChain = inputEvent.keyComboChain != null ? inputEvent.keyComboChain.ToString() : inputEvent.key.ToString();
					inputEventConfig.enableOverUI = inputEvent.enableOverUI.ToString();
					inputEventConfig.requireRWAccess = inputEvent.requireRWAccess.ToString();
					inputEventConfig.activeInCompositeMode = inputEvent.activeInCompositeMode.ToString();
				}
			}
			
			// Serialize input config
			XmlUtils.Serialize(inputConfig, Application.dataPath + "/../Config/Input/" + m_xmlConfigName);
		} else {
			Logger.LogError("Unable to save config, no input modes found!\n");
		}
	}
	
	/// <summary>
	/// Switch current input mode to a new one, if it exists.
	/// </summary>
	/// <param name="inputModeName">input mode name</param>
	public void SetActiveInputMode(string inputModeName)
	{
		// Asking for the current mode does nothing, so a pending enable is not restarted.
		if (m_activeInputMode != null && m_activeInputMode.m_name.Equals(inputModeName)) {
			return;
		}
		
		InputMode newInputMode = GetInputMode(inputModeName);
		// An unknown name is logged by GetInputMode and leaves the current mode unchanged.
		if (newInputMode != null) {
			if (m_activeInputMode != null) {
				// The old mode is disabled now, but the new one only on the next frame. For the
				// rest of this frame no mode is enabled.
				m_activeInputMode.IsEnabled = false;
			}
			m_enableInputModeOnNextFrame = true;
			m_enableInputModeFrame = Time.frameCount + 1;
			m_activeInputMode = newInputMode;
			m_activeInputModeName = m_activeInputMode.m_name;
		}
	}
	
	/// <summary>
	/// Save the active input mode so it can be restored later.
	/// </summary>
	public void PushActiveInputMode()
	{
		// Stores the name, not the mode. Popping goes through SetActiveInputMode, so the restored
		// mode is also enabled one frame later.
		m_inputModesStack.Push(m_activeInputModeName);
	}
	
	/// <summary>
	/// Restore the previously saved input mode.
	/// </summary>
	public void PopActiveInputMode()
	{
		// Popping an empty stack does nothing.
		if (m_inputModesStack.Count > 0) {
			SetActiveInputMode(m_inputModesStack.Pop());
		}
	}
	
	/// <summary>
	/// Return true if input mode with the given name is the active input mode.
	/// </summary>
	/// <param name="inputModeName">input mode name</param>
	/// <returns>True if input mode is the active one</returns>
	public bool IsInputModeActive(string inputModeName)
	{
		if (m_activeInputMode != null && m_activeInputMode.m_name.Equals(inputModeName)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Get an input mode by its name
	/// </summary>
	/// <param name="inputModeName">input mode name</param>
	/// <returns>input mode</returns>
	public InputMode GetInputMode(string inputModeName)
	{
		InputMode inputMode = null;
		if (m_inputModes == null || !m_inputModes.TryGetValue(inputModeName, out inputMode)) {
			Logger.LogError("Input mode : " + inputModeName + " does not exists!\n");
		}
		return inputMode;
	}
	
	/// <summary>
	/// Unity callback on update.
	/// </summary>
	public void Update()
	{
		// Matches exactly the frame after the switch. A new switch before then moves the target
		// frame and the mode.
		if (m_enableInputModeOnNextFrame && m_enableInputModeFrame == Time.frameCount)
		{
			m_enableInputModeOnNextFrame = false;
			m_activeInputMode.IsEnabled = true;
		}
	}
}
