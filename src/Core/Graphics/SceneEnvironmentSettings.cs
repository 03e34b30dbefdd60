/*
 * Scene environment settings, which hold only the fog settings.
 */
using SeldaVik.Core.Attributes;
using SharpDX;
using System.Windows.Markup;

namespace SeldaVik.Core.Graphics
{
    public struct SceneEnvironmentSettings
    {
        public SceneFogSettings Fog;
    }
}
