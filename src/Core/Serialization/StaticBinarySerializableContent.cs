/*
 * Fixed binary content: the constructor takes a copy of the array, and LoadBinaryData discards
 * whatever it is given.
 */
using System.Linq;

namespace SeldaVik.Core.Serialization
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StaticBinarySerializableContent : IBinarySerializable
    {
        public StaticBinarySerializableContent(byte[] content)
        {
            // ToArray copies, so later changes to the caller's array do not show here; a null
            // array throws ArgumentNullException.
            this.content = content.ToArray();
        }

        public byte[] BinaryData 
        { 
            get 
            {
                return this.content;
            } 
        }

        public void LoadBinaryData(byte[] data)
        {
            // inert implementation
        }

        private readonly byte[] content;
    }
}
