/*
 * Crops a 100×100 square contour to a rectangle that covers its right part, then checks the
 * corners and the winding of the result.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Displayer.Tests.Models
{
    [Collection("Engine")]
    public class ContourCropperTests
    {
        [Fact]
        public void CropsContourToRectangleKeepingItsOrientation()
        {
            var cropper = ModelsContainer.Create().Resolve<IContourCropper>();
            var contour = new List<Vector2> { new Vector2(0, 0), new Vector2(100, 0), new Vector2(100, 100), new Vector2(0, 100) };

            var cropped = cropper.Crop(contour, new Rectangle(new Vector2(50, 20), new Vector2(150, 80)));

            Assert.Equal(4, cropped.Count);
            // The overlap spans x 50 to 100 and y 20 to 80. Comparing sets ignores which corner
            // comes first.
            Assert.Equal(new HashSet<Vector2> { new Vector2(50, 20), new Vector2(100, 20), new Vector2(100, 80), new Vector2(50, 80) },
                new HashSet<Vector2>(cropped));
            float area = 0;
            for (int i = 0; i < cropped.Count; i++)
            {
                var a = cropped[i];
                var b = cropped[(i + 1) % cropped.Count];
                // Summing the cross products of consecutive points gives twice the signed area: 2
                // × 50 × 60 = 6000, positive like the counter-clockwise input.
                area += a.x * b.y - b.x * a.y;
            }
            Assert.Equal(2 * 50 * 60, area);
        }
    }
}
