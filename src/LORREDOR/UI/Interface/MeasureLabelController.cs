/*
 * Lazily loads one shared material from the project's resources and hands out new measure labels
 * on request; the material is cached after its first successful load.
 */
using UnityEngine;

namespace LORREDOR.UI.Interface
{
    public class MeasureLabelController : IMeasureLabelController
    {
        private Material m_noZTextMaterial;

        public Material NoZTextMaterial
        {
            get
            {
                if (m_noZTextMaterial == null)
                {
                    // Resources.Load yields null when no asset of that name exists, so the field
                    // stays null and a later read tries the load again.
                    m_noZTextMaterial = Resources.Load<Material>("NoZTextMaterial");
                }
                return m_noZTextMaterial;
            }
        }

        public IMeasureLabel Create()
        {
            return new MeasureLabel();
        }
    }
}
