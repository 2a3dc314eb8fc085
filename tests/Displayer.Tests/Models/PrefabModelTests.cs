/*
 * Creates models through the floorplan and visual prefab providers. Each call must give a new,
 * active instance named after its prefab, and the visual model must carry a mesh.
 */
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class PrefabModelTests
    {
        [Fact]
        public void CreatesFloorplanAndVisualModelsFromTheirPrefabs()
        {
            var container = ModelsContainer.Create();
            var floorplans = container.Resolve<IFloorplanModelProvider>();
            var visuals = container.Resolve<IVisualModelProvider>();

            var floorplan = floorplans.CreateModel();
            var secondFloorplan = floorplans.CreateModel();
            var visual = visuals.CreateModel();

            // StartsWith allows a suffix after the prefab's name on the created instance.
            Assert.StartsWith("FloorplanModel", floorplan.name);
            Assert.StartsWith("VisualModel", visual.name);
            Assert.NotSame(floorplan, secondFloorplan);
            Assert.True(floorplan.activeInHierarchy);
            Assert.NotNull(visual.GetComponent<MeshFilter>().sharedMesh);
        }
    }
}
