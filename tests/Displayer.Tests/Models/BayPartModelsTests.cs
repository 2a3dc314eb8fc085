/*
 * Builds a cube and a cylinder through the bay part provider and checks how Customizer puts colour
 * and texture on their renderers. Repeated texturing covers every material of the cube. Stretched
 * texturing on the cylinder reaches only its front material.
 */
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class BayPartModelsTests
    {
        [Fact]
        public void CustomizesCubeAndCylinderWithColourAndTextures()
        {
            var provider = ModelsContainer.Create().Resolve<IBayPartModelsProvider>();
            var texture = ModelsContainer.Texture(4, 4, new Color32(0, 0, 255, 255));

            var cube = provider.CreateCube();
            var customizer = cube.GetComponent<Customizer>();
            customizer.SetColor(Color.red);
            // SetTextureRepeated puts the texture on both of the cube's materials, and the red
            // from SetColor stays on them.
            customizer.SetTextureRepeated(texture);
            var cylinder = provider.CreateCylinder();
            var cylinderCustomizer = cylinder.GetComponent<Customizer>();
            // The cylinder's materials are initialised explicitly before the stretched texture is
            // set.
            cylinderCustomizer.InitMaterials();
            cylinderCustomizer.SetTextureStretched(texture);

            var materials = cube.GetComponent<MeshRenderer>().materials;
            Assert.Equal(2, materials.Length);
            foreach (var material in materials)
            {
                Assert.Equal(Color.red, material.color);
                Assert.Same(texture, material.mainTexture);
            }
            var cylinderMaterials = cylinder.GetComponent<MeshRenderer>().materials;
            // Only a material whose name contains front gets the stretched texture; the cylinder's
            // other materials keep none.
            Assert.Contains(cylinderMaterials, m => m.name.ToLower().Contains("front") && m.mainTexture == texture);
            Assert.Contains(cylinderMaterials, m => !m.name.ToLower().Contains("front") && m.mainTexture == null);
        }
    }
}
