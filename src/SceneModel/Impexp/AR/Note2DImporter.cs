/*
 * Creates a minimized note at a point in the parent's local space, converted to world space. The
 * note shows the given comment, names the current user as author, is stamped with the current time
 * and sits at a fixed screen offset.
 */
using LORREDOR.Displayer.Note;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;
using UnityEngine;

public static class Note2DImporter  {
    public static void Import(Node parent, Vector3 localPosition, string comment)
    {
        var noteModel = new NoteModel();

        noteModel.WorldPosition = parent.transform.TransformPoint(localPosition);
        noteModel.ParentNode = parent;
        noteModel.ShowComment = true;
        noteModel.Comment = comment;
        noteModel.ScreenPositionOffset = new Vector2(0, 50);
        noteModel.IsMinimized = true;
        noteModel.Author = GuidelineManager.GetInstance().GetUserName();
        noteModel.LastModificationDate = MiscUtils.CurrentTimeToUnixTimestamp();

        HUDNoteV2Manager.Instance.CreateNote(noteModel, true, Vector3.zero);
    }
}
