using System.Collections.Generic;
using UnityEngine;

namespace LORREDOR.Displayer.Modifier.ModularObject
{
	/// <summary>
	/// A handle of a modular item: a transform that its listeners follow.
	/// </summary>
	public class Controller
	{
		private readonly Transform m_transform;
		private readonly Transform m_defaultParent;
		private readonly List<IControllerListener> m_listeners = new List<IControllerListener>();

		public Controller(Transform transform)
		{
			m_transform = transform;
			// The parent at construction is the fallback used by Set.
			m_defaultParent = transform.parent;
		}

		public Transform Transform
		{
			get { return m_transform; }
		}

		public void AddListener(IControllerListener listener)
		{
			m_listeners.Add(listener);
		}

		/// <summary>
		/// Puts the handle under the parent (its own parent when null) at the world position.
		/// </summary>
		public void Set(Transform parent, Vector3 position)
		{
			// worldPositionStays is true, then the world position is set explicitly. Listeners are
			// called in the order they were added; one added twice is called twice.
			m_transform.SetParent(parent != null ? parent : m_defaultParent, true);
			m_transform.position = position;
			for (int i = 0; i < m_listeners.Count; ++i)
			{
				m_listeners[i].OnChanged(this);
			}
		}

		/// <summary>
		/// Takes the handle out of the item hierarchy (e.g. while the item is cloned).
		/// </summary>
		public void Detach()
		{
			// World position is kept. A later Set with a null parent restores the default parent.
			m_transform.SetParent(null, true);
		}
	}
}
