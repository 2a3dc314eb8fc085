/*
 * Maps integer ids to objects. AddObject without an id takes the first free id above
 * MaxAllocatedId, while an explicit id only raises that mark. RemoveObject leaves the mark as it
 * is, so a removed id is not handed out again automatically unless the mark is set lower.
 */
using System.Collections.Generic;

/// <summary>
/// Objects stored by integer id; new ids are allocated above the highest id in use.
/// </summary>
public class IdPool<T>
{
    private readonly Dictionary<int, T> m_objects = new Dictionary<int, T>();

    public int MaxAllocatedId { get; set; } = -1;

    public int AddObject(T obj)
    {
        int id = MaxAllocatedId + 1;
        // Skips taken ids. For example, if the mark was set back to 2 while id 3 is stored, the
        // new id is 4.
        while (m_objects.ContainsKey(id))
        {
            id++;
        }
        m_objects.Add(id, obj);
        MaxAllocatedId = id;
        return id;
    }

    public bool AddObject(int id, T obj)
    {
        // Negative or taken ids give false instead of an exception.
        if (id < 0 || m_objects.ContainsKey(id))
        {
            return false;
        }
        m_objects.Add(id, obj);
        if (id > MaxAllocatedId)
        {
            MaxAllocatedId = id;
        }
        return true;
    }

    public void RemoveObject(int id)
    {
        m_objects.Remove(id);
    }

    public T GetObjectById(int id)
    {
        T obj;
        // An unknown id gives default(T), so a missing id and a stored default look the same.
        return m_objects.TryGetValue(id, out obj) ? obj : default(T);
    }
}
