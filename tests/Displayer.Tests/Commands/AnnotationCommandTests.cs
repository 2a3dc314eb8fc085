/*
 * Checks that the ruler and note annotation commands go through the shared command history. Each
 * command is issued with SetCommand and its effect is asserted, then Undo and Redo are checked to
 * reverse and restore it. Rulers and notes are attached to items built in code by SceneItems.Add.
 * Each test ends by requiring that the engine loop recorded no exceptions.
 */
using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;
using static Displayer.Tests.Commands.SceneItems;

namespace Displayer.Tests.Commands
{
    [Collection("Engine")]
    public class AnnotationCommandTests
    {
        [Fact]
        public void RulerItsMeasureDrawingAndItsRemovalAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            Item b = Add("b", new Vector3(3, 0, 0));

            // The arguments come as two groups of point, direction and node, one for the start and
            // one for the end. With nodes a and b, the asserts below expect the start point to be
            // parented under a's transform and the end point to sit at (2.5, 0, 0).
            Assert.True(History.SetCommand<AddRulerCommand>(-1, new Vector3(.5f, 0, 0), Vector3.right, (Node)a, new Vector3(2.5f, 0, 0), Vector3.left, (Node)b));
            // The ruler just added is looked up through MaxRulerInternalId, so this relies on the
            // newest ruler holding the highest internal id.
            HUDRuler ruler = HUDRuler.GetRuler(HUDRuler.MaxRulerInternalId);
            Assert.Same(a.Transform, ruler.StartPoint.transform.parent);
            Assert.Equal(new Vector3(2.5f, 0, 0), ruler.EndPoint.Position);
            History.Undo();
            // Undo only deactivates the ruler's game object, so the same ruler reference is still
            // valid after Redo and for the commands that follow.
            Assert.False(ruler.gameObject.activeSelf);
            History.Redo();
            Assert.True(ruler.gameObject.activeSelf);

            DoUndoRedo<SetRulerMeasureDrawingCommand>(() => Assert.True(ruler.IsMeasureDrawing && ruler.EndPoint.measureDrawingLocalOffset == Vector3.up),
                                                      () => Assert.False(ruler.IsMeasureDrawing), ruler, true, Vector3.up, Vector3.up);
            DoUndoRedo<RemoveRulerCommand>(() => Assert.False(ruler.gameObject.activeSelf), () => Assert.True(ruler.gameObject.activeSelf), ruler);

            // With null nodes the ruler is not attached to any item, yet its end point must still
            // keep the given world position (3, 2, 0).
            Assert.True(History.SetCommand<AddRulerCommand>(-1, new Vector3(0, 2, 0), Vector3.up, (Node)null, new Vector3(3, 2, 0), Vector3.up, (Node)null));
            Assert.Equal(new Vector3(3, 2, 0), HUDRuler.GetRuler(HUDRuler.MaxRulerInternalId).EndPoint.Position);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void NoteAndItsRemovalAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);

            Assert.True(History.SetCommand<AddNoteV2Command>((Node)a, new Vector3(0, .5f, 0)));
            // Assert.Single both requires exactly one note attached to a and returns it, so a
            // second note on the same node fails here.
            HUDNoteV2 note = Assert.Single(HUDNoteV2Manager.Instance.GetNotesAttachedToNode(a)).Note;
            Assert.Equal(new Vector3(0, .5f, 0), note.WorldPosition);
            History.Undo();
            // Undoing the add marks the note as deleted rather than dropping the object, which is
            // why the same note is checked again after Redo.
            Assert.True(note.IsDeleted);
            History.Redo();
            Assert.False(note.IsDeleted);

            DoUndoRedo<RemoveNoteV2Command>(() => Assert.True(note.IsDeleted), () => Assert.False(note.IsDeleted), note);

            // A note added with a null node is found among all notes by its position, and its
            // model must have no parent node.
            Assert.True(History.SetCommand<AddNoteV2Command>((Node)null, new Vector3(0, 2, 0)));
            Assert.Contains(HUDNoteV2Manager.Instance.GetAllNotes(), n => n.WorldPosition == new Vector3(0, 2, 0) && n.Model.ParentNode == null);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
