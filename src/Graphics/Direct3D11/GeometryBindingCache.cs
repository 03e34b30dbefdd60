/*
 * Gives every vertex input layout a stable integer id. Presets are added first in preset order, so
 * a preset's id is its preset index, and custom layouts are found by an order-sensitive element
 * comparison or appended. Ids only grow, so the binding contexts can extend their layout tables
 * later.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11
{
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class GeometryBindingCache
    {
        struct GeometryBinding
        {
            public SharpDX.Direct3D11.InputElement[] layout;
        }

        List<GeometryBinding> bindings = new List<GeometryBinding>(64);
        GeometryLayoutPresets presets = new GeometryLayoutPresets();

        public GeometryBindingCache()
        {
            for(int i=0;i<presets.PresetCount;++i)
                bindings.Add(new GeometryBinding() { layout = presets.GetPreset(i), });
        }

        public int BindingCount { get { return bindings.Count; } }

        public SharpDX.Direct3D11.InputElement[] GetInputElement(int index)
        {
            return bindings[index].layout;
        }

        public int GetBindingId(GeometryLayout geometryLayout)
        {
            if(geometryLayout.Type == GeometryLayoutType.Preset)
                return presets.GetPresetIndex(geometryLayout.Preset.Layout, geometryLayout.Preset.Packing);

            for (int i = 0; i < bindings.Count ; ++i)
            {
                // Element order counts, so the same elements in a different order get a separate
                // id.
                if (geometryLayout.Custom.InputElements.EqualWithOrder(bindings[i].layout))
                    return i;
            }

            // Appended custom layouts take ids after the presets; with N presets the first new
            // custom layout gets id N.
            bindings.Add(new GeometryBinding() { layout = geometryLayout.Custom.InputElements });
            return bindings.Count - 1;
        }
    }
}
