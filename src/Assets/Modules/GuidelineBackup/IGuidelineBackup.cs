/*
 * Contract for saving, restoring and deleting a guideline's local source backup between sessions.
 */
using System;

public interface IGuidelineBackup
{

    bool Load(IGuideline guideline);

    string GetSource();

    DateTime GetUtcTime();

    void Setup(string guidelineId, Func<string> getGuidelineSource);

    void EnableAutoBackup(bool enable);

    bool DeleteBackupFile();

    bool Save();
}
