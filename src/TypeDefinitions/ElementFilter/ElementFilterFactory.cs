using Zenject;
using System.Collections.Generic;

/**
 * Singleton factory for ElementFilters (of a generic type)
 * This class is meant to centralize filter creation through a Zenject factory.
 * Meant to be bound to a specific Filter adapter. The binding to this actual adapters should be left to the user/developer. 
 */
public class ElementFilterFactory<T> : PlaceholderFactory<Dictionary<ElementFilter.FilterCategory, List<string>>, T>
    where T : IElementFilter
{

    ////////////
    //  ABOUT //
    ////////////

    /**
     * Singleton pattern: Maintain a single instance of an ElementFilterFactory for each ItemAdapter
     */
    private static ElementFilterFactory<T> _instance;

    /**
     * Returns the current instance of this ElementFilterFactory.
     */
    public static ElementFilterFactory<T> GetInstance()
    {
        // Null until the first factory of this T has been constructed.
        return _instance;
    }

    /**
     * Singleton pattern: Set the current singleton when the object is populated
     */
    public ElementFilterFactory()
    {
        // Each static field is separate per closed type T. Every new construction replaces the
        // stored instance, so the most recent factory wins.
        _instance = this;
    }
}
