using LORREDOR.Displayer.Commands;
using UnityEngine;
using Xunit;
using static Displayer.Tests.Commands.SceneItems;

namespace Displayer.Tests.Commands
{
    [Collection("Engine")]
    public class SelectionCommandTests
    {
        [Fact]
        public void SelectAndAddToSelectionAreUndoneAndRedone()
        {
            using var session = OpenEditable();
            Item a = Add("a", Vector3.zero);
            Item b = Add("b", Vector3.right * 2);

            DoUndoRedo<SelectCommand>(() => Assert.Equal(new Node[] { a }, Manipulations.SelectedNodes),
                                      () => Assert.Empty(Manipulations.SelectedNodes), a);
            DoUndoRedo<AddToSelectionCommand>(() => Assert.Equal(new Node[] { a, b }, Manipulations.SelectedNodes),
                                              () => Assert.Equal(new Node[] { a }, Manipulations.SelectedNodes), b);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
