/*
 * Keeps the handle positions of a modular item in the item's local space so they are saved with
 * it, and creates one handle per saved position on Init. Handles are parented to the asset
 * transform when there is one, but their positions are stored relative to item.Transform. Changes
 * arrive both through OnChanged and through per-frame polling in Update; either path stores the
 * new local position and invokes the callback.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using LORREDOR.Displayer.Modifier.ModularObject;
using LORREDOR.Manipulation;
using LORREDOR.Modifier;
using UnityEngine;

namespace LORREDOR.Displayer.Modifier
{
	/// <summary>
	/// Handles of a modular item; their positions (local to the item) are saved with the item.
	/// </summary>
	[Serializable]
	public class ModularItemModifier : ItemModifier, IControllerListener
	{
		/// <summary>
		/// Index-aligned with ControllerPositions.
		/// </summary>
		private readonly List<Controller> m_controllers = new List<Controller>();
		private readonly List<Manipulator> m_manipulators = new List<Manipulator>();
		private Action m_onChange;
		private Transform m_itemTransform;

		[XmlArray("controllers")]
		[XmlArrayItem("position")]
		public List<Vector3> ControllerPositions = new List<Vector3>();

		[XmlAttribute("controlMode")]
		public ControlMode ControlMode { get; set; }

		[XmlIgnore]
		public List<Controller> Controllers
		{
			get { return m_controllers; }
		}

		public void Init(Action onChange, ControlMode controlMode)
		{
			m_onChange = onChange;
			ControlMode = controlMode;

			Item item = Model != null ? Model.Item as Item : null;
			if (item == null)
			{
				Logger.LogError("Unable to init ModularItemModifier as its item is undefined\n");
				return;
			}

			m_itemTransform = item.Transform;
			Transform parent = item.AssetTransform != null ? item.AssetTransform : item.Transform;
			// Handles are created only when none exist, so running Init again keeps the current
			// ones, while after OnClone they are built anew.
			if (m_controllers.Count == 0)
			{
				foreach (Vector3 position in ControllerPositions)
				{
					var controllerObject = new GameObject("controller");
					controllerObject.transform.SetParent(parent, false);
					// Turns the saved item-local position back into a world position.
					controllerObject.transform.position = m_itemTransform.TransformPoint(position);
					var controller = new Controller(controllerObject.transform);
					controller.AddListener(this);
					m_controllers.Add(controller);
				}
			}
		}

		public void Update()
		{
			if (m_itemTransform == null)
			{
				return;
			}

			bool changed = false;
			// Polling catches moves that are not reported through OnChanged; the 1e-10 squared
			// threshold is a distance of 1e-5.
			for (int i = 0; i < m_controllers.Count && i < ControllerPositions.Count; ++i)
			{
				Vector3 position = m_itemTransform.InverseTransformPoint(m_controllers[i].Transform.position);
				if ((position - ControllerPositions[i]).sqrMagnitude > 1e-10f)
				{
					ControllerPositions[i] = position;
					changed = true;
				}
			}
			if (changed)
			{
				m_onChange?.Invoke();
			}
		}

		public void OnChanged(Controller controller)
		{
			int index = m_controllers.IndexOf(controller);
			// Unknown controllers and handles beyond the saved list are not stored, but the
			// callback still runs.
			if (index >= 0 && index < ControllerPositions.Count && m_itemTransform != null)
			{
				ControllerPositions[index] = m_itemTransform.InverseTransformPoint(controller.Transform.position);
			}
			m_onChange?.Invoke();
		}

		public void Reset()
		{
			foreach (Controller controller in m_controllers)
			{
				// Each handle moves to the scene root and keeps its world position.
				controller.Detach();
			}
		}

		public override void OnClone()
		{
			// Forgets the handles so that Init builds new ones.
			m_controllers.Clear();
			m_itemTransform = null;
		}

		public override void AddManipulator(Manipulator manipulator)
		{
			if (!m_manipulators.Contains(manipulator))
				m_manipulators.Add(manipulator);
		}

		public override void RemoveManipulator(Manipulator manipulator)
		{
			m_manipulators.Remove(manipulator);
		}
	}
}
