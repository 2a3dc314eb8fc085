/*
 * Item that builds its visual representation on Start unless it is already loaded, then reports
 * success once the representation is stored and visibility refreshed, or failure if none was
 * created.
 */
using System;
using LORREDOR.Displayer.Items.Model;
using LORREDOR.Utils;
using UnityEngine;

public abstract class VisibleItem : Item
{
    protected abstract void CreateVisualRepresentation(Action<IVisualRepresentation> onVisualRepresentationCreated);

	public override void Start()
	{
		base.Start();
		if (m_isLoaded)
			return;
		CreateVisualRepresentation(OnVisualRepresentationCreated);
	}

	private void OnVisualRepresentationCreated(IVisualRepresentation visualRepresentation)
	{
		if (visualRepresentation == null)
		{
			OnLoaded(false);
			return;
		}

		VisualRepresentation = visualRepresentation;
		RefreshVisibility();
		OnLoaded(true);
	}
}
