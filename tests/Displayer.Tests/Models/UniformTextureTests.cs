/*
 * The texture processor is refused because the device has no compute shaders, while the creator
 * still builds a uniform 2×2 texture in one colour.
 */
using System;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class UniformTextureTests
    {
        [Fact]
        public void ShrinkNeedsComputeShadersWhichTheDeviceLacks()
        {
            EngineLoop.Reset();

            Assert.Throws<NotSupportedException>(() => new UniformTextureProcessor(new ComputeShader()));

            var creator = new UniformTextureCreator();
            var uniform = creator.CreateUniformTexture(creator.DetectFormat(TextureFormat.ARGB32), new Color32(10, 20, 30, 255), false, 2, 2);
            // Asking for ARGB32 gives an RGBA32 texture.
            Assert.Equal(TextureFormat.RGBA32, uniform.format);
            Assert.Equal(2, uniform.width);
            Assert.All(uniform.GetPixels32(), p => Assert.Equal(new Color32(10, 20, 30, 255), p));
        }
    }
}
