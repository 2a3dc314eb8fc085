using UnityEngine;
using Zenject;

namespace Displayer.Tests.Models
{
    /// <summary>A new empty scene and a container holding the display installer's bindings.</summary>
    internal static class ModelsContainer
    {
        public static DiContainer Create()
        {
            EngineLoop.Reset();
            // The reset comes first, so the installer's GameObject lands in an empty scene.
            var installer = new GameObject("Installer").AddComponent<DisplayInstaller>();
            var container = new DiContainer();
            // The installer receives the container by injection before InstallBindings registers
            // its bindings into it.
            container.Inject(installer);
            installer.InstallBindings();
            return container;
        }

        public static Texture2D Texture(int width, int height, Color32 color)
        {
            var texture = new Texture2D(width, height);
            var pixels = new Color32[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
            texture.SetPixels32(pixels);
            // Apply commits the pixels, so later reads of the texture see the colour.
            texture.Apply();
            return texture;
        }
    }
}
