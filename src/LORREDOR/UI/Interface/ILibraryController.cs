/*
 * Library panel contract: refreshes the scene item count, binds or unbinds an Item to a label text
 * and click callback, sets, refreshes, clears or synchronizes the inspected object, and reports
 * the panel width.
 */
namespace LORREDOR.UI.Interface
{
	public interface ILibraryController
	{
		void RefreshSceneItemsCount();
		void SetInspectable(InspectableObject obj);

        void Bind(Item item, string text, System.Action onClickCallback);
		void Unbind(Item item);
		void RefreshInspector();
        bool ClearInspector(InspectableObject inspectableObject);
        bool SynchronizeInspector(InspectableObject inspectableObject);
        float GetLibraryWidth();
    }
}
