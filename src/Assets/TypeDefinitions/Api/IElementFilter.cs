/*
 * Base filter for element queries: folder, brand, type and market id lists, plus nullable enabled
 * and archived flags.
 */
using System.Collections.Generic;
public interface IElementFilter
{
	IList<string> RootFolderIds { get; }

	IList<string> BrandIds { get; }

	IList<string> Types { get; }

    IList<string> MarketIds { get; }

    bool? IsEnabled { get; }

    bool? IsArchived { get; }
}
