/*
 * Keeps timestamped backups of a guideline's source on disk under the persistent data path, in one
 * folder per session instance. Load scans that folder for one guideline's files, keeps only the
 * newest and deletes the rest, then holds that file's contents until GetSource hands them over
 * once. Setup supplies the guideline id and a delegate that returns the current source. Save
 * writes a new file named by id and current UTC second, then deletes the previous file. With auto
 * backup on, Update calls Save once five real-time minutes later and then turns auto backup off.
 */
using System;
using System.Globalization;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class GuidelineBackup : MonoBehaviour, IGuidelineBackup
{
    private IFileSystem _fileSystem;

    [UsedImplicitly]
    [Inject]
    private void Init(
        IFileSystem fileSystem,
        ISessionInfo sessionInfo
    )
    {
        _fileSystem = fileSystem;
        // Load, Save, ReadSource and deletion all build file paths by appending "/" and a backup
        // filename to this folder.
        _backupStoragePath = Application.persistentDataPath + "/backup/" + sessionInfo.InstanceName;
    }

    private const float BACKUP_FREQUENCY = 300f;  // 5 Minutes
    /// <summary>
    /// With MaxValue the elapsed time in Update is hugely negative, so nothing fires until
    /// EnableAutoBackup or Save sets a real start.
    /// </summary>
    private float _backupTimerStart = float.MaxValue;

    private Func<string> _getGuidelineSource;
    /// <summary>
    /// Names the current backup file; set by a successful Load or by Setup, and replaced after each
    /// Save, which deletes the file it named.
    /// </summary>
    private GuidelineBackupInfo _guidelineBackupInfo;

    private string _backupStoragePath;
    private bool _autoBackup;
    /// <summary>
    /// Filled by Load and cleared by GetSource, so the contents are handed out once.
    /// </summary>
    private string _backupContents;

    /// <summary>
    /// Returns true only when this guideline has a backup no older than its last save and that
    /// backup is non-empty; a stale or empty newest backup is deleted before returning false.
    /// </summary>
    public bool Load(IGuideline guideline)
    {
        if(!_fileSystem.DirExists(_backupStoragePath))
        {
            return false;
        }

        if(guideline == null)
        {
            return false;
        }

        // Get filename of local backup that exists for this guideline
        string[] backupFiles;
        try
        {
            backupFiles = _fileSystem.GetFiles(_backupStoragePath, "*" + GuidelineBackupInfo.Extension);
        }
        catch(Exception exc)
        {
            Logger.LogError(
                "Could not check for existing backups in " + _backupStoragePath + ":" + exc.Message
            );
            return false;
        }

        GuidelineBackupInfo newestBackup = null;
        DateTime newestBackupDate = DateTime.MinValue;

        // Find the newest backup for this guideline and delete all others
        foreach(string backupFile in backupFiles)
        {
            GuidelineBackupInfo backup = null;
            try
            {
                // A filename not in id_timestamp form throws here, from a missing split part or a
                // failed parse, and the file is then deleted as unreadable.
                backup = new GuidelineBackupInfo(backupFile);
            }
            catch(Exception exc)
            {
                Logger.LogError("Could not create guideline backup info from file " + backupFile +
                                ". File will be deleted\n" + exc);
                try
                {
                    _fileSystem.DeleteFile(backupFile);
                }
                catch(Exception exc2)
                {
                    Logger.LogError("Could not delete " + backupFile + "\n" + exc2);
                }
                continue;
            }

            // Backups of other guidelines are left untouched.
            if(backup.GuidelineId.Equals(guideline.Id))
            {
                // Check if the new one is newer
                if(backup.UtcTimestamp > newestBackupDate)
                {
                    if(newestBackup != null)
                    {
                        // Delete older file
                        DeleteBackupFile(newestBackup);
                    }
                    newestBackup = backup;
                    newestBackupDate = backup.UtcTimestamp;
                }
                else
                {
                    DeleteBackupFile(backup);
                }
            }
        }

        if(newestBackup == null)
        {
            return false;
        }

        // A guideline never saved, or last saved no later than the backup, makes the backup worth
        // restoring; one saved at 12:00 against a 11:58 backup falls through to deletion.
        if(guideline.SourceLastSaveDateUTC == null || guideline.SourceLastSaveDateUTC.Value <= newestBackup.UtcTimestamp)
        {
            // Backup source contents may be used
            _backupContents = ReadSource(newestBackup);
            if(!string.IsNullOrEmpty(_backupContents))
            {
                _guidelineBackupInfo = newestBackup;
                return true;
            }
        }

        // Reached when the backup is stale or its contents are empty.
        DeleteBackupFile(newestBackup);
        return false;
    }

    public string GetSource()
    {
        // A second call returns null until Load runs again.
        Logger.Log("Reading local guideline backup " + _guidelineBackupInfo?.GetFilename());

        string result = _backupContents;

        _backupContents = null;

        return result;
    }

    public DateTime GetUtcTime()
    {
        if(_guidelineBackupInfo == null)
        {
            Logger.LogError("Guideline backup info is undefined, cannot read its timestamp!");
            // Returns default(DateTime), equal to DateTime.MinValue.
            return new DateTime();
        }

        return _guidelineBackupInfo.UtcTimestamp;
    }

    public void Setup(string guidelineId, Func<string> getGuidelineSource)
    {
        if(string.IsNullOrEmpty(guidelineId))
        {
            Logger.LogError("Cannot setup backup, guideline id is null or empty");
            return;
        }

        if(getGuidelineSource == null)
        {
            Logger.LogError("Cannot setup backup, no valid method to get guideline source");
            return;
        }

        _getGuidelineSource = getGuidelineSource;

        // After a successful Load the loaded info is kept, so the next Save replaces the restored
        // file instead of leaving it behind.
        if(_guidelineBackupInfo == null)
        {
            _guidelineBackupInfo = new GuidelineBackupInfo(guidelineId, DateTime.UtcNow);
        }

        Logger.Log("Guideline backup info successfully initialized " + _guidelineBackupInfo.GetFilename());
    }

    /// <summary>
    /// Enabling while already on keeps the running timer; disabling leaves the timer start
    /// unchanged.
    /// </summary>
    public void EnableAutoBackup(bool enable)
    {
        if(!enable)
        {
            _autoBackup = false;
            return;
        }

        if(_autoBackup)
        {
            return;
        }

        _autoBackup = true;
        _backupTimerStart = Time.realtimeSinceStartup;
    }

    public bool DeleteBackupFile()
    {
        return DeleteBackupFile(_guidelineBackupInfo);
    }

    private bool DeleteBackupFile(GuidelineBackupInfo backup)
    {
        if(backup == null)
        {
            Logger.LogError("Guideline backup info is undefined, cannot delete its file!");
            return false;
        }

        string deletedFilepath = _backupStoragePath + "/" + backup.GetFilename();
        try
        {
            _fileSystem.DeleteFile(deletedFilepath);
        }
        catch(Exception exc)
        {
            Logger.LogError("Could not delete backup file " + deletedFilepath + "\n" + exc);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Setup must have run so the source delegate is set; errors are logged and reported by a false
    /// result.
    /// </summary>
    public bool Save()
    {
        if(_guidelineBackupInfo == null)
        {
            Logger.LogError("No backup info was created, cannot save");
            return false;
        }

        // Make sure there is a folder to save to
        try
        {
            _fileSystem.CreateDir(_backupStoragePath);
        }
        catch(Exception exc)
        {
            Logger.LogError("Could not create backup storage path at " + _backupStoragePath + "!\n" + exc.Message);
            return false;
        }

        GuidelineBackupInfo savedBackup = new GuidelineBackupInfo(_guidelineBackupInfo.GuidelineId, DateTime.UtcNow);
        // Filenames resolve only to the second, so two saves within one second give the same name;
        // nothing is written and the existing file stands.
        if(!savedBackup.GetFilename().Equals(_guidelineBackupInfo.GetFilename()))
        {
            try
            {
                _fileSystem.WriteText(
                _backupStoragePath + "/" + savedBackup.GetFilename(),_getGuidelineSource(),
                    FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            }
            catch(Exception exc)
            {
                // The file is written before the old one is removed, so a failed write leaves the
                // previous backup in place.
                Logger.LogError("Could not save backup " +
                                _guidelineBackupInfo.GetFilename() + "!\n" + exc);
                return false;
            }

            // Clean up previous file
            if(!DeleteBackupFile(_guidelineBackupInfo))
            {
                // Don't treat as fatal error
                Logger.LogError("Unable to clean up previous backup version " + _guidelineBackupInfo.GetFilename());
            }
        }
        else
        {
            // This is very unlikely
            Logger.LogWarning("A backup was already saved with this timestamp, will not write the new file, " +
                              "it should be the same!");
        }

        // The timer restart puts the next automatic save five minutes after this one.
        _guidelineBackupInfo = savedBackup;
        _backupTimerStart = Time.realtimeSinceStartup;

        return true;
    }

    /// <summary>
    /// Returns null when no info is given; otherwise the contents of the named file in the storage
    /// folder.
    /// </summary>
    private string ReadSource(GuidelineBackupInfo backupInfo)
    {
        if(backupInfo == null)
        {
            Logger.LogError("Backup info is undefined, cannot read its source!");
            return null;
        }

        return _fileSystem.ReadText(_backupStoragePath + "/" + backupInfo.GetFilename(),
            FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    /// <summary>
    /// Called by Unity every frame. A successful Save switches auto backup off, so each enable
    /// yields one automatic save. A failed Save is retried on the next frame.
    /// </summary>
    private void Update()
    {
        if(!_autoBackup)
        {
            return;
        }

        if(Time.realtimeSinceStartup - _backupTimerStart > BACKUP_FREQUENCY && Save())
        {
            _autoBackup = false;
        }
    }

    /// <summary>
    /// Backups creation time is part of the filename. A new file is created each time a backup is saved
    /// </summary>
    private class GuidelineBackupInfo
    {
        public string GuidelineId { get; }

        public DateTime UtcTimestamp { get; }

        public static string Extension => ".sceneBak";


        /// <summary>
        /// Two-digit year at one-second resolution; both writing and parsing use this format, so
        /// they must stay in step.
        /// </summary>
        private const string TIME_FORMAT= "yy-MM-dd-HH-mm-ss";

        public GuidelineBackupInfo(string guidelineId, DateTime utcTimestamp)
        {
            GuidelineId = guidelineId;

            UtcTimestamp = utcTimestamp;
        }

        public GuidelineBackupInfo(string filename)
        {
            // Only the first two underscore-separated parts are read, as id and timestamp.
            string[] splits = Path.GetFileNameWithoutExtension(filename).Split('_');

            GuidelineId = splits[0];

            UtcTimestamp = DateTime.ParseExact(splits[1], TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        public string GetFilename()
        {
            return GuidelineId + "_" + UtcTimestamp.ToString(TIME_FORMAT, CultureInfo.InvariantCulture) + Extension;
        }
    }
}
