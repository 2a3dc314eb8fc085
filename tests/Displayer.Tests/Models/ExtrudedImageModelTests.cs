/*
 * Extrudes a square contour into meshes and checks their size, placement and vertex counts for an
 * upright and a lying orientation. It then builds models from two textures through the extruded
 * image provider. The material is chosen by transparency: a fully opaque texture gets the opaque
 * material, and one transparent pixel selects the cutout material.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class ExtrudedImageModelTests
    {
        /// <summary>
        /// The contour is in image units, 100 on a side.
        /// </summary>
        private static readonly List<Vector2> Square = new List<Vector2>
        {
            new Vector2(0, 0), new Vector2(100, 0), new Vector2(100, 100), new Vector2(0, 100)
        };

        [Fact]
        public void ExtrudesContourAndChoosesMaterialByTransparency()
        {
            var container = ModelsContainer.Create();
            var extruder = container.Resolve<IImageToMeshExtruder>();
            // The factor 0.01 turns 100 units into 1 m, and 0.2 is the extrusion depth.
            var toMeter = new Vector2(0.01f, 0.01f);
            var toUv = new Vector2(0.01f, 0.01f);
            var pivot = new Vector3(0.5f, 0, 0.5f);

            // The two calls differ in direction and in their third argument, 0 here against 2 for
            // the rounded mesh, which ends up with more vertices: 24 against 16.
            var flatUp = extruder.Extrude(Square, 0.2f, 0, toMeter, toUv, 0.5f, pivot, Direction.Up, "flat", 0, Color.white);
            var roundedVertical = extruder.Extrude(Square, 0.2f, 2, toMeter, toUv, 0.5f, pivot, Direction.ZUp, "rounded", 0, Color.white);

            AssertClose(new Vector3(1, 1, 0.2f), flatUp.bounds.size);
            // With Direction.Up, depth lies along z. The pivot (0.5, 0, 0.5) centres x and puts
            // the base at y 0, so the 1 m tall contour is centred at (0, 0.5, 0).
            AssertClose(new Vector3(0, 0.5f, 0), flatUp.bounds.center);
            // ZUp lays the contour flat, so the 0.2 depth lies along y.
            AssertClose(new Vector3(1, 0.2f, 1), roundedVertical.bounds.size);
            Assert.Equal(16, flatUp.vertexCount);
            Assert.Equal(24, roundedVertical.vertexCount);

            var provider = container.Resolve<IExtrudedImageModelProvider>();
            var opaque = ModelsContainer.Texture(100, 100, new Color32(200, 10, 10, 255));
            var cutout = ModelsContainer.Texture(100, 100, new Color32(200, 10, 10, 255));
            var pixels = cutout.GetPixels32();
            // Sets the pixel at row 50, column 50 to full transparency.
            pixels[50 * 100 + 50] = new Color32(0, 0, 0, 0);
            cutout.SetPixels32(pixels);
            cutout.Apply();

            var opaqueModel = provider.CreateModel(opaque, Square, null, new Vector3(1, 1, 0.2f), 0, pivot, Direction.Up, 0, Color.white, "opaque");
            var cutoutModel = provider.CreateModel(cutout, Square, null, new Vector3(1, 1, 0.2f), 0, pivot, Direction.ZUp, 0, Color.white, "cutout");

            Assert.Equal("OpaqueExtrudedImage", opaqueModel.GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.Same(opaque, opaqueModel.GetComponent<MeshRenderer>().sharedMaterial.mainTexture);
            // One transparent pixel is enough to choose the cutout material instead of the opaque
            // one.
            Assert.Equal("CutoutExtrudedImage", cutoutModel.GetComponent<MeshRenderer>().sharedMaterial.name);
            AssertClose(new Vector3(1, 0.2f, 1), cutoutModel.GetComponent<MeshFilter>().sharedMesh.bounds.size);
        }

        private static void AssertClose(Vector3 expected, Vector3 actual)
        {
            // Compares within 0.001 because the extrusion is computed in floats.
            Assert.True((expected - actual).magnitude < 0.001f, "expected " + expected + ", got " + actual);
        }
    }
}
