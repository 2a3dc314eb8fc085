namespace LORREDOR.Displayer.Commands
{
    /// <summary>
    /// What a bulk import of items asks for: the items with their quantities, and where to place them.
    /// </summary>
    public static class ItemImportUtil
    {
        public enum ImportOption
        {
            PLACE_ON_CURRENT_AREA,
            PLACE_ON_WALL
        }

        /// <summary>
        /// Defaults to one, so a request that never sets a quantity still imports a single item.
        /// </summary>
        public class RequestedItem
        {
            public string id;
            public bool is2DFixture;
            public string sourceUrl;
            public int quantity = 1;
        }
    }
}
