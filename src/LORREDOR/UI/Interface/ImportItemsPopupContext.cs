using System.Collections.Generic;
using LORREDOR.Displayer.Commands;

namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Content and answers of the Import items popup: the items to import with their quantities, and where to place them.
    /// </summary>
    public class ImportItemsPopupContext : PopupContext
    {
        /// <summary>
        /// Starts as an empty list rather than null, so the popup can add items to it directly.
        /// </summary>
        public List<ItemImportUtil.RequestedItem> requestedItems = new List<ItemImportUtil.RequestedItem>();
        public ItemImportUtil.ImportOption importOption;
    }
}
