/*
 * Builds and caches Direct3D11 input layouts that pair one shader input signature with every
 * layout id in the geometry binding cache. The constructor builds a layout for each id already
 * present, and TryGetLayout adds entries for ids registered later before answering. A layout that
 * does not match the signature is stored as invalid, so the lookup reports failure rather than
 * throwing. Dispose releases every created input layout.
 */
using System;
using System.Linq;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
    [ComVisible(false)]
    public partial class GeometryBindingContext : IDisposable
    {
        Device device;
        GeometryBindingCache bindingCache;

        /// <summary>
        /// Keeps a mismatch apart from an unfilled slot, as both have a null InputLayout.
        /// </summary>
        struct BindingResult
        {
            public bool IsValid;
            public InputLayout InputLayout;

            public static BindingResult Invalid
            {
                get { return new BindingResult() { InputLayout = null ,  IsValid = false }; }
            }

            public static BindingResult Layout(InputLayout inputLayout)
            {
                return new BindingResult() { InputLayout = inputLayout, IsValid = true };
            }
        }

        byte[] inputSignature;
        /// <summary>
        /// Indexed by binding id and kept the same length as the cache's binding count.
        /// </summary>
        BindingResult[] bindingResult;

        public GeometryBindingContext(Device device, byte[] inputSignature, GeometryBindingCache bindingCache)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            if (bindingCache == null)
                throw new ArgumentNullException("bindingCache");

            this.device = device;
            this.bindingCache = bindingCache;
            this.inputSignature = inputSignature;
            this.bindingResult = new BindingResult[this.bindingCache.BindingCount];       
            
            for (int i = 0; i < this.bindingCache.BindingCount; ++i)
                TryGetLayout(i);
        }

        /// <summary>
        /// Fills one table entry, storing an invalid result when creation fails.
        /// </summary>
        void TryGetLayout(int index)
        {
            InputLayout result;
            if (TryCreateInputLayout(bindingCache.GetInputElement(index), inputSignature, out result))
                bindingResult[index] = BindingResult.Layout(result);
            else
                bindingResult[index] = BindingResult.Invalid;
        }

        public bool TryGetLayout(int slotId, out InputLayout inputLayout)
        {
            // The cache may have grown since the last call, so new ids get layouts first; existing
            // entries are kept as they are.
            if (bindingCache.BindingCount > bindingResult.Length)
            {
                int prevLength = bindingResult.Length;
                Array.Resize(ref bindingResult, bindingCache.BindingCount);

                for (int i = prevLength; i < bindingCache.BindingCount; ++i)
                    TryGetLayout(i);
            }

            if (slotId < bindingResult.Length)
            {
                inputLayout = bindingResult[slotId].InputLayout;
                // InputLayout is null whenever this returns false.
                return bindingResult[slotId].IsValid;
            }
            else
            {
                // Reached only when slotId is not below the cache's binding count.
                throw new InvalidOperationException("Binding cache size is different from binding result table, this means table was not rebuilt properly");
            }
        }

        /// <summary>
        /// False when the elements do not match the shader's input signature.
        /// </summary>
        bool TryCreateInputLayout(InputElement[] elements, byte[] signature, out InputLayout result)
        {
            try
            {
                // SharpDX raises SharpDXException when the elements do not fit the signature,
                // which is turned into a false return here.
                result = new InputLayout(device, signature, elements);
                return true;
            }
            catch (SharpDX.SharpDXException)
            {
                result = null;
                return false;
            }
        }

        public void Dispose()
        {
            for (int j = 0; j < bindingResult.Length; ++j)
            {
                if (bindingResult[j].InputLayout != null)
                    bindingResult[j].InputLayout.Dispose();
            }
            // Emptying the table keeps any later Dispose from disposing the same layouts again.
            bindingResult = new BindingResult[0];
        }
    }
}
