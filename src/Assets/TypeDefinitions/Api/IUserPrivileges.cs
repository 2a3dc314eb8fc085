/*
 * Three permission flags, for others' guidelines writing and composite creation and update, set by
 * Populate.
 */
using Newtonsoft.Json;
public interface IUserPrivileges
{
    bool OthersGuidelinesWriteEnabled { get; }
	bool ItemCompositeCreationEnabled { get; }
	bool ItemCompositeUpdateEnabled { get; }

    void Populate(string serializedSource);
}
