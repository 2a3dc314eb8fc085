/*
 * Scene item whose shape is edited through outlines held by the first modifier of its modifiable
 * model. Init points every modifier at the model, and Start resolves that first modifier as a
 * ModeledPointOfSaleModifier, builds an empty child transform named root for assets and finishes
 * loading. Edit mode is entered from the contextual bar or the inspector. BeginModify pushes an
 * undo stack level and enables per-frame modifier updates; EndModify tears the inspector down and
 * pops that level, and cancel undoes first. Selection callbacks keep m_isSelected and the
 * contextual bar in step with the manipulation manager's selection.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Modifier;
using LORREDOR.UI.Interface;

public class ModeledPointOfSaleItem : Item
{
	/// <summary>
	/// Set by Init or rebuilt by CloneModel. Null means initialization failed, which InitModifier
	/// reports.
	/// </summary>
	private ModifiableItemModel m_modifiableItemModel;
	/// <summary>
	/// True while this item or the model's root assembled item is the single selection, and forced
	/// true during modify mode. It decides whether the contextual bar is shown and whether the
	/// inspector is rebuilt after an override.
	/// </summary>
	private bool m_isSelected;
	/// <summary>
	/// Chooses the InspectableObject constructor. When true, the inspector gets the modify, confirm
	/// and cancel callbacks; otherwise it gets none. Start sets it to true.
	/// </summary>
	private bool m_displayModifyButton;
	/// <summary>
	/// Checked by EnterModifyMode and ExitModifyMode so that a BeginModify and an EndModify, and
	/// with them the undo stack push and pop, stay paired.
	/// </summary>
	private bool m_isInModifyMode;
	/// <summary>
	/// Inspector currently synchronized to the library controller, or null when none is shown.
	/// CreateInspector reuses it when present.
	/// </summary>
	private InspectableObject m_inspectableObject;
	/// <summary>
	/// First modifier of the model, set by InitModifier. Update, outline editing, visibility and
	/// scale all go through it.
	/// </summary>
	private ModeledPointOfSaleModifier m_modifier;
    public bool DisplayModifyButton
    {
        get { return m_displayModifyButton; }
        set { m_displayModifyButton = value; }
    }

	public override bool CanHaveBlisterBehaviour
	{
		get { return false; }
	}
	
	/// <summary>
	/// Selection callbacks are registered before Start runs; OnDestroyComponent removes OnSelect
	/// and OnSelectionChanged from the manipulation manager.
	/// </summary>
	override public void Awake()
	{
		base.Awake();
		RegisterToSelectionChangeEvents();
	}

	override public void Start()
	{
		base.Start();
		
		// InitModifier reads the model stored by Init, so Init has to run before Start.
		if (!InitModifier())
		{
			DestroySelf();
		}
		
		IsScalable = false;
		DisplayModifyButton = true;

		// Assets hang under a new child named root, placed at the item origin with no rotation, so
		// AssetTransform has an identity local frame. OnPostClone removes the root copied into
		// clones.
		GameObject assetSubParentGO = new GameObject("root");
		Transform assetSubParent = assetSubParentGO.transform;
		assetSubParent.parent = m_transform;
		assetSubParent.localPosition = Vector3.zero;
		assetSubParent.localRotation = Quaternion.identity;
		AssetTransform = assetSubParent;

		// Loading completes with success forced to true. OnLoaded initializes the modifier and
		// then disables the component until modify mode starts.
		OnLoaded(true);
	}

	override public void Init(int id, ItemModel itemModel)
	{
		base.Init(id, itemModel);
						
		// A model of any other type, or null, makes the item destroy itself.
		m_modifiableItemModel = itemModel as ModifiableItemModel;
		if (m_modifiableItemModel == null)
		{
			Logger.LogError("Unable to init ModeledPointOfSaleItem as data model is undefined!\n");
			DestroySelf();
			return;
		}
					
		// Each modifier is pointed back at this model, so modifier operations act on the item's
		// own data.
		List<ItemModifier> modifierList = m_modifiableItemModel.Modifiers;
		int modifierCount = modifierList.Count;
		for (int i = 0; i < modifierCount; i++)
		{
			ItemModifier modifier = modifierList[i];
			modifier.Model = m_modifiableItemModel;
		}
	}

	/// <summary>
	/// Only the first modifier is considered, and it must be a ModeledPointOfSaleModifier. Returns
	/// false and logs when the model is missing, the list is empty or the first entry has another
	/// type. m_modifier is left unchanged when the list is empty.
	/// </summary>
	private bool InitModifier()
	{
		if (m_modifiableItemModel != null)
		{
			if (m_modifiableItemModel.Modifiers.Count > 0)
				m_modifier = m_modifiableItemModel.Modifiers[0] as ModeledPointOfSaleModifier;
			
			if (m_modifier == null)
			{
				Logger.LogError("Unable to find ModelablePointOfSaleModifier. Modifier count : " + m_modifiableItemModel.Modifiers.Count + "\n");
				return false;
			}
		}
		else
		{
			Logger.LogError("ModifiableItemModel is undefined!\n");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Any existing inspector is dropped so it can be rebuilt with enterModify true. The contextual
	/// bar is hidden here and shown again by OnEnterModify. Nothing happens when the item is
	/// already modifying.
	/// </summary>
	public void EnterModifyMode()
	{
		if (!m_isInModifyMode)
		{
			DestroyInspector();
			CreateInspector(true);
			HideContextualBar();

			// Registers this item as the one being modified; EndModify clears the registration
			// through m_manipulationManager.
			ManipulationsManager.GetInstance().CurrentModifiedItem = this;

			BeginModify();
		}
	}

	public void ExitModifyMode()
	{
		if (m_isInModifyMode)
		{
			EndModify();
		}
	}

	/// <summary>
	/// The flag is set first, so later EnterModifyMode calls are ignored. The undo stack level
	/// pushed here is the one EndModify pops.
	/// </summary>
	private void BeginModify()
	{
		m_isInModifyMode = true;
		m_manipulationManager.ManipMode = ManipMode.ModifyItem;
		CommandManager.GetInstance().PushUndoStack();
		OnEnterModify();
	}

	/// <summary>
	/// OnExitModify may destroy the item when no outline is left, and IsAboutToBeDestroyed then
	/// stops the contextual bar from coming back. The undo level pushed by BeginModify is popped
	/// last, after the UI is back in select mode.
	/// </summary>
	private void EndModify()
	{
		m_isInModifyMode = false;
		m_manipulationManager.CurrentModifiedItem = null;
		OnExitModify();

		DestroyInspector();

		if (m_isSelected && !IsAboutToBeDestroyed)
			ShowContextualBar();	

		GuidelineUIManager.GetInstance().SetManipMode(ManipMode.Select);
		CommandManager.GetInstance().PopUndoStack();
	}

	/// <summary>
	/// The modifier runs each frame only while it is enabled. Otherwise the component disables
	/// itself, so Update stops until OnEnterModify or OnPostClone sets enabled again.
	/// </summary>
	private void Update()
	{
		if (m_modifier != null && m_modifier.IsEnabled)
			m_modifier.Update();
        else
            this.enabled = false;
	}

	/// <summary>
	/// Switches the UI to the modeled POS mode, turns on the component and the modifier so Update
	/// drives editing, and routes store-component picks to OnSelectStoreComponentToImport.
	/// </summary>
	private void OnEnterModify()
	{
		Logger.Log("ModeledPointOfSaleItem : " + m_id + " OnEnterModify\n", this);
		ShowContextualBar();
		GuidelineUIManager.GetInstance().SetCurrentMode<ModeledPosUIMode>();

		enabled = true;
		m_modifier.IsEnabled = true;

		// The item counts as selected while editing, whatever the selection is. OnExitModify
		// recomputes the flag from the selected nodes.
		m_isSelected = true;

		GuidelineUIManager.GetInstance().OnSelectStoreComponentToImportCallback = OnSelectStoreComponentToImport;
	}

	private void OnExitModify()
	{
		Logger.Log("ModeledPointOfSaleItem : " + m_id + " OnExitModify\n", this);

		enabled = false;
		m_modifier.IsEnabled = false;
		
		m_isSelected = m_manipulationManager.SelectedNodes.Contains(this);

		// An item left with no outline is removed: it is taken out of the selection, loses its
		// inspector and contextual bar, and destroys itself after an error notification.
		if (m_modifier.ControlOutlines.Count == 0)
		{
			Logger.LogError("There should be at least one outline in the modeled POS item. Destroying item\n");
			NotificationFactory.NotificationController.DisplayNotification(new NotificationDataBasic(CommonEnums.NotificationLevel.Error,"guideline.3d.notification.posEdition.posDestroy",3.0f), NotificationSkin.Basic);
			DestroyInspector();
			HideContextualBar();
			ManipulationsManager.GetInstance().RemoveFromSelection(this);
			DestroySelf();
		}

	    // The import callback is cleared on every exit, so picks stop adding openings once editing
	    // ends.
	    GuidelineUIManager.GetInstance().OnSelectStoreComponentToImportCallback = null;
		GuidelineUIManager.GetInstance().SetCurrentMode<SceneEditionUIMode>();
	}

	private void ShowContextualBar()
	{
		// Binds the item to the library controller with a localized edit label; clicking it runs
		// OnClickEdit.
		UIMainController.Instance.LibraryController.Bind(this, Localizer.GetInstance().Localize("guideline.3d.lib.inspector.edit"), OnClickEdit);
	}

	private void HideContextualBar()
	{
		UIMainController.Instance.LibraryController.Unbind(this);
	}

	/// <summary>
	/// An existing inspector is reused, so enterModify only matters when a new one is built. In
	/// both cases the inspector is synchronized to the library controller.
	/// </summary>
	private void CreateInspector(bool enterModify)
	{
		if (m_inspectableObject == null)
		{
			if (m_displayModifyButton)
				m_inspectableObject = new InspectableObject(m_modifiableItemModel.Modifiers.ToArray(), true, OnModify, OnConfirmModify, OnCancelModify, enterModify);
			else
				m_inspectableObject = new InspectableObject(m_modifiableItemModel.Modifiers.ToArray(), true, null, enterModify);
		}

		UIMainController.Instance.LibraryController.SynchronizeInspector(m_inspectableObject);
	}

	/// <summary>
	/// If the controller cannot clear the inspector, the reference is kept and CreateInspector
	/// later reuses that same inspector.
	/// </summary>
	private void DestroyInspector()
	{
		if (m_inspectableObject != null)
		{
			bool destroySuccess = UIMainController.Instance.LibraryController.ClearInspector(m_inspectableObject);
			if (!destroySuccess)
			{
				Logger.LogError("Could not clear inspector from modeled POS item : " + m_id + "\n", this);
				return;
			}

			m_inspectableObject = null;
		}
	}
	
	public void AddPosTemplate()
	{
		// Square outline, 5 units wide and centered on the item origin in the y = 0 plane. Corners
		// run (-2.5, -2.5), (2.5, -2.5), (2.5, 2.5), (-2.5, 2.5) in x and z.
		List<Vector3> outline = new List<Vector3>();
		outline.Add(new Vector3(-2.5f, 0, -2.5f));
		outline.Add(new Vector3(2.5f, 0, -2.5f));
		outline.Add(new Vector3(2.5f, 0, 2.5f));
		outline.Add(new Vector3(-2.5f, 0, 2.5f));

		m_modifier.AddOutline(outline);
	}

	public void DrawOutline()
	{
		m_modifier.DrawOutline();
		// The pivot is recalculated after drawing, so it follows the outline that now exists.
		m_modifier.RecalculateItemPivot();
	}

	public void DeleteSelection()
	{
		m_modifier.DeleteSelection();
	}

	/// <summary>
	/// Inspector toggle. It calls BeginModify or EndModify directly, without the m_isInModifyMode
	/// check that EnterModifyMode and ExitModifyMode apply.
	/// </summary>
	private void OnModify(bool modify)
	{
		Logger.Log("OnModify : " + modify + "\n");
		if (modify)
		{
			BeginModify();
		}
		else
		{
			EndModify();
		}
	}

	private void OnClickEdit()
	{
		EnterModifyMode();
		// The bar is shown again here because EnterModifyMode does nothing when modify mode is
		// already on.
		ShowContextualBar();
		ActivityLogger.Instance.Log("floorPlanMode_button_edit", true);
	}

	private void OnConfirmModify()
	{
		ActivityLogger.Instance.Log("floorPlanMode_button_apply", true);
		EndModify();
	}

	private void OnCancelModify()
	{	        
		ActivityLogger.Instance.Log("floorPlanMode_button_cancel", true);

		// Undoes the recorded commands before EndModify pops the undo level pushed by BeginModify.
		CommandManager.GetInstance().UndoAll();

		EndModify();
	}

	/// <summary>
	/// The modifier is initialized and bounds are refreshed before base loading. The component is
	/// then disabled so that Update does not run until modify mode starts.
	/// </summary>
	public override void OnLoaded(bool success)
	{
		if (m_modifier != null)
		{
			m_modifier.Init();
			UpdateBoundsFull();
		}

		base.OnLoaded(success);

		enabled = false;
	}

	/// <summary>
	/// Selecting this item shows the bar once. Selecting another node hides it, unless the first
	/// selected node is the model's root assembled item.
	/// </summary>
	override protected void OnSelect(Node node)
	{
		if (node == this)
		{
			if (!m_isSelected)
			{
				m_isSelected = true;
				ShowContextualBar();
			}
			return;
		}
	
		if (m_isSelected)
		{
			if (m_manipulationManager.SelectedNodes.Count == 0 || Model.RootAssembledItem != m_manipulationManager.SelectedNodes[0])
			{
				m_isSelected = false;
				HideContextualBar();
			}
		}
	}

	/// <summary>
	/// The selected state follows a single-node selection of this item or the model's root
	/// assembled item. Any other selection hides the bar. Example: this item plus one other node
	/// gives a count of 2, so the bar is hidden.
	/// </summary>
	override protected void OnSelectionChanged(List<Node> nodes)
	{
		if (m_isSelected)
		{
			if (nodes.Count == 1)
			{
				Node node = nodes[0];
				if (node != this && node != Model.RootAssembledItem)
				{
					m_isSelected = false;
					HideContextualBar();
				}
			}
			else
			{
				m_isSelected = false;
				HideContextualBar();
			}
		}
		else
		{
			if (nodes.Count == 1)
			{
				Node node = nodes[0];
				if (node == this || node == Model.RootAssembledItem)
				{
					m_isSelected = true;
					ShowContextualBar();
				}
			}
		}
	}

	void OnSelectStoreComponentToImport(string itemExtId)
	{
		// Starts placing a wall opening for the picked store component's external id.
		m_modifier.BeginAddWallOpening(itemExtId);
	}

	/// <summary>
	/// Hands the inspector to another modular item. Overriding enables that item's first modifier
	/// and its component and pushes an undo level. Ending the override disables them, pops that
	/// level and rebuilds this item's inspector if the item is still selected.
	/// </summary>
	public void OverrideInspectItem(ModularItem modularItem, bool isOverriden)
	{
		DestroyInspector();

		if (isOverriden)
		{
			if (modularItem != null)
			{
				ModifiableItemModel modifiableItemModel = modularItem.Model as ModifiableItemModel;
				List<ItemModifier> modifiers = modifiableItemModel.Modifiers;
				if (modifiers != null && modifiers.Count > 0)
				{
					modifiers[0].IsEnabled = true;
				}
				modularItem.enabled = true;

				CommandManager.GetInstance().PushUndoStack();
			}
			else
			{
				Logger.LogError("Trying to override item : " + m_id +" inspector but modular item to inspect is undefined\n", this);
			}
		}
		else
		{
			if (modularItem != null)
			{
				ModifiableItemModel modifiableItemModel = modularItem.Model as ModifiableItemModel;
				List<ItemModifier> modifiers = modifiableItemModel.Modifiers;
				if (modifiers != null && modifiers.Count > 0)
				{
					modifiers[0].IsEnabled = false;
				}
				modularItem.enabled = false;

				CommandManager.GetInstance().PopUndoStack();
			}
			else
			{
				Logger.LogError("Trying to unoverride item : " + m_id +" inspector but modular item to inspect is undefined\n", this);
			}

			if (m_isSelected)
			{
				CreateInspector(m_isInModifyMode);
			}
		}
	}

	/// <summary>
	/// Inspects arbitrary objects while keeping this item's modify callbacks and current
	/// modify-mode flag; a null array leaves no inspector. Unlike OverrideInspectItem, no undo
	/// level is pushed.
	/// </summary>
	public void OverrideInspectObjects(object[] inspectedObjects, bool isOverriden)
	{
		DestroyInspector();

		if (isOverriden)
		{
			if (inspectedObjects != null)
			{
				if (m_displayModifyButton)
					m_inspectableObject = new InspectableObject(inspectedObjects, true, OnModify, OnConfirmModify, OnCancelModify, m_isInModifyMode);
				else
					m_inspectableObject = new InspectableObject(inspectedObjects, true, null, m_isInModifyMode);

				UIMainController.Instance.LibraryController.SynchronizeInspector(m_inspectableObject);
			}
			else
			{
				Logger.LogError("Trying to override item : " + m_id + " inspector but objects to inspect are undefined\n", this);
			}
		}
		else
		{
			if (m_isSelected)
			{
				CreateInspector(m_isInModifyMode);
			}
		}
	}

	public override void OnPostClone(Node referenceNode)
	{
		// Only the first child named root is destroyed. Enabling comes before the base clone step.
		if (m_transform.childCount > 0)
		{
			for (int i = 0; i < m_transform.childCount; i++)
			{
				Transform child = m_transform.GetChild(i);
				if (child.name == "root")
				{
					Destroy(child.gameObject);
					break;
				}
			}	
		}

		enabled = true;
		base.OnPostClone(referenceNode);
	}
	
	public override bool IsVisible 
	{ 
		get {return base.IsVisible; }
		// Visibility changes are also passed to the modifier when one is set.
		set 
		{
			base.IsVisible = value;
			if (m_modifier != null)
				m_modifier.OnSetItemVisibility(value);
		}
	}

	public override Vector3 AssetLocalScale
	{
		get { return base.AssetLocalScale; }
        // The base setter is never called. The value goes to the modifier instead, while the
        // getter still reads the base value.
        set
        {
            if (m_modifier != null)
            {
                m_modifier.OnSetItemScale(value);
            }
            else
            {
                Logger.LogError("Unable to set item scale as ModeledPointOfSaleModifier is undefined\n");
            }
        }
	}

	public void OnSetSelectTool()
	{
		if (m_modifier != null)
		{
			m_modifier.SetDefaultMode();
		}
	}

	/// <summary>
	/// A ModifiableItemModel is deep copied by XML-serializing it to a string and deserializing
	/// that string, using the runtime type. The copy keeps the original LibEntry reference, and
	/// each modifier is rebound to it and told OnClone. Exceptions are only logged. Other types are
	/// wrapped in a new model, and CopyFrom then copies the reference data in.
	/// </summary>
	public override void CloneModel(ItemModel referenceModel)
	{
		if (referenceModel is ModifiableItemModel)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(referenceModel.GetType());
				StringWriter stringWriter = new StringWriter();
				serializer.Serialize(stringWriter, referenceModel);
				StringReader stringReader = new StringReader(stringWriter.GetStringBuilder().ToString());
				m_modifiableItemModel = serializer.Deserialize(stringReader) as ModifiableItemModel;
				m_modifiableItemModel.LibEntry = referenceModel.LibEntry;
				
				List<ItemModifier> modifierList = m_modifiableItemModel.Modifiers;
				if (modifierList != null && modifierList.Count > 0)
				{
					int modifierCount = modifierList.Count;
					for (int i = 0; i < modifierCount; i++)
					{
						ItemModifier modifier = modifierList[i];
						m_modifiableItemModel.Item = this;
						modifier.Model = m_modifiableItemModel;
						modifier.OnClone();
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogError(e.ToString());
			}
		}
		else
		{
			Logger.LogWarning("Cloning model whose type is not ModifiableItemModel\n");
			m_modifiableItemModel = new ModifiableItemModel(referenceModel);
		}

		m_modifiableItemModel.CopyFrom(referenceModel);
		Model = m_modifiableItemModel;
	}

	override protected void OnDestroyComponent()
	{
		// The callbacks are removed only while the manipulation manager reference tests true.
		if (m_manipulationManager)
		{
			m_manipulationManager.RemoveOnSelectCallback(OnSelect);
			m_manipulationManager.RemoveOnSelectionChangedCallback(OnSelectionChanged);
		}
	}
}
