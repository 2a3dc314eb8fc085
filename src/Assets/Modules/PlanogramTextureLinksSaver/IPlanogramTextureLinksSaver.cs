/*
 * Contract for storing which texture ids are linked to a guideline's or a composite's planogram.
 */
using System;
using System.Collections.Generic;

public interface IPlanogramTextureLinksSaver {
    void SaveGuidelineTextureLinks(string guidelineId, List<string> textureIds, Action<bool> onComplete);
    void SaveCompositeTextureLinks(string compositeId, List<string> textureIds, Action<bool> onComplete);
}
