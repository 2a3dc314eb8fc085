/*
 * Scene item driven by a ModularItemModifier taken from the first modifier of its model; Update
 * runs that modifier while it is enabled and disables the component otherwise. Init links the
 * model to its modifiers, Start resolves the modifier, and OnLoaded starts it in measurement
 * drawing mode. Modifier changes reach OnModifierChange and are passed to listeners added through
 * AddOnChangeCallback. For cloning, the reference item's controller world positions are saved and
 * its modifier is reset before the copy, then restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Displayer.Modifier;
using LORREDOR.Modifier;
using ModularObject = LORREDOR.Displayer.Modifier.ModularObject;

public class ModularItem : Item
{
	ModifiableItemModel m_modifiableItemModel = null;
	private ModularItemModifier m_modifier = null;

	/// <summary>
	/// World positions of the controllers saved by ResetControllers and reapplied by
	/// RestoreControllers. Null when nothing is pending.
	/// </summary>
	private List<Vector3> m_modifierControllerPositions = null;

	Action<Node> m_onChangeCallback = null;
	
	/// <summary>
	/// Without a modifier, the getter logs and reports MeasurementDrawing, and the setter logs and
	/// drops the value.
	/// </summary>
	public ControlMode ControlMode
	{
		get
        {
			if (m_modifier != null)
			{
				return m_modifier.ControlMode;
			}
			else
			{
				Logger.LogError("ModularItem modifier is undefined\n");
				return ControlMode.MeasurementDrawing;
			}
		}

		set
		{
			if (m_modifier != null)
			{
				m_modifier.ControlMode = value;
			}
            else
            {
				Logger.LogError("ModularItem modifier is undefined\n");
			}
		}
	}

	public override bool CanHaveBlisterBehaviour
	{
		get { return false; }
	}
		
	override public void Start()
	{
		base.Start();

		// InitModifier needs the model stored by Init.
		if (!InitModifier())
		{
			DestroySelf();
		}

		IsScalable = false;
	}

	override public void Init(int id, ItemModel itemModel)
	{
		base.Init(id, itemModel);
						
		m_modifiableItemModel = itemModel as ModifiableItemModel;
		if (m_modifiableItemModel == null)
		{
			Logger.LogError("Unable to init ModularItem as data model is undefined!\n");
			DestroySelf();
			return;
		}
			
				
		List<ItemModifier> modifierList = m_modifiableItemModel.Modifiers;
		int modifierCount = modifierList.Count;
		for (int i = 0; i < modifierCount; i++)
		{
			ItemModifier modifier = modifierList[i];
			modifier.Model = m_modifiableItemModel;
		}
	}

	/// <summary>
	/// Same rule as the modeled POS item: only the first modifier counts, and it must be a
	/// ModularItemModifier.
	/// </summary>
	private bool InitModifier()
	{
		if (m_modifiableItemModel != null)
		{
			if (m_modifiableItemModel.Modifiers.Count > 0)
				m_modifier = m_modifiableItemModel.Modifiers[0] as ModularItemModifier;

			if (m_modifier == null)
			{
				Logger.LogError("Unable to find ModularItemModifier. Modifier count : " + m_modifiableItemModel.Modifiers.Count + "\n");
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

	private void Update()
	{
		if (m_modifier != null && m_modifier.IsEnabled)
			m_modifier.Update();
		else
			enabled = false;
	}
			
	public override void OnLoaded(bool success)
	{
		if (m_modifier != null)
		{
			m_modifier.Init(OnModifierChange, ControlMode.MeasurementDrawing);
			UpdateBoundsFull();
		}
		
		base.OnLoaded(success);
	}
	
	/// <summary>
	/// The copy is taken while the controllers are in their reset state; OnPostClone restores this
	/// reference node afterwards.
	/// </summary>
	public override void OnPreClone()
	{
		base.OnPreClone();

		ResetControllers();
	}

	/// <summary>
	/// Positions are recorded in controller order before Reset, because RestoreControllers maps
	/// saved index i back to controller i.
	/// </summary>
	private void ResetControllers()
	{
		m_modifierControllerPositions = new List<Vector3>();
		List<ModularObject.Controller> modifierControllers = m_modifier.Controllers;
		if (modifierControllers != null && modifierControllers.Count > 0)
		{
			int count = modifierControllers.Count;
			for (int i = 0; i < count; i++)
			{
				m_modifierControllerPositions.Add(modifierControllers[i].Transform.position);
			}
		}

		m_modifier.Reset();
	}

	/// <summary>
	/// Each controller i reads saved position i, so the saved list must hold at least as many
	/// entries as there are controllers. Clearing the list afterwards makes a second call do
	/// nothing.
	/// </summary>
	private void RestoreControllers()
	{
		if (m_modifierControllerPositions != null)
		{
			List<ModularObject.Controller> modifierControllers = m_modifier.Controllers;
			int count = modifierControllers.Count;
			for (int i = 0; i < count; i++)
			{
				modifierControllers[i].Set(null, m_modifierControllerPositions[i]);
			}
		}
				
		m_modifierControllerPositions = null;
	}

	/// <summary>
	/// Restores the reference, runs the base clone step, then resets the reference again so this
	/// clone's modifier initializes in its current control mode against reset controllers, and
	/// finally restores the reference.
	/// </summary>
	public override void OnPostClone(Node referenceNode)
	{
		ModularItem modularReferenceNode = referenceNode as ModularItem;

		if (modularReferenceNode != null)
		{
			modularReferenceNode.RestoreControllers();
		}

		if (modularReferenceNode != null)
		{
			enabled = true;
			base.OnPostClone(referenceNode);
		}

		modularReferenceNode.ResetControllers();

		if (InitModifier())
			m_modifier.Init(OnModifierChange, m_modifier.ControlMode);

		if (modularReferenceNode != null)
		{
			modularReferenceNode.RestoreControllers();
		}
	}

	/// <summary>
	/// Delegates combine, so a callback added twice fires twice; each removal drops one occurrence.
	/// </summary>
	public void AddOnChangeCallback(Action<Node> callback)
	{
		if (m_onChangeCallback != null)
		{
			m_onChangeCallback += callback;
		}
		else
		{
			m_onChangeCallback = callback;
		}
	}

	public void RemoveOnChangeCallback(Action<Node> callback)
	{
		if (m_onChangeCallback != null)
		{
			m_onChangeCallback -= callback;
		}
	}

	private void OnModifierChange()
	{
		if (m_onChangeCallback != null)
			m_onChangeCallback(this);
	}

	/// <summary>
	/// Deep copies the model through XML just as the modeled POS item does, rebinding each copied
	/// modifier to the copy and this item.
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
}
