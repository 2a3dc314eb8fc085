/*
 * Counts references on a texture resource and checks that its texture is destroyed only when the
 * count reaches zero, after an engine step.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class TextureResourceTests
    {
        [Fact]
        public void FreesTextureAtItsLastReference()
        {
            EngineLoop.Reset();
            var texture = ModelsContainer.Texture(2, 2, new Color32(1, 2, 3, 255));
            var resource = new Texture2DResource(texture, new Color(0.5f, 0.5f, 0.5f), true, new List<Vector2>());

            resource.AddReference();
            resource.RemoveReference();
            EngineLoop.Step();
            // A count of 1 after one add and one remove shows that the resource starts with one
            // reference.
            Assert.Equal(1, resource.GetReferencesCount());
            Assert.True(texture != null);

            resource.RemoveReference();
            EngineLoop.Step();
            Assert.Equal(0, resource.GetReferencesCount());
            // A destroyed engine object compares equal to null, and the step before this lets the
            // destruction happen.
            Assert.True(texture == null);
        }
    }
}
